using System;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// The values are the Shell_NotifyIcon uFlags bits and are combined with bitwise OR. They are
    /// passed to the shell as they are, so they must not be renumbered.
    /// </summary>
    [Flags]
    public enum IconDataMembers
    {
        /// <summary>
        /// Display a balloon notification. 
        /// The balloon is displayed only if the taskbar notification area contains a visible icon in the HWND, ID and idStandardIcon members.
        /// </summary>
        Message = 0x00000001,

        /// <summary>
        /// The hIcon member is valid.
        /// </summary>
        Icon = 0x00000002,

        /// <summary>
        /// The szTip member is valid.
        /// </summary>
        Tip = 0x00000004,

        /// <summary>
        /// Version 5.0 The dwState and dwStateMask members are valid.
        /// </summary>
        State = 0x00000008,

        /// <summary>
        /// Version 5.0 Use a balloon ToolTip instead of a standard ToolTip. 
        /// 
        /// The szInfo, szInfoTitle, dwInfoFlags members, and the uTimeout member (which is now valid) are also valid.
        /// 
        /// The uTimeout member is interpreted only by versions of the operating system prior to Windows Vista. 
        /// On Windows Vista and later, the Shell controls the display of the notification based on the user's accessibility settings.
        /// </summary>
        Info = 0x00000010,

        /// <summary>
        /// Version 5.0 Reserved. Do not use. [Requires comctl32.dll version 6.0 or later.]
        /// </summary>
        Realtime= 0x00000040,

        /// <summary>
        /// Version 5.0 Use the standard ToolTip. 
        /// 
        /// Normally, when uCallbackMessage is defined, the system sends the associated message whenever the mouse is over the icon. 
        /// When NIF_SHOWTIP is specified, the associated message is sent when the icon receives a WM_MOUSEHOVER message. 
        /// When the cursor is moved off the icon, the associated message is sent with the WM_MOUSELEAVE flag set.
        /// 
        /// Windows Vista and later. NIF_SHOWTIP is deprecated. Its functionality is built into the operating system.
        /// </summary>
        UseLegacyToolTips= 0x00000080,
    }
}
