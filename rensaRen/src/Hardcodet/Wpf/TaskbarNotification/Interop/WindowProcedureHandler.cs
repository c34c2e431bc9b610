/*
 * Signature of a window procedure, the type of WindowClass.lpfnWndProc: window handle, message,
 * two parameters and a pointer-sized result.
 */
using System;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    public delegate IntPtr WindowProcedureHandler(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
}
