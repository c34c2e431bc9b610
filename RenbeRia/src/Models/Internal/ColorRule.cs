/*
 * Pairs a color with document and view name masks; only Color raises a change notification, and
 * only when the new value differs from the stored one.
 */
using System.ComponentModel;
using System.Windows.Media;
using LanleTroAPI.Mvvm;

namespace RenbeRia.Models.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ColorRule : ObservableObject
    {
        private Color _color;

        /// <summary>
        /// Sets DocumentNameMask to an empty string rather than null; neither constructor sets
        /// ViewNameMask, so it starts as null.
        /// </summary>
        public ColorRule(Color color)
        {
            Color = color;
            DocumentNameMask = string.Empty;
        }

        public ColorRule(Color color, string documentNameMask)
        {
            Color = color;
            DocumentNameMask = documentNameMask;
        }

        public Color Color
        {
            get => _color;
            set
            {
                if (_color == value)
                    return;
                _color = value;
                OnPropertyChanged();
            }
        }

        public string DocumentNameMask { get; set; }

        public string ViewNameMask { get; set; }
    }
}
