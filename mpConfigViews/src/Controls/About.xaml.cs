/*
 * Builds the About panel. It lists, with its file version, each of four program files that exists
 * in the application directory. It applies the configured theme and keeps the panel following
 * later theme changes. Its buttons open external links. The theme is set once in the constructor,
 * and after that it is reapplied from ThemeManager's change event through OnThemeChanged.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanleTroAPI;
using LanleTroStyle;

namespace mpConfig.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для About.xaml
    /// </summary>
    public partial class About
    {
        /// <inheritdoc />
        public About()
        {
            // Must run before the list is filled, since ListBox only exists once the XAML is
            // loaded.
            InitializeComponent();
            // Versions of the programs' files
            ListBox.ItemsSource = new[] { "mpConfig.exe", "rensaRen.exe", "LanleTroAPI.dll", "LanleTroStyle.dll" }
                .Select(f => Path.Combine(Constants.CurrentDirectory, f))
                .Where(File.Exists)
                .Select(f => $"{Path.GetFileName(f)} {FileVersionInfo.GetVersionInfo(f).FileVersion}");
            // Applies the stored configurator style at construction; later switches arrive through
            // OnThemeChanged.
            ThemeManager.ChangeTheme(Resources, ThemeManager.GetTheme(Variables.ConfiguratorStyle));
            // The theme subscription is made on Loaded; one made on an earlier load is dropped
            // first, so a reload adds no second handler.
            Loaded += (_, _) =>
            {
                ThemeManager.IsThemeChanged -= OnThemeChanged;
                ThemeManager.IsThemeChanged += OnThemeChanged;
            };
        }

        /// <summary>
        /// Reapplies the theme carried by the event to this control's own Resources only, so other
        /// windows restyle through their own handlers.
        /// </summary>
        private void OnThemeChanged(object sender, ThemeChangedEventArgs e) => ThemeManager.ChangeTheme(Resources, e.Theme);

        private void WebSite_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://vendor.example");
        }

        private void VkGroup_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://vk.com/vendorgroup");
        }

        private void FacebookGroup_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.facebook.com/groups/000000000000000/");
        }

        private void YoutubeChanel_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.youtube.com/c/VendorChannel");
        }

        private void SendEmail_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto:support@vendor.example");
        }

        private void TelegramGroup_OnClick(object sender, RoutedEventArgs e)
        {
            // The CIS-language check picks between two support channels.
            Process.Start(LanleTroAPI.Language.IsCIS() ? "https://t.me/VendorSupport" : "https://t.me/VendorSupportEn");
        }

        private void LinkedinGroup_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.linkedin.com/company/00000000/");
        }
    }
}
