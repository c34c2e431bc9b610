using System.Collections.Generic;

namespace LanleTroAPI.IO
{
    /// <summary>
    /// Compares texts by the codes of their characters
    /// </summary>
    public class OrdinalStringComparer : IComparer<string>
    {
        /// <inheritdoc />
        public int Compare(string x, string y) => string.CompareOrdinal(x, y);
    }
}
