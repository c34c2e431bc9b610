using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SupportedProducts.Products
{
    /// <summary>
    /// An installed host program
    /// </summary>
    public abstract class SupportedProduct : ISupportedProduct
    {
        private bool _isConnected;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        public string DisplayName { get; protected set; }

        /// <inheritdoc />
        public string ExternalVersion { get; protected set; }

        /// <inheritdoc />
        public bool IsConnected
        {
            get => _isConnected;
            internal set
            {
                if (_isConnected == value)
                    return;
                _isConnected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
