namespace LanleTroAPI.Enums
{
    /// <summary>
    /// Host programs the plugins are made for
    /// </summary>
    public enum SupportedProduct
    {
        /// <summary>AutoCAD</summary>
        AutoCAD,

        /// <summary>Revit</summary>
        Revit,

        /// <summary>Renga</summary>
        Renga
    }
}
