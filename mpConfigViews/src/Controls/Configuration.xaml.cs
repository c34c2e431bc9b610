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
            // The theme subscription is made on Loaded; one made on an earlier load is dropped
            // first, so a reload adds no second handler.
            Loaded += (_, _) =>
            {
                ThemeManager.IsThemeChanged -= OnThemeChanged;
                ThemeManager.IsThemeChanged += OnThemeChanged;
            };
        }

        private void OnThemeChanged(object sender, ThemeChangedEventArgs e) => ThemeManager.ChangeTheme(Resources, e.Theme);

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
