/*
 * Code-behind for an obsolete WPF control that pairs a rebar type-name combo box with a
 * bar-diameter combo box, each with a header text block, inside MainGrid. A diameter selection is
 * raised as the OnDiameterChanged event, while a type-name selection is written straight into the
 * RebarBarTypeWrapper found as DataContext. The ShowWithTwoRow dependency property drives
 * ChangeLayout through its change callback, which rebuilds the grid as either two rows of header
 * and value or one row of four cells.
 */
namespace RenbeRia.View.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RebarBarTypeControl.xaml
    /// </summary>
    [Obsolete]
    public partial class RebarBarTypeControl
    {
        /// <summary>Exposes a .NET property wrapper (a "dependency property") for use in XAML and WPF</summary>
        public static readonly DependencyProperty ShowWithTwoRowProperty = DependencyProperty.Register(
            nameof(ShowWithTwoRow),
            typeof(bool),
            typeof(RebarBarTypeControl),
            new PropertyMetadata(false, ShowWithTwoRow_PropertyChangedCallback));

        /// <summary>
        /// Initializes a new instance of the <see cref="RebarBarTypeControl"/> class.
        /// </summary>
        public RebarBarTypeControl()
        {
            // InitializeComponent must run first so that the Resources dictionary and the named
            // elements exist before the helpers receive them.
            this.InitializeComponent();
            LanleTroAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(this.Resources);
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(this.Resources);
        }
        /// <summary>Sets and gets the ShowWithTwoRow property. Bool that define a layout</summary>
        public bool ShowWithTwoRow
        {
            get { return (bool)this.GetValue(ShowWithTwoRowProperty); }
            set { this.SetValue(ShowWithTwoRowProperty, value); }
        }

        /// <summary>
        /// Событие, возникающее при изменении диаметра - как при выборе размера стержня, так и при изменении типа стержня
        /// </summary>
        public event EventHandler OnDiameterChanged;

        /// <summary>
        /// Only the event is raised; listeners must read the new diameter from their own bindings,
        /// since EventArgs.Empty carries no value.
        /// </summary>
        private void CbBarDiameter_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.OnDiameterChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clearing the selection leaves AddedItems empty, so indexing [0] throws and the catch
        /// turns that case into a no-op that leaves the wrapper's name unchanged.
        /// </summary>
        private void CbRebarBarTypeNames_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.DataContext is Models.Internal.RebarBarTypeWrapper wrapper)
                    wrapper.RebarBarTypeName = e.AddedItems[0].ToString();
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so a control left at the default
        /// false never reaches ChangeLayout from here.
        /// </summary>
        private static void ShowWithTwoRow_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is bool b))
                return;
            if (!(d is RebarBarTypeControl control))
                return;

            control.ChangeLayout(b);
        }

        private void ChangeLayout(bool showInTwoRow)
        {
            // Clearing first stops a switch between modes from stacking extra definitions onto
            // those from the previous layout.
            this.MainGrid.ColumnDefinitions.Clear();
            this.MainGrid.RowDefinitions.Clear();
            // In two-row mode both headers share column 0 and both combo boxes share column 1, one
            // pair per Auto-height row.
            if (showInTwoRow)
            {
                // rebar name
                this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // rebar type name (values)
                this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // rebar diameter
                this.MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // rebar bar diameter (values)
                this.MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Grid.SetColumn(this.TbTypeNameHeader, 0);
                Grid.SetRow(this.TbTypeNameHeader, 0);

                Grid.SetColumn(this.CbRebarBarTypeNames, 1);
                Grid.SetRow(this.CbRebarBarTypeNames, 0);

                Grid.SetColumn(this.TbDiameterHeader, 0);
                Grid.SetRow(this.TbDiameterHeader, 1);

                Grid.SetColumn(this.CbBarDiameter, 1);
                Grid.SetRow(this.CbBarDiameter, 1);

                // The diameter header now starts its own row at column 0, so the left gap used in
                // single-row mode is removed.
                this.TbDiameterHeader.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                // rebar name
                this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // rebar type name (values)
                this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // rebar diameter
                this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // rebar bar diameter (values)
                this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // With no RowDefinitions the grid has one implicit row, so every element sits in
                // row 0 across four columns: header, value, header, value.
                Grid.SetColumn(this.TbTypeNameHeader, 0);
                Grid.SetRow(this.TbTypeNameHeader, 0);

                Grid.SetColumn(this.CbRebarBarTypeNames, 1);
                Grid.SetRow(this.CbRebarBarTypeNames, 0);

                Grid.SetColumn(this.TbDiameterHeader, 2);
                Grid.SetRow(this.TbDiameterHeader, 0);

                Grid.SetColumn(this.CbBarDiameter, 3);
                Grid.SetRow(this.CbBarDiameter, 0);

                // The 15-unit left margin separates the diameter header from the type-name combo
                // box that sits directly to its left in this mode.
                this.TbDiameterHeader.Margin = new Thickness(15, 0, 0, 0);
            }
        }
    }
}
