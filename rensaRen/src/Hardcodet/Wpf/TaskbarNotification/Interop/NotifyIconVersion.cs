/*
 * Icon behaviour versions; the values are explicit and not consecutive.
 */
namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    public enum NotifyIconVersion
    {
        Win95 = 0,
        Win2000 = 3,
        Vista = 4
    }
}
