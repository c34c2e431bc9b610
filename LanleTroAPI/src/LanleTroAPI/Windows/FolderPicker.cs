using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace LanleTroAPI.Windows
{
    /// <summary>
    /// Dialog that picks a folder
    /// </summary>
    public class FolderPicker
    {
        /// <summary>
        /// The folder the dialog starts at
        /// </summary>
        public string InputPath { get; set; }

        /// <summary>
        /// Dialog title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The picked folder
        /// </summary>
        public string ResultPath { get; private set; }

        /// <summary>
        /// Show the dialog
        /// </summary>
        /// <param name="owner">Owner window</param>
        /// <param name="forceFileSystem">Only folders of the file system can be picked (the only kind this dialog shows)</param>
        /// <returns>True when a folder was picked</returns>
        public bool? ShowDialog(Window owner = null, bool forceFileSystem = true)
        {
            using (var dialog = new Forms.FolderBrowserDialog { Description = Title, SelectedPath = InputPath ?? string.Empty })
            {
                var ownerWindow = new Forms.NativeWindow();
                if (owner != null)
                    ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
                if (dialog.ShowDialog(ownerWindow) != Forms.DialogResult.OK)
                    return false;
                ResultPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
