/*
 * Shows an element only when the bound AndOr value equals the AndOr given as the converter
 * parameter. A null value, a parameter that is not an AndOr, or any mismatch collapses it.
 * Converting back is not supported.
 */
namespace RenbeRia.View.Controls;

using RenbeRia.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

/// <summary>
/// Конвертер для видимости контролов фильтра
/// </summary>
internal class AndOrVisibilityConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is AndOr valueAndOr &&
            parameter is AndOr desiredAndOr &&
            valueAndOr == desiredAndOr)
            return Visibility.Visible;
        return Visibility.Collapsed;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
