using System;
using System.Collections.Generic;
using System.IO;
using LanleTroAPI;
using rensaRen.Utils;
using rensaRen.Web.Dto;

namespace rensaRen
{
    /// <summary>
    /// Folders of the tray program and its settings (kept in the registry, subkey AutoUpdater of the programs'
    /// settings key)
    /// </summary>
    public static class UpdaterSettings
    {
        private const string SettingsKey = "AutoUpdater";

        /// <summary>
        /// Installation folder: the folder of the program
        /// </summary>
        public static string CurDir { get; set; } = Path.GetDirectoryName(typeof(UpdaterSettings).Assembly.Location);

        /// <summary>
        /// Folder of the program's data in %AppData%
        /// </summary>
        public static string AppDataDirectory => OrganizationConfigFile.AppDataDirectory;

        /// <summary>
        /// Folder of the user's data
        /// </summary>
        public static string UserDataDirectory => OrganizationConfigFile.UserDataDirectory;

        /// <summary>
        /// Folder of the drawings base
        /// </summary>
        public static string DwgBaseDirectory => Path.Combine(AppDataDirectory, "DwgBase");

        /// <summary>
        /// Folder of the loaders and shared libraries
        /// </summary>
        public static string ExtensionsDirectory => Path.Combine(CurDir, "Extensions");

        /// <summary>
        /// Folder of the downloaded installation files (created when absent)
        /// </summary>
        public static string InstallationDirectory => CreatedDirectory(Path.Combine(TemporaryDirectory, "InstallationFiles"));

        /// <summary>
        /// Folder of the program's temporary files (created when absent)
        /// </summary>
        public static string TemporaryDirectory => CreatedDirectory(Path.Combine(CurDir, "TemporaryFiles"));

        /// <summary>
        /// Install new plugins without asking
        /// </summary>
        public static bool AutoInstallNewPlugins { get; set; }

        /// <summary>
        /// Fill the standard menus after plugins are installed
        /// </summary>
        public static bool GetStandardCui { get; set; } = true;

        /// <summary>
        /// Show no result for updates that aren't important
        /// </summary>
        public static bool NotShowNotificationsForUnimportantUpdates { get; set; } = true;

        /// <summary>
        /// Show the server's html error pages
        /// </summary>
        public static bool ShowHtmlExceptionMessage { get; set; } = true;

        /// <summary>
        /// Show news of the site
        /// </summary>
        public static bool ShowNews { get; set; } = true;

        /// <summary>
        /// Show the progress window for important updates
        /// </summary>
        public static bool ShowProgressDialog { get; set; } = true;

        /// <summary>
        /// Show the result of an update
        /// </summary>
        public static bool ShowResultDialog { get; set; } = true;

        /// <summary>
        /// Double click of the tray icon: 0 - settings, 1 - configurator
        /// </summary>
        public static int DoubleMouseClick { get; set; }

        /// <summary>
        /// Interval of the update checks: 0 - 30 minutes, 1 - hour, 2 - 2 hours, 3 - 4 hours, 4 - 8 hours
        /// </summary>
        public static int UpdateCheckTime { get; set; } = 1;

        /// <summary>
        /// Scopes of the news the user is notified of (<see cref="Variables.NewsItemNotificationStateIds"/>)
        /// </summary>
        public static List<int> NewsItemNotificationStateIds
        {
            get => Variables.NewsItemNotificationStateIds;
            set => Variables.NewsItemNotificationStateIds = value;
        }

        /// <summary>
        /// General version of the installation, or "Error"
        /// </summary>
        public static string CurrentGeneralVersion { get; set; }

        /// <summary>
        /// Plugins of the last answer of the update service
        /// </summary>
        public static List<PluginDto> RemotePlugins { get; set; }

        /// <summary>
        /// A new folder in <see cref="InstallationDirectory"/>
        /// </summary>
        public static string GetRandomInstallationDirectory()
        {
            return CreatedDirectory(Path.Combine(InstallationDirectory, Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Reads the settings; a value not stored keeps its current value
        /// </summary>
        public static void LoadSettings()
        {
            AutoInstallNewPlugins = Load(nameof(AutoInstallNewPlugins), AutoInstallNewPlugins);
            GetStandardCui = Load(nameof(GetStandardCui), GetStandardCui);
            NotShowNotificationsForUnimportantUpdates = Load(nameof(NotShowNotificationsForUnimportantUpdates), NotShowNotificationsForUnimportantUpdates);
            ShowHtmlExceptionMessage = Load(nameof(ShowHtmlExceptionMessage), ShowHtmlExceptionMessage);
            ShowNews = Load(nameof(ShowNews), ShowNews);
            ShowProgressDialog = Load(nameof(ShowProgressDialog), ShowProgressDialog);
            ShowResultDialog = Load(nameof(ShowResultDialog), ShowResultDialog);
            DoubleMouseClick = int.TryParse(RegistryUtils.GetValue(SettingsKey, nameof(DoubleMouseClick)), out var click) && click is 0 or 1
                ? click
                : DoubleMouseClick;
            UpdateCheckTime = int.TryParse(RegistryUtils.GetValue(SettingsKey, nameof(UpdateCheckTime)), out var time) && time is >= 0 and <= 4
                ? time
                : UpdateCheckTime;
        }

        /// <summary>
        /// Stores the settings
        /// </summary>
        public static void SaveSettings()
        {
            Save(nameof(AutoInstallNewPlugins), AutoInstallNewPlugins);
            Save(nameof(GetStandardCui), GetStandardCui);
            Save(nameof(NotShowNotificationsForUnimportantUpdates), NotShowNotificationsForUnimportantUpdates);
            Save(nameof(ShowHtmlExceptionMessage), ShowHtmlExceptionMessage);
            Save(nameof(ShowNews), ShowNews);
            Save(nameof(ShowProgressDialog), ShowProgressDialog);
            Save(nameof(ShowResultDialog), ShowResultDialog);
            Save(nameof(DoubleMouseClick), DoubleMouseClick);
            Save(nameof(UpdateCheckTime), UpdateCheckTime);
        }

        private static bool Load(string name, bool current) =>
            bool.TryParse(RegistryUtils.GetValue(SettingsKey, name), out var value) ? value : current;

        private static void Save(string name, object value) => RegistryUtils.SetValue(SettingsKey, name, value.ToString());

        private static string CreatedDirectory(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
