using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace rensaRen.Utils
{
    /// <summary>
    /// Конвертер типа изменения в цвет
    /// </summary>
    public class ChangeItemTypeToBrushConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Known change types map to fixed colours. Matching is case-sensitive, so "new" does
            // not match.
            if (value is string changeItemType)
            {
                switch (changeItemType)
                {
                    case "New":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4FAF4F"));
                    case "Fix":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EE6C5A"));
                    case "Improved":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2295F2"));
                    case "Release":
                        return new SolidColorBrush(Colors.BlueViolet);
                }
            }
            
            // Unknown or non-string values are returned unchanged, so a Brush binding receives the
            // original string and falls back to its default.
            return value;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter: it cannot be used in TwoWay bindings.
            throw new NotSupportedException();
        }
    }
}
