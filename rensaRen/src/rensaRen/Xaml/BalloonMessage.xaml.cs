using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Balloon with the result of an update and its errors
    /// </summary>
    public partial class BalloonMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="needToOpenConfigurator">Offer to open the configurator (to update the menus)</param>
        /// <param name="message">Result</param>
        /// <param name="errors">Errors; empty when none</param>
        /// <param name="canClose">Show the close button</param>
        public BalloonMessage(bool needToOpenConfigurator, string message, string errors, bool canClose)
        {
            InitializeComponent();
            TbMessage.Text = message;
            TbErrors.Text = errors;
            TbErrors.Visibility = string.IsNullOrEmpty(errors) ? Visibility.Collapsed : Visibility.Visible;
            BtOpenConfigurator.Visibility = needToOpenConfigurator ? Visibility.Visible : Visibility.Collapsed;
            BtClose.Visibility = canClose ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OpenConfigurator_OnClick(object sender, RoutedEventArgs e)
        {
            var configurator = Path.Combine(UpdaterSettings.CurDir, "mpConfig.exe");
            if (File.Exists(configurator))
                Process.Start(configurator);
            Close_OnClick(sender, e);
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            if (Parent is Popup popup)
                popup.IsOpen = false;
        }
    }
}
