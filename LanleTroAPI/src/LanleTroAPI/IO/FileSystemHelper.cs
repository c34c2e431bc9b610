using System.Diagnostics;

namespace LanleTroAPI.IO
{
    /// <summary>
    /// Helpers for files and folders
    /// </summary>
    public static class FileSystemHelper
    {
        /// <summary>
        /// Open the folder of the file in Explorer with the file selected
        /// </summary>
        /// <param name="fileName">Full path of the file</param>
        public static void OpenExplorerAndSelectFile(string fileName)
        {
            Process.Start("explorer.exe", $"/select,\"{fileName}\"");
        }
    }
}
