using System.Windows;
using mpConfig.ViewModels;

namespace mpConfig.Views.Controls
{
    /// <summary>
    /// Settings of the programs: theme, proxy and licence server
    /// </summary>
    public partial class Settings
    {
        /// <inheritdoc />
        public Settings()
        {
            InitializeComponent();
            // A password box can't be bound: its text is passed by hand
            Loaded += (_, _) =>
            {
                if (DataContext is MainViewModel vm)
                    PbProxyPassword.Password = vm.ProxySettingsPassword;
            };
        }

        private void PbProxyPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel vm)
                vm.ProxySettingsPassword = PbProxyPassword.Password;
        }
    }
}
