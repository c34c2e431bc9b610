namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Identifies the popup activation mode.
    /// </summary>
    public enum PopupActivationMode
    {
        /// <summary>
        /// Open Popup on left click on NotifyIcon.
        /// </summary>
        LeftClick,

        /// <summary>
        /// Open Popup on right click on NotifyIcon.
        /// </summary>
        RightClick,

        /// <summary>
        /// Open Popup on double click on NotifyIcon. Members have implicit values, so inserting one
        /// renumbers every member after it.
        /// </summary>
        DoubleClick,

        /// <summary>
        /// Open Popup on left or right click on NotifyIcon.
        /// </summary>
        LeftOrRightClick,
        
        /// <summary>
        /// Open Popup on left or double click on NotifyIcon.
        /// </summary>
        LeftOrDoubleClick,

        /// <summary>
        /// Open Popup on middle button click.
        /// </summary>
        MiddleClick,

        /// <summary>
        /// Open Popup on any mouse event.
        /// </summary>
        All,

        /// <summary>
        /// Don't open popup automatically, but leave it to the user
        /// to handle the NotifyIcon events in code and manually 
        /// mark the event as handled.
        /// </summary>
        None,
    }
}
