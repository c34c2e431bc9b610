/*
 * Provides a drop-down selection button: the main button toggles a popup holding four scope
 * options (pre-selected, selected, in active view, in model), and each option closes the popup and
 * runs the bound Command with an ElementSelectionArgs carrying the hosting window and that scope.
 * Each header text is a computed property that shows its override or, when the override is null or
 * empty, a localized default. The override dependency properties raise PropertyChanged for their
 * matching header so that bindings re-read it. Command must be set before any option is clicked.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using RenbeRia.Enums;
using RenbeRia.Models;
using LanleTroAPI;
using LanleTroAPI.Windows.Helpers;
using LanleTroStyle.Controls;

namespace RenbeRia.View.Controls
{
    /// <summary>
    /// Interaction logic for SelectionOptionsButtonControl.xaml
    /// </summary>
    public partial class SelectionOptionsButtonControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Section key passed to Language.GetItem for the four option headers; the main button
        /// header reads a common item instead and does not use this section.
        /// </summary>
        private const string LangItem = "RevitDlls";

        /// <summary>
        /// The header getters below are computed, so each override property raises PropertyChanged
        /// for its matching header to refresh the XAML bindings.
        /// </summary>
        public static readonly DependencyProperty OverrideHeaderButtonProperty = DependencyProperty.Register(
            "OverrideHeaderButton", typeof(string), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(null, (o, e) =>
            {
                // The callback raises the name of the computed header, not of the override,
                // because a binding to the override already updates on its own while the computed
                // header has no other change notice.
                if (o is SelectionOptionsButtonControl control)
                    control.OnPropertyChanged(nameof(ButtonHeader));
            }));

        /// <summary>
        /// No null check is made before Execute in the option handlers, so a Command must be bound
        /// before any option is clicked.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(SelectionOptionsButtonControl), new PropertyMetadata(null));

        /// <summary>
        /// All four options are visible by default; set a flag to false to hide that button in the
        /// popup.
        /// </summary>
        public static readonly DependencyProperty IsVisiblePreSelectedOptionProperty = DependencyProperty.Register(
            "IsVisiblePreSelectedOption", typeof(bool), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(true));

        /// <summary>
        /// Like the other visibility flags, this code-behind never reads it; it only takes effect
        /// through whatever binds to it.
        /// </summary>
        public static readonly DependencyProperty IsVisibleSelectedOptionProperty = DependencyProperty.Register(
            "IsVisibleSelectedOption", typeof(bool), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsVisibleInActiveViewOptionProperty = DependencyProperty.Register(
            "IsVisibleInActiveViewOption", typeof(bool), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsVisibleInModelOptionProperty = DependencyProperty.Register(
            "IsVisibleInModelOption", typeof(bool), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(true));

        /// <summary>
        /// A null default leaves PreSelectedOptionHeader on its localized text until an override is
        /// set.
        /// </summary>
        public static readonly DependencyProperty OverrideHeaderPreSelectedOptionProperty = DependencyProperty.Register(
            "OverrideHeaderPreSelectedOption", typeof(string), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(null, (o, e) =>
            {
                // The override header callbacks follow one pattern, each mapping its override to a
                // single header name, so a new option needs its own override property and
                // callback.
                if (o is SelectionOptionsButtonControl control)
                    control.OnPropertyChanged(nameof(PreSelectedOptionHeader));
            }));

        public static readonly DependencyProperty OverrideHeaderSelectedOptionProperty = DependencyProperty.Register(
            "OverrideHeaderSelectedOption", typeof(string), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(null, (o, e) =>
            {
                if (o is SelectionOptionsButtonControl control)
                    control.OnPropertyChanged(nameof(SelectedOptionHeader));
            }));

        public static readonly DependencyProperty OverrideHeaderInActiveViewOptionProperty = DependencyProperty.Register(
            "OverrideHeaderInActiveViewOption", typeof(string), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(null, (o, e) =>
            {
                if (o is SelectionOptionsButtonControl control)
                    control.OnPropertyChanged(nameof(InActiveViewOptionHeader));
            }));

        public static readonly DependencyProperty OverrideHeaderInModelOptionProperty = DependencyProperty.Register(
            "OverrideHeaderInModelOption", typeof(string), typeof(SelectionOptionsButtonControl),
            new PropertyMetadata(null, (o, e) =>
            {
                if (o is SelectionOptionsButtonControl control)
                    control.OnPropertyChanged(nameof(InModelOptionHeader));
            }));

        public SelectionOptionsButtonControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the resource dictionary loaded from the XAML
            // exists when its style is changed.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }

        
        /// <summary>
        /// Setting this through the wrapper or a binding goes through SetValue, which fires the
        /// registered callback and refreshes ButtonHeader.
        /// </summary>
        public string OverrideHeaderButton
        {
            get => (string)GetValue(OverrideHeaderButtonProperty);
            set => SetValue(OverrideHeaderButtonProperty, value);
        }

        /// <summary>
        /// Whatever is bound here receives an ElementSelectionArgs as its parameter, never null,
        /// from each of the four option handlers.
        /// </summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool IsVisiblePreSelectedOption
        {
            get => (bool)GetValue(IsVisiblePreSelectedOptionProperty);
            set => SetValue(IsVisiblePreSelectedOptionProperty, value);
        }

        public bool IsVisibleSelectedOption
        {
            get => (bool)GetValue(IsVisibleSelectedOptionProperty);
            set => SetValue(IsVisibleSelectedOptionProperty, value);
        }

        public bool IsVisibleInActiveViewOption
        {
            get => (bool)GetValue(IsVisibleInActiveViewOptionProperty);
            set => SetValue(IsVisibleInActiveViewOptionProperty, value);
        }

        public bool IsVisibleInModelOption
        {
            get => (bool)GetValue(IsVisibleInModelOptionProperty);
            set => SetValue(IsVisibleInModelOptionProperty, value);
        }

        public string OverrideHeaderPreSelectedOption
        {
            get => (string)GetValue(OverrideHeaderPreSelectedOptionProperty);
            set => SetValue(OverrideHeaderPreSelectedOptionProperty, value);
        }

        public string OverrideHeaderSelectedOption
        {
            get => (string)GetValue(OverrideHeaderSelectedOptionProperty);
            set => SetValue(OverrideHeaderSelectedOptionProperty, value);
        }

        public string OverrideHeaderInActiveViewOption
        {
            get => (string)GetValue(OverrideHeaderInActiveViewOptionProperty);
            set => SetValue(OverrideHeaderInActiveViewOptionProperty, value);
        }

        public string OverrideHeaderInModelOption
        {
            get => (string)GetValue(OverrideHeaderInModelOptionProperty);
            set => SetValue(OverrideHeaderInModelOptionProperty, value);
        }

        /// <summary>
        /// An override of null or empty falls back to the localized default text.
        /// </summary>
        public string ButtonHeader => string.IsNullOrEmpty(OverrideHeaderButton) ?
            LanleTroAPI.Language.GetCommonItem("select") : OverrideHeaderButton;

        /// <summary>
        /// For example, an override of "" falls back to the "sel1" item, while an override of " "
        /// is not empty and is shown as a blank-looking header.
        /// </summary>
        public string PreSelectedOptionHeader => string.IsNullOrEmpty(OverrideHeaderPreSelectedOption) ?
            LanleTroAPI.Language.GetItem(LangItem, "sel1") : OverrideHeaderPreSelectedOption;

        public string SelectedOptionHeader => string.IsNullOrEmpty(OverrideHeaderSelectedOption) ?
            LanleTroAPI.Language.GetItem(LangItem, "sel2") : OverrideHeaderSelectedOption;

        /// <summary>
        /// Each option header looks up its own key in the same section: "sel1" through "sel4" in
        /// the order pre-selected, selected, in active view, in model.
        /// </summary>
        public string InActiveViewOptionHeader => string.IsNullOrEmpty(OverrideHeaderInActiveViewOption) ?
            LanleTroAPI.Language.GetItem(LangItem, "sel3") : OverrideHeaderInActiveViewOption;

        public string InModelOptionHeader => string.IsNullOrEmpty(OverrideHeaderInModelOption) ?
            LanleTroAPI.Language.GetItem(LangItem, "sel4") : OverrideHeaderInModelOption;

        /// <summary>
        /// Toggles the popup, so a second click on the main button closes it without running the
        /// command.
        /// </summary>
        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // Reading and writing IsOpen directly means any binding on the popup's IsOpen also
            // sees these changes.
            Popup.IsOpen = !Popup.IsOpen;
        }

        /// <summary>
        /// Raised only for the five computed header names, from the override callbacks; the
        /// dependency properties themselves notify through the WPF property system.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // The null-conditional call means raising with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The popup is closed before the command runs so it does not stay open over any selection
        /// the command starts.
        /// </summary>
        private void BtPreSelected_OnClick(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = false;
            // The cast assumes the control is hosted in a LanleTroWindow; in any other window the
            // cast throws InvalidCastException.
            Command.Execute(
                new ElementSelectionArgs(
                    (LanleTroWindow)Window.GetWindow(this), 
                    ElementsSelectionScope.PreSelected));
        }

        /// <summary>
        /// Same sequence as the pre-selected handler, with the Selected scope.
        /// </summary>
        private void BtSelected_OnClick(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = false;
            Command.Execute(
                new ElementSelectionArgs(
                    (LanleTroWindow)Window.GetWindow(this), 
                    ElementsSelectionScope.Selected));
        }

        /// <summary>
        /// Same sequence, with the InActiveView scope; the handlers differ only in the scope value
        /// they pass.
        /// </summary>
        private void BtInActiveView_OnClick(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = false;
            Command.Execute(
                new ElementSelectionArgs(
                    (LanleTroWindow)Window.GetWindow(this), 
                    ElementsSelectionScope.InActiveView));
        }

        /// <summary>
        /// Same sequence, with the InModel scope; the visibility flags only hide buttons, so a
        /// visible button always reaches this call.
        /// </summary>
        private void BtInModel_OnClick(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = false;
            Command.Execute(
                new ElementSelectionArgs(
                    (LanleTroWindow)Window.GetWindow(this), 
                    ElementsSelectionScope.InModel));
        }
    }
}
