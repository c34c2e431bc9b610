namespace RenbeRia
{
    using System.Windows;
    using System.Windows.Interop;
    using Autodesk.Revit.UI;
    using Services;
    using Services.Internal;

    /// <summary>
    /// State that the library's services share, set by <see cref="App"/> when the host starts
    /// </summary>
    internal static class ModPlus
    {
        /// <summary>
        /// The running host
        /// </summary>
        public static UIApplication UiApplication { get; set; }

        /// <summary>
        /// Reports changes of the selected elements
        /// </summary>
        public static SelectionMonitor SelectionMonitor { get; set; }

        /// <summary>
        /// Runs actions in the host's API context
        /// </summary>
        public static AutoSaverEvent RevitEvent { get; set; }

        /// <summary>
        /// Colours the document tabs
        /// </summary>
        public static TabColorizer TabColorizer { get; set; }

        /// <summary>
        /// Show a window as a dialog owned by the host's main window
        /// </summary>
        public static bool? ShowModal(Window window)
        {
            new WindowInteropHelper(window).Owner = UiApplication.MainWindowHandle;
            return window.ShowDialog();
        }
    }
}
