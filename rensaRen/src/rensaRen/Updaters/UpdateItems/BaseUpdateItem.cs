/*
 * Common state for every kind of update entry: what to download and install, whether the user
 * selected it, where its file was downloaded and whether installation succeeded.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace rensaRen.Updaters.UpdateItems
{
    /// <summary>
    /// XmlInclude lets XmlSerializer handle the four derived types wherever a BaseUpdateItem is
    /// declared.
    /// </summary>
    [XmlInclude(typeof(AppUpdateItem))]
    [XmlInclude(typeof(PluginInstallItem))]
    [XmlInclude(typeof(PluginUpdateItem))]
    [XmlInclude(typeof(UpdaterUpdateItem))]
    public abstract class BaseUpdateItem : INotifyPropertyChanged
    {
        private bool _install;

        protected BaseUpdateItem(bool install)
        {
            _install = install;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public string Name { get; set; }

        /// <summary>
        /// Local name of plugin or app for messages
        /// </summary>
        public string LocalName { get; set; }

        public string Version { get; set; }

        public string InstallationFileName { get; set; }

        /// <summary>
        /// Only Install raises PropertyChanged, so bound views follow selection changes but not
        /// other properties.
        /// </summary>
        public bool Install
        {
            get => _install;
            set
            {
                _install = value;
                OnPropertyChanged();
            }
        }
        
        public bool IsInstalled { get; set; }
        
        /// <summary>
        /// For downloaded updates. Папка с файлами обновлений
        /// </summary>
        public string UpdatesFolder { get; set; }

        /// <summary>
        /// A null UpdatesFolder becomes empty, so the file is then looked up relative to the
        /// working directory; a null InstallationFileName makes Path.Combine throw.
        /// </summary>
        public bool HasInstallFile()
        {
            return File.Exists(Path.Combine(UpdatesFolder ?? string.Empty, InstallationFileName));
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
