using System;
using System.Collections.Generic;
using System.Linq;
using rensaRen;
using rensaRen.Utils;

namespace LanleTroAPI
{
    /// <summary>
    /// The user's settings shared by all programs, kept in the registry beside the other settings
    /// (<see cref="RegistryUtils"/>); the organisation's licence-server settings, when its file sets them,
    /// come first (<see cref="OrganizationConfigFile"/>)
    /// </summary>
    public static class Variables
    {
        /// <summary>
        /// Theme name of the configurator
        /// </summary>
        public static string ConfiguratorStyle
        {
            get => RegistryUtils.GetValue(nameof(ConfiguratorStyle));
            set => RegistryUtils.SetValue(nameof(ConfiguratorStyle), value);
        }

        /// <summary>
        /// Id of the signed-in user; 0 when nobody is signed in
        /// </summary>
        public static int UserId
        {
            get => RegistryUtils.GetValue<int>(nameof(UserId));
            set => RegistryUtils.SetValue(nameof(UserId), value.ToString());
        }

        /// <summary>
        /// Sign-in token of the user
        /// </summary>
        public static string UserAuthToken
        {
            get => RegistryUtils.GetValue(nameof(UserAuthToken));
            set => RegistryUtils.SetValue(nameof(UserAuthToken), value);
        }

        /// <summary>
        /// Encrypted user info of the last successful request
        /// </summary>
        public static string UserInfoHash
        {
            get => RegistryUtils.GetValue(nameof(UserInfoHash));
            set => RegistryUtils.SetValue(nameof(UserInfoHash), value);
        }

        /// <summary>
        /// Encrypted user info kept for work without connection
        /// </summary>
        public static string UserInfoHashNoConnection
        {
            get => RegistryUtils.GetValue(nameof(UserInfoHashNoConnection));
            set => RegistryUtils.SetValue(nameof(UserInfoHashNoConnection), value);
        }

        /// <summary>
        /// Licences are requested from a local licence server
        /// </summary>
        public static bool IsLocalLicenseServerEnable
        {
            get => OrganizationConfigFile.IsLocalLicenseServerSettingsSet
                ? OrganizationConfigFile.IsLocalLicenseServerEnable
                : RegistryUtils.GetValue<bool>(nameof(IsLocalLicenseServerEnable));
            set => RegistryUtils.SetValue(nameof(IsLocalLicenseServerEnable), value.ToString());
        }

        /// <summary>
        /// IP address of the local licence server
        /// </summary>
        public static string LocalLicenseServerIpAddress
        {
            get => OrganizationConfigFile.IsLocalLicenseServerSettingsSet
                ? OrganizationConfigFile.LocalLicenseServerIpAddress
                : RegistryUtils.GetValue(nameof(LocalLicenseServerIpAddress));
            set => RegistryUtils.SetValue(nameof(LocalLicenseServerIpAddress), value);
        }

        /// <summary>
        /// Port of the local licence server; null when not set
        /// </summary>
        public static int? LocalLicenseServerPort
        {
            get => OrganizationConfigFile.IsLocalLicenseServerSettingsSet
                ? OrganizationConfigFile.LocalLicenseServerPort
                : int.TryParse(RegistryUtils.GetValue(nameof(LocalLicenseServerPort)), out var port) ? port : (int?)null;
            set => RegistryUtils.SetValue(nameof(LocalLicenseServerPort), value?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Licences are requested from the web licence server
        /// </summary>
        public static bool IsWebLicenseServerEnable
        {
            get => OrganizationConfigFile.IsWebLicenseServerSettingsSet
                ? OrganizationConfigFile.IsWebLicenseServerEnable
                : RegistryUtils.GetValue<bool>(nameof(IsWebLicenseServerEnable));
            set => RegistryUtils.SetValue(nameof(IsWebLicenseServerEnable), value.ToString());
        }

        /// <summary>
        /// Id of the web licence server
        /// </summary>
        public static Guid WebLicenseServerGuid
        {
            get => OrganizationConfigFile.IsWebLicenseServerSettingsSet
                ? OrganizationConfigFile.WebLicenseServerGuid
                : RegistryUtils.GetValue<Guid>(nameof(WebLicenseServerGuid));
            set => RegistryUtils.SetValue(nameof(WebLicenseServerGuid), value.ToString());
        }

        /// <summary>
        /// E-mail of the user at the web licence server
        /// </summary>
        public static string WebLicenseServerUserEmail
        {
            get => RegistryUtils.GetValue(nameof(WebLicenseServerUserEmail));
            set => RegistryUtils.SetValue(nameof(WebLicenseServerUserEmail), value);
        }

        /// <summary>
        /// Do not connect to the licence server at the next start of AutoCAD
        /// </summary>
        public static bool DisableConnectionWithLicenseServerInAutoCAD
        {
            get => RegistryUtils.GetValue<bool>(nameof(DisableConnectionWithLicenseServerInAutoCAD));
            set => RegistryUtils.SetValue(nameof(DisableConnectionWithLicenseServerInAutoCAD), value.ToString());
        }

        /// <summary>
        /// Do not connect to the licence server at the next start of Revit
        /// </summary>
        public static bool DisableConnectionWithLicenseServerInRevit
        {
            get => RegistryUtils.GetValue<bool>(nameof(DisableConnectionWithLicenseServerInRevit));
            set => RegistryUtils.SetValue(nameof(DisableConnectionWithLicenseServerInRevit), value.ToString());
        }

        /// <summary>
        /// Do not connect to the licence server at the next start of Renga
        /// </summary>
        public static bool DisableConnectionWithLicenseServerInRenga
        {
            get => RegistryUtils.GetValue<bool>(nameof(DisableConnectionWithLicenseServerInRenga));
            set => RegistryUtils.SetValue(nameof(DisableConnectionWithLicenseServerInRenga), value.ToString());
        }

        /// <summary>
        /// Scopes of the news the user is notified of; -1 is all news (the value when not set)
        /// </summary>
        public static List<int> NewsItemNotificationStateIds
        {
            get
            {
                var ids = RegistryUtils.GetValue(nameof(NewsItemNotificationStateIds))
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => int.TryParse(s, out var id) ? id : (int?)null)
                    .Where(id => id.HasValue)
                    .Select(id => id.Value)
                    .ToList();
                return ids.Any() ? ids : new List<int> { -1 };
            }
            set => RegistryUtils.SetValue(nameof(NewsItemNotificationStateIds), string.Join(",", value));
        }
    }
}
