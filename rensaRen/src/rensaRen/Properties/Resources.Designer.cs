namespace rensaRen.Properties {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("rensaRen.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] mpCleaner {
            get {
                object obj = ResourceManager.GetObject("mpCleaner", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] trayIconAllow {
            get {
                object obj = ResourceManager.GetObject("trayIconAllow", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] trayIconAllowOnWork {
            get {
                object obj = ResourceManager.GetObject("trayIconAllowOnWork", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] trayIconBusy {
            get {
                object obj = ResourceManager.GetObject("trayIconBusy", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] trayIconBusyOnWork {
            get {
                object obj = ResourceManager.GetObject("trayIconBusyOnWork", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates1 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates2 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates3 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates3", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates4 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates4", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates5 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates5", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates6 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates6", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates7 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates7", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates8 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates8", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdates9 {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdates9", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] tryIconUpdatesU {
            get {
                object obj = ResourceManager.GetObject("tryIconUpdatesU", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Byte[].
        /// </summary>
        internal static byte[] updHelper {
            get {
                object obj = ResourceManager.GetObject("updHelper", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to updHelper.exe.
        /// </summary>
        internal static string updHelper_exe {
            get {
                return ResourceManager.GetString("updHelper.exe", resourceCulture);
            }
        }
    }
}
