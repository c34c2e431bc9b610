namespace RenbeRia.View;

using LanleTroAPI;
using LanleTroStyle.Controls;
using System.Windows;

/// <summary>
/// Interaction logic for FavoritesPluginsWindow.xaml
/// </summary>
internal partial class FavoritesPluginsWindow
{
    public FavoritesPluginsWindow()
    {
        InitializeComponent();

        // The title comes from localization resources, so it follows the interface language.
        this.Title = LanleTroAPI.Language.GetItem("RevitDlls", "h82");
        LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources);

        // The favourites are saved when the window closes, by its X as by its close button.
        Closed += (_, _) => (DataContext as FavoritesPluginsContext)?.OnClosedCommand.Execute(null);
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
