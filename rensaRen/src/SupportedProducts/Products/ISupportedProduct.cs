/*
 * Product with a display name, an external version and a connection state, announcing its property
 * changes through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace SupportedProducts.Products
{
    public interface ISupportedProduct : INotifyPropertyChanged
    {
        string DisplayName { get; }

        string ExternalVersion { get; }

        bool IsConnected { get; }
    }
}
