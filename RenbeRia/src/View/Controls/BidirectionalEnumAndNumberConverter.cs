/*
 * Converts in either direction between an enum member and its number, choosing the direction from
 * the types involved. That is why ConvertBack just calls Convert again. A null value, or a case
 * where neither the target type nor the value is an enum, gives null.
 */
namespace RenbeRia.View.Controls;

using System;
using System.Windows.Data;
using System.ComponentModel;

/// <summary>
/// Двунаправленный конвертер между значением перечисления и его числовым значением
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public class BidirectionalEnumAndNumberConverter : IValueConverter
{
    /// <inheritdoc />
    public object? Convert(object? value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null) return null;

        // The target type is checked first. For example, a value of 2 with an enum target type
        // yields that enum's member whose value is 2. A value that is not integral, such as a
        // string, makes Enum.ToObject throw.
        if (targetType.IsEnum)
        {
            return Enum.ToObject(targetType, value);
        }

        if (value.GetType().IsEnum)
        {
            // The result has the enum's own underlying type, not targetType. For example, a
            // byte-based enum gives a byte even when int was asked for.
            return System.Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
        }

        return null;
    }

    /// <inheritdoc />
    public object? ConvertBack(object? value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return Convert(value, targetType, parameter, culture);
    }
}
