using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;

namespace SupportedProducts.Products
{
    /// <summary>
    /// Versions the loaders are built for, and the loader's registration in each host program
    /// </summary>
    public static class ProductHelpers
    {
        /// <summary>
        /// Name the loader is registered under in the host programs
        /// </summary>
        public const string AppName = "LanleTro";

        /// <summary>
        /// Name of the Revit add-in manifest
        /// </summary>
        public const string RevitAddinFileName = AppName + ".addin";

        /// <summary>
        /// Start class of the Revit library (RenbeRia_{version}.dll)
        /// </summary>
        public const string RevitApplicationClassName = "RenbeRia.App";

        private const string RevitAddInId = "7f3c2a4e-1b5d-4c8e-9a60-3d2f1e0b7c95";

        /// <summary>
        /// AutoCAD releases (registry key) and their years
        /// </summary>
        internal static readonly Dictionary<string, string> AutocadReleases = new Dictionary<string, string>
        {
            ["R23.0"] = "2019",
            ["R23.1"] = "2020",
            ["R24.0"] = "2021",
            ["R24.1"] = "2022",
            ["R24.2"] = "2023",
            ["R24.3"] = "2024",
            ["R25.0"] = "2025"
        };

        /// <summary>
        /// AutoCAD versions the loader LanleTro_{version}.dll and the plugins are built for
        /// </summary>
        public static readonly IReadOnlyList<string> SupportedAutocadExternalVersions = new List<string>(AutocadReleases.Values);

        /// <summary>
        /// Revit versions the library RenbeRia_{version}.dll and the plugins are built for
        /// </summary>
        public static readonly IReadOnlyList<string> SupportedRevitVersions = new List<string>
        {
            "2019", "2020", "2021", "2022", "2023", "2024", "2025"
        };

        /// <summary>
        /// Registers the loader LanleTro_{year}.dll in an AutoCAD (demand loading at start-up, current user)
        /// </summary>
        /// <param name="subVersion">Release and product key, e.g. R24.0\ACAD-4101:409</param>
        /// <param name="extensionsDirectory">Folder of the loaders</param>
        /// <returns>True when registered; false when the release isn't supported or its loader isn't there</returns>
        public static bool TryAttachLanleTroToAutoCAD(string subVersion, string extensionsDirectory)
        {
            try
            {
                if (!AutocadReleases.TryGetValue(subVersion.Split('\\')[0], out var year))
                    return false;
                var loader = Path.Combine(extensionsDirectory, $"LanleTro_{year}.dll");
                if (!File.Exists(loader))
                    return false;
                using (var key = Registry.CurrentUser.CreateSubKey(AutocadApplicationKey(subVersion)))
                {
                    key.SetValue("DESCRIPTION", AppName);
                    key.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                    key.SetValue("LOADER", loader);
                    key.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                }

                return true;
            }
            catch (Exception exception)
            {
                SupportProductInteraction.ShowExceptionAction?.Invoke(exception);
                return false;
            }
        }

        /// <summary>
        /// Writes the Revit add-in manifest that starts RenbeRia_{version}.dll
        /// </summary>
        /// <param name="addinFolder">Add-ins folder (<see cref="RevitAddinsLocation.GetAddinFolder"/>)</param>
        /// <param name="revitVersion">Year of the release</param>
        /// <param name="rewrite">Write the manifest again when it exists</param>
        /// <returns>True when the manifest is there; false when the library isn't there</returns>
        public static bool TryAttachLanleTroToRevit(string addinFolder, string revitVersion, bool rewrite = false)
        {
            try
            {
                var manifest = Path.Combine(addinFolder, RevitAddinFileName);
                if (File.Exists(manifest) && !rewrite)
                    return true;
                var assembly = Path.Combine(SupportProductInteraction.ExtensionsDirectory, $"RenbeRia_{revitVersion}.dll");
                if (!File.Exists(assembly))
                    return false;
                Directory.CreateDirectory(addinFolder);
                new XDocument(new XElement(
                    "RevitAddIns",
                    new XElement(
                        "AddIn",
                        new XAttribute("Type", "Application"),
                        new XElement("Name", AppName),
                        new XElement("Assembly", assembly),
                        new XElement("AddInId", RevitAddInId),
                        new XElement("FullClassName", RevitApplicationClassName),
                        new XElement("VendorId", AppName),
                        new XElement("VendorDescription", AppName)))).Save(manifest);
                return true;
            }
            catch (Exception exception)
            {
                SupportProductInteraction.ShowExceptionAction?.Invoke(exception);
                return false;
            }
        }

        /// <summary>
        /// Writes the plugin description of the loader LanleTro_Renga.dll into Renga's Plugins folder
        /// </summary>
        /// <param name="location">Installation folder of Renga</param>
        /// <param name="showNoPermissionMessage">Tell the user when the folder needs administrator rights</param>
        /// <returns>True when written</returns>
        public static bool TryAttachLanleTroToRenga(string location, bool showNoPermissionMessage)
        {
            try
            {
                var loader = Path.Combine(SupportProductInteraction.ExtensionsDirectory, "LanleTro_Renga.dll");
                if (!File.Exists(loader))
                    return false;
                var folder = Path.GetDirectoryName(RengaDescriptionFile(location));
                Directory.CreateDirectory(folder);
                new XDocument(new XElement(
                    "RengaPlugin",
                    new XElement("Name", AppName),
                    new XElement("Version", "1.0"),
                    new XElement("Vendor", AppName),
                    new XElement("Type", ".NET"),
                    new XElement("PluginFilename", loader))).Save(RengaDescriptionFile(location));
                return true;
            }
            catch (UnauthorizedAccessException exception)
            {
                if (showNoPermissionMessage)
                {
                    SupportProductInteraction.ShowExceptionActionWithoutLog?.Invoke(
                        new UnauthorizedAccessException(SupportProductInteraction.MessageForRengaNoPermissionException, exception));
                }

                return false;
            }
            catch (Exception exception)
            {
                SupportProductInteraction.ShowExceptionAction?.Invoke(exception);
                return false;
            }
        }

        /// <summary>
        /// The loader is registered in this AutoCAD and its file is there
        /// </summary>
        internal static bool IsAttachedToAutoCAD(string subVersion)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(AutocadApplicationKey(subVersion)))
            {
                return key?.GetValue("LOADER") is string loader && File.Exists(loader);
            }
        }

        /// <summary>
        /// A manifest is in the current user's or all users' add-ins folder
        /// </summary>
        internal static bool IsAttachedToRevit(string revitVersion)
        {
            return File.Exists(Path.Combine(RevitAddinsLocation.GetAddinFolder(revitVersion, false), RevitAddinFileName)) ||
                   File.Exists(Path.Combine(RevitAddinsLocation.GetAddinFolder(revitVersion, true), RevitAddinFileName));
        }

        /// <summary>
        /// The plugin description is in Renga's Plugins folder
        /// </summary>
        internal static bool IsAttachedToRenga(string location) => File.Exists(RengaDescriptionFile(location));

        private static string AutocadApplicationKey(string subVersion) =>
            $@"Software\Autodesk\AutoCAD\{subVersion}\Applications\{AppName}";

        private static string RengaDescriptionFile(string location) =>
            Path.Combine(location, "Plugins", AppName, AppName + ".rndesc");
    }
}
