/*
 * Editor control for a category list. Its ListBox takes its items from the View property of the
 * DataContext. Once loaded, it tells a CategoriesListEditViewModel which assembly its host window
 * comes from. It takes that assembly's simple name and keeps only the part before the first
 * underscore, so "Tools_Extra" becomes "Tools". If there is no host window, or the DataContext is
 * some other type, nothing is set.
 */
namespace RenbeRia.View.Controls;

using RenbeRia.ViewModels;
using LanleTroAPI;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for CategoriesListEdit.xaml
/// </summary>
public sealed partial class CategoriesListEdit
{
    public CategoriesListEdit()
    {
        InitializeComponent();
        LanleTroAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

        // ItemsSource for ListBox
        LbCategories.SetBinding(ItemsControl.ItemsSourceProperty, "View");

        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var parentWindow = Window.GetWindow(this);
        if (parentWindow != null && DataContext is CategoriesListEditViewModel viewModel)
        {
            var winAssemblyName = parentWindow.
                GetType().
                Assembly.
                GetName().
                Name;

            // Split takes the first segment only. A name without an underscore is used whole.
            if (winAssemblyName.Contains("_"))
                winAssemblyName = winAssemblyName.Split('_')[0];

            viewModel.RelatedPlugin = winAssemblyName;
        }
    }
}
