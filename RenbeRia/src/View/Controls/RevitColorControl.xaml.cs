/*
 * A WPF control that shows a bindable color as a swatch and as "R - G - B" text, and lets the user
 * pick a new one through Revit's color dialog. Every assignment to Color, whether from a binding
 * or from the click handler, runs the change callback, which redraws both the swatch and the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.UI;
using RenbeRia.Enums;
using RenbeRia.Utils;
using LanleTroAPI.Windows.Helpers;

namespace RenbeRia.View.Controls 
{
    /// <summary>
    /// Interaction logic for RevitColorControl.xaml
    /// </summary>
    internal partial class RevitColorControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(RevitColorControl), new PropertyMetadata(default(Color), Color_PropertyChangedCallback));

        public RevitColorControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }
        
        private static void Color_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RevitColorControl control)
            {
                // Example: a color with R=255, G=0, B=128 shows the text "255 - 0 - 128"; the
                // alpha channel appears only in the swatch.
                control.BorderColor.Background = new SolidColorBrush(control.Color);
                control.TextBoxColor.Text = $"{control.Color.R} - {control.Color.G} - {control.Color.B}";
            }
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        private void Control_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var colorControl = new ColorSelectionDialog();
            colorControl.OriginalColor = Color.ToRevitColor();
            // Color is assigned only when the dialog is confirmed, which fires the redraw
            // callback; cancelling leaves the value unchanged.
            if (colorControl.Show() == ItemSelectionDialogResult.Confirmed)
            {
                Color = colorControl.SelectedColor.ToMediaColor();
            }

            // Brings the window holding this control back to the front once the dialog closes.
            Window.GetWindow(this).Activate();
        }
    }
}
