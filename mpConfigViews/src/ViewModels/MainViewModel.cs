using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LanleTroAPI;
using LanleTroAPI.Enums;
using LanleTroAPI.Mvvm;
using LanleTroStyle;
using mpConfig.Models;
using mpConfig.Views;
using rensaRen.Utils;
using rensaRen.Web;
using ISupportedProduct = SupportedProducts.Products.ISupportedProduct;
using ProductStorage = SupportedProducts.Products.ProductStorage;

namespace mpConfig.ViewModels
{
    /// <summary>
    /// View model of the main window: the products and their plugins, the product of the menu and
    /// the settings of the programs
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        private readonly ProductStorage _productStorage = new ProductStorage();
        private List<Plugin> _plugins = new List<Plugin>();
        private SupportedProduct? _selectedProduct;
        private SupportedProduct? _autodeskProductForMenu;
        private string _searchText = string.Empty;
        private bool _hasNoInternet;
        private List<ChangeStoryItem> _changeStory;

        /// <summary>
        /// Create the view model: find the products and the plugins of the first one
        /// </summary>
        public MainViewModel()
        {
            Products = new[] { SupportedProduct.AutoCAD, SupportedProduct.Revit, SupportedProduct.Renga }
                .Where(p => GetProducts(p).Any())
                .ToList();
            AutodeskProducts = Products.Where(p => p != SupportedProduct.Renga).ToList();
            if (Products.Any())
                SelectedProduct = Products.First();
            OpenVideoCommand = new RelayCommand<Plugin>(OpenVideo);
        }

        /// <summary>
        /// Cancelled when the main window closes
        /// </summary>
        public CancellationTokenSource AppCancellationTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// Installed AutoCAD versions
        /// </summary>
        public IEnumerable<ISupportedProduct> AutocadProducts => GetProducts(SupportedProduct.AutoCAD);

        /// <summary>
        /// Installed Revit versions
        /// </summary>
        public IEnumerable<ISupportedProduct> RevitProducts => GetProducts(SupportedProduct.Revit);

        /// <summary>
        /// Installed Renga
        /// </summary>
        public IEnumerable<ISupportedProduct> RengaProducts => GetProducts(SupportedProduct.Renga);

        /// <summary>
        /// Products with at least one installed version
        /// </summary>
        public List<SupportedProduct> Products { get; }

