/*
 * Applies the shared style and the language provider to this control's resources, then opens a
 * Revit color selection dialog whenever the control receives a mouse-down event.
 */
using System.Windows.Input;
using Autodesk.Revit.UI;
using LanleTroAPI.Windows.Helpers;

namespace RenbeRia.View.Controls 
{
    /// <summary>
    /// Interaction logic for RevitColorShemesControl.xaml
    /// </summary>
    internal partial class RevitColorShemesControl
    {
        public RevitColorShemesControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var colorControl = new ColorSelectionDialog();
            colorControl.Show();
        }
    }
}
