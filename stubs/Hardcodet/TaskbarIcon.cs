// Stand-in for the Hardcodet.Wpf.TaskbarNotification library's TaskbarIcon, not the real library: the members the
// tray program calls, on the shell's notification area (Shell_NotifyIcon) through a hidden message window.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification.Interop;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// An icon in the notification area: a context menu on right click, a command on double click, balloon tips
    /// and custom balloons (a popup above the notification area)
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>
        /// Command run on a double click of the icon
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register(
            nameof(DoubleClickCommand), typeof(ICommand), typeof(TaskbarIcon));

        private const uint CallbackMessage = 0x0400 + 0x0101;
        private const uint WmLButtonDblClk = 0x0203;
        private const uint WmRButtonUp = 0x0205;
        private const uint NinBalloonUserClick = 0x0405;

        private readonly WindowProcedureHandler _windowProcedure;
        private readonly IntPtr _window;
        private NotifyIconData _data;
        private System.Drawing.Icon _icon;
        private Popup _balloon;
        private DispatcherTimer _balloonTimer;
        private bool _isDisposed;

        /// <summary>
        /// Creates the message window and adds the (empty) icon to the notification area
        /// </summary>
        public TaskbarIcon()
        {
            _windowProcedure = OnWindowMessage;
            var className = "TaskbarIcon_" + Guid.NewGuid().ToString("N");
            var instance = Marshal.GetHINSTANCE(typeof(TaskbarIcon).Module);
            var windowClass = new WindowClass { lpfnWndProc = _windowProcedure, hInstance = instance, lpszClassName = className };
            RegisterClass(ref windowClass);
            _window = CreateWindowEx(0, className, string.Empty, 0, 0, 0, 1, 1, IntPtr.Zero, IntPtr.Zero, instance, IntPtr.Zero);
            _data = new NotifyIconData
            {
                cbSize = (uint)Marshal.SizeOf(typeof(NotifyIconData)),
                hWnd = _window,
                uCallbackMessage = CallbackMessage,
                uFlags = IconDataMembers.Message,
                szTip = string.Empty,
                szInfo = string.Empty,
                szInfoTitle = string.Empty
            };
            Shell_NotifyIcon(NotifyCommand.Add, ref _data);
        }

        /// <summary>
        /// Raised before the context menu opens
        /// </summary>
        public event RoutedEventHandler PreviewTrayContextMenuOpen;

        /// <summary>
        /// Raised when the context menu has opened
        /// </summary>
        public event RoutedEventHandler TrayContextMenuOpen;

        /// <summary>
        /// Raised when the user clicks a balloon tip
        /// </summary>
        public event RoutedEventHandler TrayBalloonTipClicked;

        /// <summary>
        /// Command run on a double click of the icon
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get => (ICommand)GetValue(DoubleClickCommandProperty);
            set => SetValue(DoubleClickCommandProperty, value);
        }

        /// <summary>
        /// The icon shown in the notification area
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                _data.hIcon = value?.Handle ?? IntPtr.Zero;
                _data.uFlags = IconDataMembers.Icon;
                Shell_NotifyIcon(NotifyCommand.Modify, ref _data);
            }
        }

        /// <summary>
        /// Shows a balloon tip of the shell
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            _data.uFlags = IconDataMembers.Info;
            _data.szInfoTitle = title ?? string.Empty;
            _data.szInfo = message ?? string.Empty;
            _data.dwInfoFlags = (BalloonFlags)(int)symbol;
            Shell_NotifyIcon(NotifyCommand.Modify, ref _data);
        }

        /// <summary>
        /// Shows a WPF element in a popup above the notification area, replacing the one shown before
        /// </summary>
        /// <param name="balloon">Element to show</param>
        /// <param name="animation">Animation of the popup</param>
        /// <param name="timeout">Milliseconds until the popup closes; null: it stays until closed</param>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            CloseBalloon();
            _balloon = new Popup
            {
                Child = balloon,
                AllowsTransparency = true,
                PopupAnimation = animation,
                Placement = PlacementMode.AbsolutePoint,
                StaysOpen = true,
                HorizontalOffset = SystemParameters.WorkArea.Right - 8,
                VerticalOffset = SystemParameters.WorkArea.Bottom - 8
            };
            _balloon.Opened += (_, _) =>
            {
                // placed by its bottom-right corner
                _balloon.HorizontalOffset -= _balloon.Child.RenderSize.Width;
                _balloon.VerticalOffset -= _balloon.Child.RenderSize.Height;
            };
            _balloon.IsOpen = true;
            if (timeout.HasValue)
            {
                _balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                _balloonTimer.Tick += (_, _) => CloseBalloon();
                _balloonTimer.Start();
            }
        }

        /// <summary>
        /// Removes the icon from the notification area
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            CloseBalloon();
            Shell_NotifyIcon(NotifyCommand.Delete, ref _data);
            DestroyWindow(_window);
        }

        private void CloseBalloon()
        {
            _balloonTimer?.Stop();
            _balloonTimer = null;
            if (_balloon != null)
            {
                _balloon.IsOpen = false;
                _balloon.Child = null;
                _balloon = null;
            }
        }

        private IntPtr OnWindowMessage(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam)
        {
            if (message == CallbackMessage)
            {
                switch (ToMouseEvent((uint)lParam.ToInt64() & 0xFFFF))
                {
                    case MouseEvent.IconRightMouseUp:
                        OpenContextMenu();
                        break;
                    case MouseEvent.IconDoubleClick:
                        if (DoubleClickCommand?.CanExecute(null) == true)
                            DoubleClickCommand.Execute(null);
                        break;
                    case MouseEvent.BalloonToolTipClicked:
                        TrayBalloonTipClicked?.Invoke(this, new RoutedEventArgs());
                        break;
                }
            }

            return DefWindowProc(hWnd, message, wParam, lParam);
        }

        private static MouseEvent ToMouseEvent(uint message)
        {
            switch (message)
            {
                case WmRButtonUp:
                    return MouseEvent.IconRightMouseUp;
                case WmLButtonDblClk:
                    return MouseEvent.IconDoubleClick;
                case NinBalloonUserClick:
                    return MouseEvent.BalloonToolTipClicked;
                default:
                    return MouseEvent.MouseMove;
            }
        }

        private void OpenContextMenu()
        {
            if (ContextMenu == null)
                return;
            PreviewTrayContextMenuOpen?.Invoke(this, new RoutedEventArgs());
            ContextMenu.DataContext = DataContext;
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
            // the menu closes on a click elsewhere only when the program is in the foreground
            SetForegroundWindow(_window);
            TrayContextMenuOpen?.Invoke(this, new RoutedEventArgs());
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NotifyIconData
        {
            public uint cbSize;
            public IntPtr hWnd;
            public uint uID;
            public IconDataMembers uFlags;
            public uint uCallbackMessage;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szTip;
            public IconState dwState;
            public IconState dwStateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szInfo;
            public uint uTimeoutOrVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szInfoTitle;
            public BalloonFlags dwInfoFlags;
            public Guid guidItem;
            public IntPtr hBalloonIcon;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool Shell_NotifyIcon(NotifyCommand command, ref NotifyIconData data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern ushort RegisterClass(ref WindowClass windowClass);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(
            int exStyle, string className, string windowName, int style, int x, int y, int width, int height,
            IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
