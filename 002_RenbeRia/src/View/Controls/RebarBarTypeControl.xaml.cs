using System;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;
using ModPlusAPI;

namespace RenbeRia.View.Controls
{
    /// <summary>
    /// Interaction logic for RebarBarTypeControl.xaml
    /// </summary>
    [Obsolete]
    public partial class RebarBarTypeControl
    {
        /// <summary>
        /// Defaults to false, which matches the single-row layout declared in XAML, so the callback
        /// is not needed until the value changes to true.
        /// </summary>
        public static readonly DependencyProperty ShowWithTwoRowProperty = DependencyProperty.Register(
            "ShowWithTwoRow", typeof(bool), typeof(RebarBarTypeControl),
            new PropertyMetadata(false, ShowWithTwoRow_PropertyChangedCallback));

        public RebarBarTypeControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }
        
        public event EventHandler OnDiameterChanged;
        
        public bool ShowWithTwoRow
        {
            get => (bool)GetValue(ShowWithTwoRowProperty);
            set => SetValue(ShowWithTwoRowProperty, value);
        }

        /// <summary>
        /// Fires on every diameter selection change, including programmatic ones, and passes no
        /// details; listeners must read the new diameter themselves.
        /// </summary>
        private void CbBarDiameter_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnDiameterChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CbRebarBarTypeNames_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // AddedItems is empty when the selection is cleared, so the indexer throws; the
                // catch below swallows that, leaving the wrapper's name unchanged.
                if (DataContext is Models.RebarBarTypeWrapper typeWrapper)
                    typeWrapper.RebarBarTypeName = e.AddedItems[0].ToString();
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private static void ShowWithTwoRow_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is typed bool, so this guard only protects the pattern variable; a
            // non-bool value never arrives here.
            if (!(e.NewValue is bool showWithTwoRow)) return;
            if (!(d is RebarBarTypeControl asControl)) return;
            asControl.ChangeLayout(showWithTwoRow);
        }

        /// <summary>
        /// Rebuilds the grid definitions from scratch and reassigns every child, so both branches
        /// must place all four elements or a child keeps a stale row or column.
        /// </summary>
        private void ChangeLayout(bool showInTwoRow)
        {
            MainGrid.ColumnDefinitions.Clear();
            MainGrid.RowDefinitions.Clear();
            // Two rows: headers stack in column 0 and combo boxes in column 1, so the diameter
            // header needs no left margin.
            if (showInTwoRow)
            {
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetColumn(TbTypeNameHeader, 0);
                Grid.SetRow(TbTypeNameHeader, 0);
                Grid.SetColumn(CbRebarBarTypeNames, 1);
                Grid.SetRow(CbRebarBarTypeNames, 0);
                Grid.SetColumn(TbDiameterHeader, 0);
                Grid.SetRow(TbDiameterHeader, 1);
                Grid.SetColumn(CbBarDiameter, 1);
                Grid.SetRow(CbBarDiameter, 1);
                TbDiameterHeader.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                // One row: four columns mirror the XAML defaults, including the 15-unit gap before
                // the diameter header.
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetColumn(TbTypeNameHeader, 0);
                Grid.SetRow(TbTypeNameHeader, 0);
                Grid.SetColumn(CbRebarBarTypeNames, 1);
                Grid.SetRow(CbRebarBarTypeNames, 0);
                Grid.SetColumn(TbDiameterHeader, 2);
                Grid.SetRow(TbDiameterHeader, 0);
                Grid.SetColumn(CbBarDiameter, 3);
                Grid.SetRow(CbBarDiameter, 0);
                TbDiameterHeader.Margin = new Thickness(15, 0, 0, 0);
            }
        }
    }
}
