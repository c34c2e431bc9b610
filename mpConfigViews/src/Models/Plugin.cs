using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanleTroAPI.Enums;
using LanleTroAPI.Mvvm;
using Microsoft.Win32;
using rensaRen;

namespace mpConfig.Models
{
    /// <summary>
    /// A plugin installed for one version of a product; whether it is on is kept in the plugin record
    /// of the registry (<see cref="RegistryData"/>)
    /// </summary>
    public class Plugin : ObservableObject
    {
        private bool _isOn;

        /// <summary>
        /// Create the plugin item
        /// </summary>
        /// <param name="name">Plugin name</param>
        /// <param name="externalVersion">Version of the product it is built for; empty when the plugin has no versions</param>
        /// <param name="isOn">The plugin is on</param>
        public Plugin(string name, string externalVersion, bool isOn)
        {
            Name = name;
            ExternalVersion = externalVersion;
            _isOn = isOn;
        }

        /// <summary>
        /// Plugin name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Version of the product the plugin is built for; empty when the plugin has no versions
        /// </summary>
        public string ExternalVersion { get; }

        /// <summary>
        /// Local name of the plugin
        /// </summary>
        public string LocalName => LanleTroAPI.Language.GetPluginLocalName(Name);

        /// <summary>
        /// Name shown in the list: the local name and the product version
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(ExternalVersion) ? LocalName : $"{LocalName} ({ExternalVersion})";

        /// <summary>
        /// The plugin is on; a change is saved at once
        /// </summary>
        public bool IsOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                    return;
                _isOn = value;
                RegistryData.SavePluginData(Name, ExternalVersion, value.ToString());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Addresses of the plugin's video demonstrations: the "Video" item of the plugin's section in
        /// the language file, separated by white space
        /// </summary>
        public List<string> Videos => LanleTroAPI.Language.GetItem(Name, "Video")
            .Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        /// <summary>
        /// The plugin has a video demonstration
        /// </summary>
        public bool HasVideos => Videos.Any();

        /// <summary>
        /// The plugins of the product that have a record in the registry and a file in the
        /// product's folder of Functions (<see cref="RegistryData.GetLocalPlugins"/>)
        /// </summary>
        /// <param name="product">Product</param>
        public static List<Plugin> GetInstalled(SupportedProduct product)
        {
            var functions = Path.Combine(UpdaterSettings.CurDir, "Functions");
            if (!Directory.Exists(functions))
                return new List<Plugin>();
            return RegistryData.GetLocalPlugins()
                .Select(key => key.Split('$'))
                .Where(parts => Directory.Exists(Path.Combine(functions, product.ToString(), parts[0])))
                .Select(parts => parts.Length > 1
                    ? new Plugin(parts[0], parts[1], ReadIsOn(parts[0] + "\\" + parts[1]))
                    : new Plugin(parts[0], string.Empty, ReadIsOn(parts[0])))
                .OrderBy(p => p.DisplayName)
                .ToList();
        }

        /// <summary>
        /// The OnOff value of the record, read as <see cref="RegistryData.PluginAnyFileExistAndOn"/>
        /// reads it: set and not "false"
        /// </summary>
        private static bool ReadIsOn(string path)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\LanleTro\Plugins\" + path) ??
                             Registry.CurrentUser.OpenSubKey(@"LanleTro\Functions\" + path))
            {
                var onOff = key?.GetValue("OnOff") as string;
                return !string.IsNullOrEmpty(onOff) && (!bool.TryParse(onOff, out var b) || b);
            }
        }
    }
}
