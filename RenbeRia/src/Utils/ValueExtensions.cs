namespace RenbeRia.Utils
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Conversions of numbers and texts
    /// </summary>
    public static class ValueExtensions
    {
        /// <summary>
        /// Millimetres to feet (the host's internal unit of length)
        /// </summary>
        public static double MmToFt(this double mm) => mm / 304.8;

        /// <summary>
        /// Read the first number in a text, e.g. 1200.5 from "1200,5 mm"
        /// </summary>
        /// <param name="value">Text</param>
        /// <param name="result">The number; 0 when the text holds none</param>
        public static bool TryGetNumericValue(this string value, out double result)
        {
            result = 0;
            var match = Regex.Match(value ?? string.Empty, @"[-+]?\d+([.,]\d+)?");
            return match.Success && LanleTroAPI.IO.String.TryToDouble(match.Value, out result);
        }
    }
}
