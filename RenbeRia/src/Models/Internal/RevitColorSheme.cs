/*
 * Holds a named color scheme: a theme, six display colors and a flag for semitransparent
 * selection. Each setter stores the value and raises a change notification only when it differs.
 * Match tests whether a ColorOptions object carries the same colors and flag, and IsSystem is left
 * out of XML serialization.
 */
using System.ComponentModel;
using Autodesk.Revit.DB;
using Color = System.Windows.Media.Color;
using System.Xml.Serialization;
using RenbeRia.Enums;
using LanleTroAPI.Mvvm;

namespace RenbeRia.Models.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RevitColorSheme : ObservableObject
    {
        private string _name;
        private RevitTheme _theme;
        private Color _backgroundColor;
        private Color _selectionColor;
        private bool _selectionSemitransparent;
        private Color _preselectionColor;
        private Color _alertColor;
        private Color _calculatingColor;
        private Color _editingColor;

        /// <summary>
        /// Excluded from XML, so a deserialized scheme has IsSystem false until code sets it.
        /// </summary>
        [XmlIgnore]
        public bool IsSystem { get; set; }

        public RevitTheme Theme
        {
            get => _theme;
            set
            {
                if (_theme == value)
                    return;
                _theme = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                // This equality also compares alpha, unlike Same below, so a change in alpha alone
                // still notifies.
                if (_backgroundColor == value)
                    return;
                _backgroundColor = value;
                OnPropertyChanged();
            }
        }

        public Color SelectionColor
        {
            get => _selectionColor;
            set
            {
                if (_selectionColor == value)
                    return;
                _selectionColor = value;
                OnPropertyChanged();
            }
        }

        public bool SelectionSemitransparent
        {
            get => _selectionSemitransparent;
            set
            {
                if (_selectionSemitransparent == value)
                    return;
                _selectionSemitransparent = value;
                OnPropertyChanged();
            }
        }

        public Color PreselectionColor
        {
            get => _preselectionColor;
            set
            {
                if (_preselectionColor == value)
                    return;
                _preselectionColor = value;
                OnPropertyChanged();
            }
        }

        public Color AlertColor
        {
            get => _alertColor;
            set
            {
                if (_alertColor == value)
                    return;
                _alertColor = value;
                OnPropertyChanged();
            }
        }

        public Color CalculatingColor
        {
            get => _calculatingColor;
            set
            {
                if (_calculatingColor == value)
                    return;
                _calculatingColor = value;
                OnPropertyChanged();
            }
        }

        public Color EditingColor
        {
            get => _editingColor;
            set
            {
                if (_editingColor == value)
                    return;
                _editingColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The scheme has the given display colours and semitransparency
        /// </summary>
        public bool Match(ColorOptions colorOptions)
        {
            // All six colors must agree on red, green and blue, and the semitransparency flag must
            // be equal; Theme and Name play no part. The first mismatch short-circuits to false.
            return Same(BackgroundColor, colorOptions.BackgroundColor) &&
                   Same(SelectionColor, colorOptions.SelectionColor) &&
                   SelectionSemitransparent == colorOptions.SelectionSemitransparent &&
                   Same(PreselectionColor, colorOptions.PreselectionColor) &&
                   Same(AlertColor, colorOptions.AlertColor) &&
                   Same(CalculatingColor, colorOptions.CalculatingColor) &&
                   Same(EditingColor, colorOptions.EditingColor);
        }

        /// <summary>
        /// Alpha is not compared: a WPF color with alpha 128 and RGB 0,0,255 matches a Revit color
        /// 0,0,255.
        /// </summary>
        private static bool Same(Color color, Autodesk.Revit.DB.Color revitColor) =>
            color.R == revitColor.Red && color.G == revitColor.Green && color.B == revitColor.Blue;
    }
}
