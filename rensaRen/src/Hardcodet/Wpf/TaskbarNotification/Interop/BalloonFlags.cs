namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Identifies possible icons for balloon tips.
    /// </summary>
    public enum BalloonFlags
    {
        /// <summary>
        /// No icon - use this if the tip displays a custom icon.
        /// </summary>
        None,

        /// <summary>
        /// Displays the application icon, a blue circle with a white "i".
        /// </summary>
        Info,

        /// <summary>
        /// Displays the a yellow triangle with an exclamation mark.
        /// </summary>
        Warning,

        /// <summary>
        /// Displays a red circle with a white "X".
        /// </summary>
        /// <remarks>Balloon tips with this icon are not modal notifications, use the modal ? MessageBox for such cases.</remarks>
        Error,

        /// <summary>
        /// Displays the user-supplied icon in the hBalloonIcon member of the NotifyIconData structure.
        /// </summary>
        /// <remarks>Notification area is limited to 16 x 16 pixels at 96 DPI and 16 colors.</remarks>
        User,

        /// <summary>
        /// Do not play the associated sound. Applies only to balloon ToolTips.
        /// </summary>
        NoSound = 0x10,

        /// <summary>
        /// The large version of the icon is displayed. This icon is not shown on Windows Vista. Instead, the application icon is shown in dialogs.
        /// </summary>
        /// <remarks>Notification area is limited to 48 x 48 pixels at 96 DPI and 16 colors.</remarks>
        LargeIcon = 0x20,

        /// <summary>
        /// Do not display the balloon notification if the current user is in "quiet time", which is the first hour after a user logs into his or her desktop in a Terminal Services session.
        /// </summary>
        RespectQuietTime = 0x80
    }
}
