using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanleTroAPI;
using LanleTroStyle;

namespace mpConfig.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для Configuration.xaml
    /// </summary>
    public partial class Configuration
    {
        /// <inheritdoc />
        public Configuration()
        {
            InitializeComponent();
            ThemeManager.ChangeTheme(Resources, ThemeManager.GetTheme(Variables.ConfiguratorStyle));
            // The theme subscription is added on every Loaded event and never removed.
            Loaded += (_, _) =>
            {
                ThemeManager.IsThemeChanged += (_, themeArgs) => ThemeManager.ChangeTheme(Resources, themeArgs.Theme);
            };
        }

        /// <summary>
        /// The inner list boxes would otherwise consume the wheel; the event is marked handled and
        /// forwarded to the outer scroll viewer so the whole product panel scrolls.
        /// </summary>
        private void UIElement_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            SupportProductsScrollViewer.ScrollToVerticalOffset(SupportProductsScrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
