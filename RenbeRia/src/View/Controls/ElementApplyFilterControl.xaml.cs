/*
 * Code-behind for a WPF filter control that holds a categories part, a parameters part and an
 * and/or part inside one Grid. Two enum dependency properties, Orientation and Scope, both route
 * changes into ChangePositionAndVisibility, which rebuilds the Grid's rows and columns from the
 * current values of both properties and then shows or collapses the parts. Two bool properties
 * adjust button margins and text wrapping on change, and a third bool property only stores its
 * value. WPF runs a change callback only when a value actually changes, so while every property
 * keeps its default, the layout is whatever InitializeComponent builds.
 */
using System.Windows;
using System.Windows.Controls;
using RenbeRia.Enums;
using LanleTroAPI.Windows.Helpers;

namespace RenbeRia.View.Controls
{
    public partial class ElementApplyFilterControl
    {
        public ElementApplyFilterControl()
        {
            // InitializeComponent runs first so that Resources holds the markup's dictionaries
            // before the style and language helpers are applied to it.
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // The language provider is applied twice: once without a key and once for the
            // "LangCommon" key.
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        public ElementApplyFilterControlOrientation Orientation
        { 
            get => (ElementApplyFilterControlOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public ElementApplyFilterControlScope Scope
        {
            get => (ElementApplyFilterControlScope)GetValue(ScopeProperty);
            set => SetValue(ScopeProperty, value);
        }

        public bool IsFloatingHint
        {
            get => (bool)GetValue(IsFloatingHintProperty);
            set => SetValue(IsFloatingHintProperty, value);
        }

        public bool IsWrappingText
        {
            get => (bool)GetValue(IsWrappingTextProperty);
            set => SetValue(IsWrappingTextProperty, value);
        }

        public bool IsEnabledAndOrSelection
        {
            get => (bool)GetValue(IsEnabledAndOrSelectionProperty);
            set => SetValue(IsEnabledAndOrSelectionProperty, value);
        }

        /// <summary>
        /// The default is Horizontal. Setting Horizontal on a fresh instance raises no callback,
        /// because the value does not change.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(ElementApplyFilterControlOrientation), typeof(ElementApplyFilterControl),
            new PropertyMetadata(ElementApplyFilterControlOrientation.Horizontal, Orientation_PropertyChangedCallback));

        /// <summary>
        /// Both enum callbacks call the same method, which reads Orientation and Scope itself. The
        /// result therefore does not depend on which property changed or in what order they were
        /// set.
        /// </summary>
        private static void Orientation_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ElementApplyFilterControl c)
            {
                ChangePositionAndVisibility(c);
            }
        }

        public static readonly DependencyProperty ScopeProperty = DependencyProperty.Register(
            nameof(Scope), typeof(ElementApplyFilterControlScope), typeof(ElementApplyFilterControl),
            new PropertyMetadata(ElementApplyFilterControlScope.CategoriesAndParameters, Scope_PropertyChangedCallback));

