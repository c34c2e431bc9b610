/*
 * Code-behind for the main configurator window. It hands window events to the MainViewModel held
 * in DataContext: the model can refuse a close, and once the window has closed, the model's
 * application-wide token source is cancelled before the model's own close handling runs. Switching
 * tabs fills in a default product for the Customize tab or loads the change history. Three seconds
 * after the first render, a notice appears if the assembly is not running from its folder under
 * the roaming application-data directory.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LanleTroAPI.Enums;
using rensaRen.Utils;
using mpConfig.ViewModels;

namespace mpConfig.Views
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <inheritdoc />
        public MainWindow()
        {
            InitializeComponent();
            Title = LanleTroAPI.Language.GetItem("Configurator", "title1");
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            // Cancel runs before OnClosed, so work watching AppCancellationTokenSource's token is
            // told to stop before the model's close handling runs.
            var vm = (MainViewModel)DataContext;
            vm?.AppCancellationTokenSource.Cancel();
            vm?.OnClosed();
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            var vm = (MainViewModel)DataContext;
            if (vm != null)
            {
                // When OnClosing returns true, setting e.Cancel keeps the window open, so Closed
                // is not raised for this attempt.
                var cancelClosing = vm.OnClosing();
                if (cancelClosing)
                    e.Cancel = true;
            }
        }

        private void MainTab_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is TabControl tabControl)
            {
                var vm = (MainViewModel)DataContext;
                switch (tabControl.SelectedIndex)
                {
                    case 1: // Customize
                        // A product is picked only when none is selected yet, so the user's choice
                        // survives leaving and returning to the tab. The product saved in the
                        // registry is used if it parses to SupportedProduct and is still in
                        // AutodeskProducts. Otherwise the first available product is used, and
                        // with no products nothing is set.
                        if (vm.AutodeskProductForMenu == null)
                        {
                            if (Enum.TryParse(RegistryUtils.GetValue("AutodeskProductForMenu"), out SupportedProduct lastSelected)
                                && vm.AutodeskProducts.Contains(lastSelected))
                                vm.AutodeskProductForMenu = lastSelected;
                            else if (vm.AutodeskProducts.Any())
                                vm.AutodeskProductForMenu = vm.AutodeskProducts.First();
                        }

                        break;
                    case 3: // Change story
                        // The change history is reloaded every time the tab at index 3 is
                        // selected.
                        vm.LoadChangeStory();
                        break;
                }
            }
        }

        private async void MainWindow_OnContentRendered(object sender, EventArgs e)
        {
            // show notification with path
            await Task.Delay(TimeSpan.FromSeconds(3));
            // The folder of the assembly holding MainViewModel is compared case-insensitively with
            // the expected folder. On a mismatch, a localized message and the expected path are
            // shown.
            var currentPath = Path.GetDirectoryName(typeof(MainViewModel).Assembly.Location);
            var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ModPlus");
            if (!string.Equals(currentPath, appDataPath, StringComparison.OrdinalIgnoreCase))
            {
                ShowNotification(LanleTroAPI.Language.GetItem(App.LangItem, "msg36") + Environment.NewLine + appDataPath);
            }
        }
    }
}
