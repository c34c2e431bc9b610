/*
 * Visibility states of the tray icon, with Visible as 0 and Hidden as 1.
 */
namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    public enum IconState : int
    {
        Visible = 0x00,

        Hidden = 0x01
    }
}