        private static void Scope_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ElementApplyFilterControl c)
            {
                ChangePositionAndVisibility(c);
            }
        }

        /// <summary>
        /// Both row and column definitions are cleared before new ones are added, so repeated calls
        /// do not pile up extra tracks.
        /// </summary>
        private static void ChangePositionAndVisibility(ElementApplyFilterControl c)
        {
            if (c.Orientation == ElementApplyFilterControlOrientation.Horizontal)
            {
                c.Grid.RowDefinitions.Clear();
                c.Grid.RowDefinitions.Add(
                    new RowDefinition { Height = GridLength.Auto });

                c.Grid.ColumnDefinitions.Clear();

                // With both parts shown, the two star columns split the width left after the Auto
                // middle column. For example, at 300 wide with an and/or part 60 wide, each side
                // column gets 120.
                if (c.Scope == ElementApplyFilterControlScope.CategoriesAndParameters)
                {
                    c.Grid.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    c.Grid.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = GridLength.Auto });
                    c.Grid.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    Grid.SetColumn(c.Categories, 0);
                    Grid.SetRow(c.Categories, 0);
                    Grid.SetColumn(c.AndOr, 1);
                    Grid.SetRow(c.AndOr, 0);
                    Grid.SetColumn(c.Parameters, 2);
                    Grid.SetRow(c.Parameters, 0);
                }
                else
                {
                    c.Grid.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    Grid.SetColumn(c.Categories, 0);
                    Grid.SetRow(c.Categories, 0);
                    Grid.SetColumn(c.AndOr, 0);
                    Grid.SetRow(c.AndOr, 0);
                    Grid.SetColumn(c.Parameters, 0);
                    Grid.SetRow(c.Parameters, 0);
                }
            }
            else
            {
                c.Grid.RowDefinitions.Clear();
                c.Grid.ColumnDefinitions.Clear();
                c.Grid.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Vertical mode stacks the three parts in Auto rows 0, 1 and 2 of a single
                // full-width column.
                if (c.Scope == ElementApplyFilterControlScope.CategoriesAndParameters)
                {
                    c.Grid.RowDefinitions.Add(
                        new RowDefinition { Height = GridLength.Auto });
                    c.Grid.RowDefinitions.Add(
                        new RowDefinition { Height = GridLength.Auto });
                    c.Grid.RowDefinitions.Add(
                        new RowDefinition { Height = GridLength.Auto });

                    Grid.SetColumn(c.Categories, 0);
                    Grid.SetRow(c.Categories, 0);
                    Grid.SetColumn(c.AndOr, 0);
                    Grid.SetRow(c.AndOr, 1);
                    Grid.SetColumn(c.Parameters, 0);
                    Grid.SetRow(c.Parameters, 2);
                }
                else
                {
                    c.Grid.RowDefinitions.Add(
                        new RowDefinition { Height = GridLength.Auto });

                    Grid.SetColumn(c.Categories, 0);
                    Grid.SetRow(c.Categories, 0);
                    Grid.SetColumn(c.AndOr, 0);
                    Grid.SetRow(c.AndOr, 0);
                    Grid.SetColumn(c.Parameters, 0);
                    Grid.SetRow(c.Parameters, 0);
                }
            }

            // Scope values other than CategoriesAndParameters and Categories fall to the last
            // branch, which shows only the parameters part.
            if (c.Scope == ElementApplyFilterControlScope.CategoriesAndParameters)
            {
                c.Categories.Visibility = Visibility.Visible;
                c.Parameters.Visibility = Visibility.Visible;
                c.AndOr.Visibility = Visibility.Visible;
            }
            else if (c.Scope == ElementApplyFilterControlScope.Categories)
            {
                c.Categories.Visibility = Visibility.Visible;
                c.Parameters.Visibility = Visibility.Collapsed;
                c.AndOr.Visibility = Visibility.Collapsed;
            }
            else
            {
                c.Categories.Visibility = Visibility.Collapsed;
                c.Parameters.Visibility = Visibility.Visible;
                c.AndOr.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The default is true. The 18-unit top margin applies only after the value has changed at
        /// least once.
        /// </summary>
        public static readonly DependencyProperty IsFloatingHintProperty = DependencyProperty.Register(
            nameof(IsFloatingHint), typeof(bool), typeof(ElementApplyFilterControl),
            new PropertyMetadata(true, IsFloatingHint_PropertyChangedCallback));

        private static void IsFloatingHint_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ElementApplyFilterControl c)
            {
                // When true, both buttons get 18 units of top margin and 4 on the other sides.
                // When false, they get a uniform 4.
                if (c.IsFloatingHint)
                {
                    c.BtCategories.Margin = new Thickness(4, 18, 4, 4);
                    c.BtParameters.Margin = new Thickness(4, 18, 4, 4);
                }
                else
                {
                    c.BtCategories.Margin = new Thickness(4);
                    c.BtParameters.Margin = new Thickness(4);
                }
            }
        }

        /// <summary>
        /// The default is true, so wrapping is set here only after the value has changed from its
        /// default.
        /// </summary>
        public static readonly DependencyProperty IsWrappingTextProperty = DependencyProperty.Register(
            nameof(IsWrappingText), typeof(bool), typeof(ElementApplyFilterControl),
            new PropertyMetadata(true, IsWrappingText_PropertyChangedCallback));

        private static void IsWrappingText_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ElementApplyFilterControl c)
            {
                if (c.IsWrappingText)
                {
                    c.TbCategories.TextWrapping = TextWrapping.Wrap;
                    c.TbParameters.TextWrapping = TextWrapping.Wrap;
                }
                else
                {
                    c.TbCategories.TextWrapping = TextWrapping.NoWrap;
                    c.TbParameters.TextWrapping = TextWrapping.NoWrap;
                }
            }
        }

        /// <summary>
        /// This property has no change callback, and nothing in this class reads it. It holds its
        /// value, true by default, for whatever reads the property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledAndOrSelectionProperty = DependencyProperty.Register(
            nameof(IsEnabledAndOrSelection), typeof(bool), typeof(ElementApplyFilterControl), new PropertyMetadata(true));
    }
}
