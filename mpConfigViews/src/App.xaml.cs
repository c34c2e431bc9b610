using System.Threading.Tasks;
using System.Windows;
using mpConfig.ViewModels;
using mpConfig.Views;

namespace mpConfig
{
    /// <summary>
    /// The configurator program: a splash screen while the view model loads, then the main window
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Section of the configurator's texts in the language files
        /// </summary>
        public const string LangItem = "Configurator";

        /// <inheritdoc />
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var splashScreen = new Views.SplashScreen();
            splashScreen.Show();

            // The products and plugins are read off the window thread, so the splash screen is drawn
            var viewModel = await Task.Run(() => new MainViewModel());
            var mainWindow = new MainWindow { DataContext = viewModel };
            MainWindow = mainWindow;
            mainWindow.Show();
            splashScreen.Close();

            await viewModel.CheckInternetAsync();
        }
    }
}
