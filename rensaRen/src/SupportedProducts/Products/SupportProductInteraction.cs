using System;

namespace SupportedProducts.Products
{
    /// <summary>
    /// What the program that uses this library tells it: where the loaders are and how to report a failure
    /// </summary>
    public static class SupportProductInteraction
    {
        /// <summary>
        /// Folder of the loader libraries (LanleTro_{version}.dll, RenbeRia_{version}.dll, LanleTro_Renga.dll)
        /// </summary>
        public static string ExtensionsDirectory { get; set; }

        /// <summary>
        /// Shows (and logs) an exception
        /// </summary>
        public static Action<Exception> ShowExceptionAction { get; set; }

        /// <summary>
        /// Shows an exception without logging it
        /// </summary>
        public static Action<Exception> ShowExceptionActionWithoutLog { get; set; }

        /// <summary>
        /// Text shown when the Renga folder can't be written without administrator rights
        /// </summary>
        public static string MessageForRengaNoPermissionException { get; set; }
    }
}
