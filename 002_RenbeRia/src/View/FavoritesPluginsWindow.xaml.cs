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
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
