using System.Collections.Generic;
using System.Windows;
using rensaRen.Updaters.UpdateItems;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Asks which new plugins to install: the checked ones are installed
    /// </summary>
    public partial class NewPlugins
    {
        private readonly List<PluginInstallItem> _installItems;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="installItems">New plugins; <see cref="BaseUpdateItem.Install"/> is set by the user</param>
        public NewPlugins(List<PluginInstallItem> installItems)
        {
            InitializeComponent();
            _installItems = installItems;
            LbPlugins.ItemsSource = installItems;
        }

        private void Install_OnClick(object sender, RoutedEventArgs e) => Close();

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            _installItems.ForEach(i => i.Install = false);
            Close();
        }
    }
}
