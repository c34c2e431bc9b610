/*
 * Width and height laid out in sequence, so the struct marshals as two consecutive 32-bit
 * integers.
 */
using System;
using System.Runtime.InteropServices;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Size
    {
        public Int32 Width;
        public Int32 Height;
    }
}
