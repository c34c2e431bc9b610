/*
 * Reads the organization config XML file orgConfig.mpcf from the UserData folder under the
 * application's roaming AppData folder. GetValue returns one plugin property. The license server
 * properties pass the file's LicenseServer element to InvokeLicenseServerNode and build a
 * LocalLicenseServerSettings or WebLicenseServerSettings from it. Every property opens and parses
 * the file again, so results follow its current content. The two ...SettingsSet properties check
 * Exists first. The internal properties do not, so they expect the file to be present.
 */
using System;
using System.IO;
using System.Xml.Linq;

#pragma warning disable 1591

namespace rensaRen
{
    public static class OrganizationConfigFile
    {
        /// <summary>
        /// Computed once in the static constructor, so a change of AppDataDirectory later in the
        /// process does not move the file.
        /// </summary>
        private static readonly string FileName;

        static OrganizationConfigFile()
        {
            // Reading UserDataDirectory here creates the AppData and UserData folders the first
            // time the class is touched.
            FileName = Path.Combine(UserDataDirectory, "orgConfig.mpcf");
        }

        public static string UserDataDirectory
        {
            get
            {
                var userDataDirectory = Path.Combine(AppDataDirectory, "UserData");
                // The folder is created when absent, so every caller gets a directory that exists.
                if (!Directory.Exists(userDataDirectory))
                    Directory.CreateDirectory(userDataDirectory);

                return userDataDirectory;
            }
        }

        public static string AppDataDirectory
        {
            // Uses "LanleTro" under roaming AppData only when it already holds the icon or a
            // UserData folder. Otherwise it falls back to "LanleTro Data", which is created on
            // each call.
            get
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var lanleTroAppData = Path.Combine(appData, "LanleTro");
                if (Directory.Exists(lanleTroAppData))
                {
                    // it can contain any data...
                    if (File.Exists(Path.Combine(lanleTroAppData, "LanleTro.ico")) ||
                        Directory.Exists(Path.Combine(lanleTroAppData, "UserData")))
                        return lanleTroAppData;
                }

                // Else - workaround of PermissionDenied on applicationdata %appdata%
                lanleTroAppData = Path.Combine(appData, "LanleTro Data");
                // CreateDirectory does nothing when the folder already exists, so calling this on
                // every access is harmless.
                Directory.CreateDirectory(lanleTroAppData);

                return lanleTroAppData;
            }
        }


        /// <summary>
        /// File exist
        /// </summary>
        public static bool Exists
        {
            get { return File.Exists(FileName); }
        }

        public static string GetValue(string pluginName, string propertyName)
        {
            // A missing file gives null, while a missing plugin or property element gives an empty
            // string, so callers can tell the two cases apart.
            if (!Exists)
                return null;
            using (var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var xml = XElement.Load(fs);
                // Both names are looked up as elements under the root. For example,
                // GetValue("PluginA", "Url") reads the text of root/PluginA/Url.
                return xml.Element(pluginName)?.Element(propertyName)?.Value ?? string.Empty;
            }
        }

        public static bool IsLocalLicenseServerSettingsSet
        {
            get
            {
                if (!Exists)
                    return false;
                var res = false;
                // The callback runs only when a LicenseServer element exists; otherwise res keeps
                // its false default.
                InvokeLicenseServerNode(x =>
                {
                    res = new LocalLicenseServerSettings(x).IsValid;
                });
                return res;
            }
        }

        public static bool IsWebLicenseServerSettingsSet
        {
            get
            {
                if (!Exists)
                    return false;
                var res = false;
                InvokeLicenseServerNode(x =>
                {
                    res = new WebLicenseServerSettings(x).IsValid;
                });
                return res;
            }
        }

        internal static bool IsLocalLicenseServerEnable
        {
            get
            {
                var res = false;
                InvokeLicenseServerNode(x =>
                {
                    res = new LocalLicenseServerSettings(x).IsLocalLicenseServerEnable;
                });
                return res;
            }
        }

        internal static string LocalLicenseServerIpAddress
        {
            get
            {
                var res = string.Empty;
                InvokeLicenseServerNode(x =>
                {
                    // When the node exists but parsing stopped before the address, the settings
                    // leave it null, so this returns null rather than the empty-string default.
                    res = new LocalLicenseServerSettings(x).LocalLicenseServerIpAddress;
                });
                return res;
            }
        }

        internal static int LocalLicenseServerPort
        {
            get
            {
                // The result is -1 when there is no LicenseServer node. It is 0 when the node
                // exists but parsing stopped before the port was set.
                var res = -1;
                InvokeLicenseServerNode(x =>
                {
                    res = new LocalLicenseServerSettings(x).LocalLicenseServerPort;
                });
                return res;
            }
        }

        internal static bool IsWebLicenseServerEnable
        {
            get
            {
                var res = false;
                InvokeLicenseServerNode(x =>
                {
                    res = new WebLicenseServerSettings(x).IsWebLicenseServerEnable;
                });
                return res;
            }
        }

        internal static Guid WebLicenseServerGuid
        {
            get
            {
                var res = Guid.Empty;
                InvokeLicenseServerNode(x =>
                {
                    res = new WebLicenseServerSettings(x).WebLicenseServerGuid;
                });
                return res;
            }
        }

        /// <summary>
        /// FileMode.Open throws when the file is missing, which is why the public properties test
        /// Exists before calling this.
        /// </summary>
        private static void InvokeLicenseServerNode(Action<XElement> action)
        {
            using (var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // LicenseServer must be a direct child of the root element.
                var lsNode = XElement.Load(fs).Element("LicenseServer");
                if (lsNode != null)
                    action.Invoke(lsNode);
            }
        }
    }
}
