using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace LanleTroStyle.Controls
{
    /// <summary>
    /// The base window of the programs: a window that can dim its content and show notifications
    /// </summary>
    public class LanleTroWindow : Window
    {
        private int _overlayCount;

        /// <summary>
        /// Dim and lock the window content while a dialog is shown over it
        /// </summary>
        public void ShowOverlay()
        {
            if (_overlayCount++ == 0 && Content is UIElement content)
            {
                content.IsEnabled = false;
                content.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Restore the window content after <see cref="ShowOverlay"/>
        /// </summary>
        public void HideOverlay()
        {
            if (_overlayCount > 0 && --_overlayCount == 0 && Content is UIElement content)
            {
                content.IsEnabled = true;
                content.Opacity = 1;
            }
        }

        /// <summary>
        /// Show a message at the bottom of the window; it closes on click or after ten seconds
        /// </summary>
        public void ShowNotification(string message)
        {
            var popup = new Popup
            {
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = true,
                Child = new Border
                {
                    Padding = new Thickness(8),
                    Background = SystemColors.InfoBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1),
                    Child = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = Math.Max(200, ActualWidth) }
                }
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            popup.MouseDown += (_, _) => popup.IsOpen = false;
            popup.IsOpen = true;
            timer.Start();
        }
    }
}
