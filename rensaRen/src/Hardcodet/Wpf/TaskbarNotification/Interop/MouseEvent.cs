namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Describes a mouse event on the tray icon.
    /// </summary>
    public enum MouseEvent
    {
        /// <summary>
        /// The values are implicit. Inserting a member shifts the numbers of every member after it.
        /// </summary>
        MouseMove,
        IconRightMouseDown,
        IconLeftMouseDown,
        IconRightMouseUp,
        IconLeftMouseUp,
        IconMiddleMouseDown, // middle mouse down
        IconMiddleMouseUp, // middle mouse button up
        IconDoubleClick,
        BalloonToolTipClicked
    }

}
