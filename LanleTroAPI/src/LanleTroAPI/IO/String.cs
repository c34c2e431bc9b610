using System.Globalization;

namespace LanleTroAPI.IO
{
    /// <summary>
    /// Helpers for texts
    /// </summary>
    public static class String
    {
        /// <summary>
        /// Read a number written with a point or a comma as the decimal separator
        /// </summary>
        /// <param name="str">Text</param>
        /// <param name="result">The number; 0 when the text is no number</param>
        public static bool TryToDouble(string str, out double result)
        {
            result = 0;
            return str != null &&
                   double.TryParse(str.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
    }
}
