namespace SupportedProducts.Products
{
    /// <summary>
    /// An installed AutoCAD (a product key under Software\Autodesk\AutoCAD)
    /// </summary>
    public class AutocadProduct : SupportedProduct
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="displayName">Product name</param>
        /// <param name="externalVersion">Year of the release, e.g. 2021</param>
        /// <param name="subVersion">Release and product key, e.g. R24.0\ACAD-4101:409</param>
        public AutocadProduct(string displayName, string externalVersion, string subVersion)
        {
            DisplayName = displayName;
            ExternalVersion = externalVersion;
            SubVersion = subVersion;
            IsConnected = ProductHelpers.IsAttachedToAutoCAD(subVersion);
        }

        /// <summary>
        /// Release and product key under Software\Autodesk\AutoCAD, e.g. R24.0\ACAD-4101:409
        /// </summary>
        public string SubVersion { get; }
    }
}
