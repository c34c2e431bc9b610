namespace RenbeRia.Utils
{
    using System;
    using System.Runtime.InteropServices;
    using Autodesk.Windows;

    /// <summary>
    /// The status bar of the host's main window, where short messages are shown
    /// </summary>
    internal class RevitStatusBar
    {
        private readonly IntPtr _handle;

        private RevitStatusBar(IntPtr handle) => _handle = handle;

        /// <summary>
        /// The status bar of the main window. When there is no main window or it has no status bar, the
        /// returned object shows nothing.
        /// </summary>
        public static RevitStatusBar Create()
        {
            var mainWindow = ComponentManager.ApplicationWindow;
            if (mainWindow == IntPtr.Zero)
                return new RevitStatusBar(IntPtr.Zero);
            return new RevitStatusBar(FindWindowEx(mainWindow, IntPtr.Zero, "msctls_statusbar32", null));
        }

        /// <summary>
        /// Show a message in the status bar
        /// </summary>
        public void Set(string message)
        {
            if (_handle != IntPtr.Zero)
                SetWindowText(_handle, message);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetWindowText(IntPtr hWnd, string text);
    }
}
