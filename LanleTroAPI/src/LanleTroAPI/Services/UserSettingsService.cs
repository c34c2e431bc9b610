using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace LanleTroAPI.Services
{
    /// <summary>
    /// Settings of one plugin or window: values of any XML-serializable type kept by name in the file
    /// UserSettings/&lt;name&gt;.xml of the user data directory
    /// </summary>
    public class UserSettingsService
    {
        private readonly string _fileName;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSettingsService"/> class
        /// </summary>
        /// <param name="name">Name of the settings, e.g. the plugin name</param>
        public UserSettingsService(string name)
        {
            var directory = Path.Combine(Constants.UserDataDirectory, "UserSettings");
            Directory.CreateDirectory(directory);
            _fileName = Path.Combine(directory, name + ".xml");
        }

        /// <summary>
        /// The stored value; when there is none (or it cannot be read), the default of a value type and a new
        /// object of a class
        /// </summary>
        /// <param name="key">Name of the value; by default the name of the calling member</param>
        public T Get<T>([CallerMemberName] string key = null)
        {
            var element = Load().Element(key)?.FirstNode as XElement;
            if (element != null)
            {
                try
                {
                    using (var reader = element.CreateReader())
                        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
                catch (InvalidOperationException)
                {
                    // a value of an older shape reads as none
                }
            }

            return typeof(T).IsValueType || typeof(T) == typeof(string) ? default : Activator.CreateInstance<T>();
        }

        /// <summary>
        /// Store a value
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="key">Name of the value; by default the name of the calling member</param>
        public void Set<T>(T value, [CallerMemberName] string key = null)
        {
            var root = Load();
            var document = new XDocument();
            using (var writer = document.CreateWriter())
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            root.SetElementValue(key, string.Empty);
            root.Element(key).Add(document.Root);
            root.Save(_fileName);
        }

        private XElement Load() => File.Exists(_fileName) ? XElement.Load(_fileName) : new XElement("Settings");
    }
}
