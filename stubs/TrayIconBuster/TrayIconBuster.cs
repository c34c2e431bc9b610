// Stand-in for the TrayIconBuster library, not the real library: RemovePhantomIcons, which the tray program calls
// after it killed its update helper.
using System;
using System.Runtime.InteropServices;

namespace TrayIconBuster
{
    /// <summary>
    /// Removes icons of ended processes from the notification area
    /// </summary>
    public static class TrayIconBuster
    {
        private const uint WmMouseMove = 0x0200;

        /// <summary>
        /// The shell drops the icon of an ended process when the mouse passes over it: a mouse move is sent over
        /// every point of the notification area's toolbars (the visible one and the overflow one)
        /// </summary>
        public static void RemovePhantomIcons()
        {
            var tray = FindWindowEx(FindWindow("Shell_TrayWnd", null), IntPtr.Zero, "TrayNotifyWnd", null);
            var pager = FindWindowEx(tray, IntPtr.Zero, "SysPager", null);
            Sweep(FindWindowEx(pager, IntPtr.Zero, "ToolbarWindow32", null));
            Sweep(FindWindowEx(FindWindow("NotifyIconOverflowWindow", null), IntPtr.Zero, "ToolbarWindow32", null));
        }

        private static void Sweep(IntPtr toolbar)
        {
            if (toolbar == IntPtr.Zero || !GetClientRect(toolbar, out var rect))
                return;
            for (var x = rect.Left; x < rect.Right; x += 4)
            {
                for (var y = rect.Top; y < rect.Bottom; y += 4)
                    SendMessage(toolbar, WmMouseMove, IntPtr.Zero, (IntPtr)((y << 16) | (x & 0xFFFF)));
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out Rect rect);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam);
    }
}
