namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Encapsulates balloon icons that can be displayed on toolips.
    /// </summary>
    public enum BalloonIcon
    {
        /// <summary>
        /// No icon is displayed.
        /// </summary>
        None,

        /// <summary>
        /// An information icon is displayed.
        /// </summary>
        Info,

        /// <summary>
        /// A warning icon is displayed.
        /// </summary>
        Warning,

        /// <summary>
        /// An error icon is displayed.
        /// </summary>
        Error,
    }
}
