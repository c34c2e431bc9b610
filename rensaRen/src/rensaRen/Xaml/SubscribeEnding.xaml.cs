using System.Windows;
using System.Windows.Controls.Primitives;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Balloon telling that a subscription ends soon (shown once per run)
    /// </summary>
    public partial class SubscribeEnding
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Text of the notice</param>
        public SubscribeEnding(string message)
        {
            InitializeComponent();
            TbMessage.Text = message;
            UpdaterHelpers.IsShowedSubscribeEndingMessage = true;
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            if (Parent is Popup popup)
                popup.IsOpen = false;
        }
    }
}
