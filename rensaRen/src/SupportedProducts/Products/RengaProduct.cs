namespace SupportedProducts.Products
{
    /// <summary>
    /// An installed Renga
    /// </summary>
    public class RengaProduct : SupportedProduct
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="displayName">Product name</param>
        /// <param name="externalVersion">Version of the install</param>
        /// <param name="location">Installation folder</param>
        public RengaProduct(string displayName, string externalVersion, string location)
        {
            DisplayName = displayName;
            ExternalVersion = externalVersion;
            Location = location;
            IsConnected = ProductHelpers.IsAttachedToRenga(location);
        }

        /// <summary>
        /// Installation folder
        /// </summary>
        public string Location { get; }
    }
}
