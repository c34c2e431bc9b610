using System;
using System.Runtime.InteropServices;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Encapsulates the result of a mouse click on the tray icon.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Point
    {
        /// <summary>
        /// The horizontal position of the mouse click.
        /// </summary>
        public Int32 X;

        /// <summary>
        /// The vertical position of the mouse click.
        /// </summary>
        public Int32 Y;
    }
}
