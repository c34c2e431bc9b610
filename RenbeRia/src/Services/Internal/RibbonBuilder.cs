namespace RenbeRia.Services.Internal
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Autodesk.Windows;
    using LanleTroAPI;
    using LanleTroAPI.Services;
    using Models.Internal;
    using View;
    using RibbonPanel = Autodesk.Windows.RibbonPanel;
    using RibbonTab = Autodesk.Windows.RibbonTab;

    /// <summary>
    /// The library's tab of the host's ribbon, and the list of every command the ribbon offers
    /// </summary>
    internal class RibbonBuilder
    {
        private readonly List<RibbonPanel> _favoritePanels = new List<RibbonPanel>();
        private RibbonTab _tab;

        /// <summary>
        /// Name of a ribbon button: a name of several words is split over two lines at the space nearest its
        /// middle, as large buttons show it
        /// </summary>
        public string ConvertLName(string name)
        {
            if (string.IsNullOrEmpty(name) || !name.Contains(" "))
                return name;
            var middle = name.Length / 2;
            var spaces = Enumerable.Range(0, name.Length).Where(i => name[i] == ' ');
            var split = spaces.OrderBy(i => System.Math.Abs(i - middle)).First();
            return name.Substring(0, split) + "\n" + name.Substring(split + 1);
        }

        /// <summary>
        /// The commands of the ribbon's buttons, by tab and panel; tabs and panels without commands are left out
        /// </summary>
        /// <param name="onlyVisibleTabs">Only the tabs now shown</param>
        public IEnumerable<Models.Internal.RibbonTab> GetAllRibbonCommands(bool onlyVisibleTabs)
        {
            foreach (var ribbonTab in ComponentManager.Ribbon.Tabs.Where(t => t.IsVisible || !onlyVisibleTabs))
            {
                var tab = new Models.Internal.RibbonTab(ribbonTab.Title ?? ribbonTab.Id);
                foreach (var source in ribbonTab.Panels.Except(_favoritePanels).Select(p => p.Source).Where(s => s != null))
                {
                    var panel = new Models.Internal.RibbonPanel(source.Title ?? source.Name);
                    panel.Commands.AddRange(source.Items.OfType<RibbonButton>().Select(b => new RibbonCommand(b)).Where(c => c.IsValid));
                    if (!panel.IsEmpty)
                        tab.Panels.Add(panel);
                }

                if (!tab.IsEmpty)
                    yield return tab;
            }
        }

        /// <summary>
        /// Add the library's tab to the ribbon, with the button that opens the favourite commands and the saved
        /// favourite panels
        /// </summary>
        public void CreateTab()
        {
            var source = new RibbonPanelSource { Id = nameof(ModPlus) + "_Favorites", Title = Language.GetItem("CUI", "favorites") };
            source.Items.Add(new RibbonButton
            {
                Id = nameof(ModPlus) + "_FavoritesPlugins",
                Orientation = Orientation.Vertical,
                Size = RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = ConvertLName(Language.GetItem("RevitDlls", "h82")),
                CommandHandler = new ShowFavoritesCommand()
            });
            _tab = new RibbonTab { Id = nameof(ModPlus), Title = nameof(ModPlus) };
            _tab.Panels.Add(new RibbonPanel { Source = source });
            ComponentManager.Ribbon.Tabs.Add(_tab);
            CreateFavoritePanels();
        }

        /// <summary>
        /// Build on the library's tab one panel per saved favourite panel, with a button for each of its commands
        /// that the ribbon has, doing what that ribbon button does; the panels of an earlier build are replaced
        /// </summary>
        public void CreateFavoritePanels()
        {
            _favoritePanels.ForEach(p => _tab.Panels.Remove(p));
            _favoritePanels.Clear();
            var settings = new UserSettingsService("RevitFavorites");
            var hideTextOfSmallButtons = settings.Get<bool>("HideTextOfSmallButtons");
            var ribbonCommands = GetAllRibbonCommands(false).SelectMany(t => t.Panels).SelectMany(p => p.Commands).ToList();
            foreach (var favoritePanel in settings.Get<List<FavoritePanel>>("FavoriteCommands"))
            {
                var source = new RibbonPanelSource { Id = nameof(ModPlus) + "_Favorites" + _favoritePanels.Count, Title = favoritePanel.Name };
                foreach (var command in favoritePanel.Commands)
                {
                    if (ribbonCommands.FirstOrDefault(c => c.SameId(command)) is not { } ribbonCommand)
                        continue;
                    source.Items.Add(new RibbonButton
                    {
                        Id = source.Id + "_" + command.Id,
                        Orientation = command.IsLarge ? Orientation.Vertical : Orientation.Horizontal,
                        Size = command.IsLarge ? RibbonItemSize.Large : RibbonItemSize.Standard,
                        ShowImage = true,
                        ShowText = command.IsLarge || !hideTextOfSmallButtons,
                        Text = command.IsLarge ? ConvertLName(ribbonCommand.Text) : ribbonCommand.Text,
                        CommandHandler = ribbonCommand.RibbonButton.CommandHandler,
                        ToolTip = ribbonCommand.RibbonButton.ToolTip,
                        Image = ribbonCommand.Image,
                        LargeImage = ribbonCommand.LargeImage
                    });
                }

                _favoritePanels.Add(new RibbonPanel { Source = source });
                _tab.Panels.Add(_favoritePanels.Last());
            }
        }

        private class ShowFavoritesCommand : ICommand
        {
            public event System.EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            /// <summary>
            /// Show the favourites window; its changes are saved when it closes and then built on the tab
            /// </summary>
            public void Execute(object parameter) => SafeExecute.Execute(() =>
            {
                var context = new FavoritesPluginsContext();
                var window = new FavoritesPluginsWindow { DataContext = context };
                ModPlus.ShowModal(window);
                App.RibbonBuilder.CreateFavoritePanels();
            });
        }
    }
}
