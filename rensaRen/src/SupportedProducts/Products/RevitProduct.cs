namespace SupportedProducts.Products
{
    /// <summary>
    /// An installed Revit
    /// </summary>
    public class RevitProduct : SupportedProduct
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="displayName">Product name</param>
        /// <param name="externalVersion">Year of the release, e.g. 2021</param>
        public RevitProduct(string displayName, string externalVersion)
        {
            DisplayName = displayName;
            ExternalVersion = externalVersion;
            IsConnected = ProductHelpers.IsAttachedToRevit(externalVersion);
        }
    }
}