        /// <summary>
        /// Product whose plugins are listed
        /// </summary>
        public SupportedProduct? SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                _selectedProduct = value;
                _plugins = value.HasValue ? Plugin.GetInstalled(value.Value) : new List<Plugin>();
                OnPropertyChanged();
                OnPropertyChanged(nameof(Plugins));
            }
        }

        /// <summary>
        /// Text the plugins are searched by (name or local name, case ignored)
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value ?? string.Empty;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Plugins));
            }
        }

        /// <summary>
        /// Installed plugins of the selected product that match the search text
        /// </summary>
        public List<Plugin> Plugins
        {
            get
            {
                var text = SearchText.Trim();
                return _plugins.Where(p => p.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                           p.LocalName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
        }

        /// <summary>
        /// Open the video demonstrations of a plugin
        /// </summary>
        public ICommand OpenVideoCommand { get; }

        /// <summary>
        /// The web services could not be reached
        /// </summary>
        public bool HasNoInternet
        {
            get => _hasNoInternet;
            private set
            {
                _hasNoInternet = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Products with a menu to customise (AutoCAD and Revit) that are installed
        /// </summary>
        public List<SupportedProduct> AutodeskProducts { get; }

        /// <summary>
        /// Product whose menu is customised; remembered in the registry
        /// </summary>
        public SupportedProduct? AutodeskProductForMenu
        {
            get => _autodeskProductForMenu;
            set
            {
                _autodeskProductForMenu = value;
                RegistryUtils.SetValue(nameof(AutodeskProductForMenu), value?.ToString() ?? string.Empty);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Names of the themes of the configurator
        /// </summary>
        public List<string> Themes { get; } = new List<string> { "Light", "Dark" };

        /// <summary>
        /// Theme of the configurator (<see cref="Variables.ConfiguratorStyle"/>)
        /// </summary>
        public string Theme
        {
            get => Themes.Contains(Variables.ConfiguratorStyle) ? Variables.ConfiguratorStyle : Themes[0];
            set
            {
                Variables.ConfiguratorStyle = value;
                ThemeManager.ChangeTheme(System.Windows.Application.Current.Resources, ThemeManager.GetTheme(value));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Web requests go through the proxy below
        /// </summary>
        public bool UseProxySettings
        {
            get => bool.TryParse(RegistryUtils.GetValue(nameof(UseProxySettings)), out var b) && b;
            set => RegistryUtils.SetValue(nameof(UseProxySettings), value.ToString());
        }

        /// <summary>
        /// Address of the proxy
        /// </summary>
        public string ProxySettingsAddress
        {
            get => RegistryUtils.GetValue(nameof(ProxySettingsAddress));
            set => RegistryUtils.SetValue(nameof(ProxySettingsAddress), value);
        }

        /// <summary>
        /// Port of the proxy
        /// </summary>
        public string ProxySettingsPort
        {
            get => RegistryUtils.GetValue(nameof(ProxySettingsPort));
            set => RegistryUtils.SetValue(nameof(ProxySettingsPort), value);
        }

        /// <summary>
        /// Login at the proxy
        /// </summary>
        public string ProxySettingsLogin
        {
            get => RegistryUtils.GetValue(nameof(ProxySettingsLogin));
            set => RegistryUtils.SetValue(nameof(ProxySettingsLogin), value);
        }

        /// <summary>
        /// Password at the proxy
        /// </summary>
        public string ProxySettingsPassword
        {
            get => RegistryUtils.GetValue(nameof(ProxySettingsPassword));
            set => RegistryUtils.SetValue(nameof(ProxySettingsPassword), value);
        }

        /// <summary>
        /// Check whether the web services can be reached; the answer is dropped when the window has
        /// closed meanwhile
        /// </summary>
        public async Task CheckInternetAsync()
        {
            var hasConnection = (await WebUtils.HasAllConnectionAsync(1)).Item1;
            if (!AppCancellationTokenSource.IsCancellationRequested)
                HasNoInternet = !hasConnection;
        }

        /// <summary>
        /// Items of the change story, with whether their versions are installed; null until loaded
        /// </summary>
        public List<ChangeStoryItem> ChangeStory
        {
            get => _changeStory;
            private set
            {
                _changeStory = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Load the change story unless it is loaded (a selection in its list raises the tab's event again)
        /// </summary>
        public async void LoadChangeStory()
        {
            if (ChangeStory?.Any() != true)
                ChangeStory = await ChangeStoryItem.LoadAllAsync();
        }

        /// <summary>
        /// The main window is closing; <c>true</c> keeps it open. Every change is saved when it is
        /// made, so nothing holds the window open.
        /// </summary>
        public bool OnClosing() => false;

        /// <summary>
        /// The main window has closed
        /// </summary>
        public void OnClosed() => AppCancellationTokenSource.Dispose();

        private IEnumerable<ISupportedProduct> GetProducts(SupportedProduct product)
        {
            switch (product)
            {
                case SupportedProduct.AutoCAD:
                    return _productStorage.Autocad;
                case SupportedProduct.Revit:
                    return _productStorage.Revit;
                default:
                    return _productStorage.Renga;
            }
        }

        private static void OpenVideo(Plugin plugin)
        {
            var videos = plugin.Videos;
            if (videos.Count == 1)
                new OpenVideo(videos[0]).Show();
            else if (videos.Count > 1)
                new OpenVideoList(videos).Show();
        }
    }
}
