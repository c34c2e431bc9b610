/*
 * Modal sheet picker. It lists the sheets it is given, and Accept is enabled only while at least
 * one sheet is selected. The Accept and Cancel buttons set DialogResult to true or false, which
 * ends a window opened with ShowDialog.
 */
namespace RenbeRia.View;

using RenbeRia.Models.Internal;
using LanleTroAPI;
using LanleTroStyle.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for SelectSheetWindow.xaml
/// </summary>
internal partial class SelectSheetWindow
{
    public SelectSheetWindow(IEnumerable<Sheet> sheets)
    {
        InitializeComponent();

        Title = LanleTroAPI.Language.GetItem("RevitDlls", "tcm4");
        LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        LbSheets.ItemsSource = sheets;
    }

    private void BtAccept_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void BtCancel_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void LbSheets_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection disables Accept again.
        BtAccept.IsEnabled = LbSheets.SelectedItems.Count > 0;
    }
}
