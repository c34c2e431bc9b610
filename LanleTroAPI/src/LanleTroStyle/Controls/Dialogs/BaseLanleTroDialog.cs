using System.Windows;
using System.Windows.Controls;

namespace LanleTroStyle.Controls.Dialogs
{
    /// <summary>
    /// Base of the dialogs shown over a <see cref="LanleTroWindow"/>
    /// </summary>
    public abstract class BaseLanleTroDialog : ContentControl
    {
        /// <summary>
        /// Dialog title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The window that shows the dialog while it is open
        /// </summary>
        internal Window Host { get; set; }
    }

    /// <summary>
    /// A dialog with any content
    /// </summary>
    public class CustomDialog : BaseLanleTroDialog
    {
    }

    /// <summary>
    /// Dialog settings
    /// </summary>
    public class MetroDialogSettings
    {
        /// <summary>
        /// Text of the accepting button
        /// </summary>
        public string AffirmativeButtonText { get; set; } = "OK";

        /// <summary>
        /// Text of the cancelling button
        /// </summary>
        public string NegativeButtonText { get; set; } = "Cancel";

        /// <summary>
        /// Initial text of an input dialog
        /// </summary>
        public string DefaultText { get; set; } = string.Empty;
    }
}
