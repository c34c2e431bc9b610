using System;
using System.Windows;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Settings of the tray program: edited in place, saved when the window closes
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Settings()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override void OnClosed(EventArgs e)
        {
            UpdaterSettings.SaveSettings();
            base.OnClosed(e);
        }

        private void NewsNotifications_OnClick(object sender, RoutedEventArgs e)
        {
            NotificationSettings.ShowNotificationSettings();
        }
    }
}
