using System;
using System.IO;

namespace SupportedProducts.Products
{
    /// <summary>
    /// Folders Revit reads add-in manifests (*.addin) from
    /// </summary>
    public static class RevitAddinsLocation
    {
        /// <summary>
        /// Add-ins folder of a Revit version: %AppData%\Autodesk\Revit\Addins\{version} for the current user,
        /// %ProgramData%\Autodesk\Revit\Addins\{version} for all users
        /// </summary>
        /// <param name="revitVersion">Year of the release, e.g. 2021</param>
        /// <param name="forAllUsers">The folder read for every user</param>
        public static string GetAddinFolder(string revitVersion, bool forAllUsers)
        {
            var root = Environment.GetFolderPath(forAllUsers
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.ApplicationData);
            return Path.Combine(root, "Autodesk", "Revit", "Addins", revitVersion);
        }
    }
}
