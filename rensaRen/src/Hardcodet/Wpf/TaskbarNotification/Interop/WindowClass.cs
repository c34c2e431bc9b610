using System;
using System.Runtime.InteropServices;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Encapsulates a window class - a set that defines attributes such as the 
    /// window procedure that processes messages sent to a window. All windows that are created 
    /// must be based on a window class.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowClass
    {
        /// <summary>
        /// The window class style.
        /// </summary>
        public uint style;

        /// <summary>A pointer to the window procedure.</summary>
        public WindowProcedureHandler lpfnWndProc;

        /// <summary>
        /// The number of extra bytes to allocate following the window-class structure. 
        /// The system initializes the bytes to zero.
        /// </summary>
        public Int32 cbClsExtra;

        /// <summary>
        /// The number of extra bytes to allocate following the window instance. 
        /// </summary>
        public Int32 cbWndExtra;

        /// <summary>
        /// A handle to the instance that contains the window procedure for the class.
        /// </summary>
        public IntPtr hInstance;

        /// <summary>
        /// A handle to the class icon. 
        /// </summary>
        public IntPtr hIcon;

        /// <summary>
        /// A handle to the class cursor.
        /// </summary>
        public IntPtr hCursor;

        /// <summary>
        /// A handle to the class background brush.
        /// </summary>
        public IntPtr hbrBackground;

        /// <summary>
        /// Pointer to a null-terminated string or is an atom. 
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszMenuName;

        /// <summary>
        /// A pointer to a null-terminated string or is an atom. 
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszClassName;
    }
}
