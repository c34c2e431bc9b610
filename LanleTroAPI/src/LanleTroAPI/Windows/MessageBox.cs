using System.Windows;

namespace LanleTroAPI.Windows
{
    /// <summary>
    /// Icon of a message
    /// </summary>
    public enum MessageBoxIcon
    {
        /// <summary>Information</summary>
        Info,

        /// <summary>Something to take care of</summary>
        Alert,

        /// <summary>Warning</summary>
        Warning,

        /// <summary>Error</summary>
        Close
    }

    /// <summary>
    /// Messages to the user
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Show a message
        /// </summary>
        public static void Show(string message, MessageBoxIcon icon = MessageBoxIcon.Info) => Show(message, string.Empty, icon);

        /// <summary>
        /// Show a message with a title
        /// </summary>
        public static void Show(string message, string title, MessageBoxIcon icon)
        {
            System.Windows.MessageBox.Show(message, title, MessageBoxButton.OK, ToImage(icon));
        }

        private static MessageBoxImage ToImage(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Close:
                    return MessageBoxImage.Error;
                case MessageBoxIcon.Alert:
                case MessageBoxIcon.Warning:
                    return MessageBoxImage.Warning;
                default:
                    return MessageBoxImage.Information;
            }
        }
    }
}
