/*
 * Adds a small license-status icon with a popup message to the caption bar of the Revit main
 * window, then updates it on request. Init finds the caption DockPanel in the WPF tree behind the
 * main window handle. It builds the icon, grid and popup once, inserts them and captures the
 * current dispatcher. Most public methods return early until Init has succeeded.
 * SetWorkplaceStatus swaps the icon and closes the popup. ShowMessage opens the popup for a set
 * time, once per status. SetVisibility shows or hides the whole indicator. All UI changes pass
 * through Invoke, which runs them on the captured dispatcher and logs exceptions instead of
 * passing them on.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using LanleTroAPI;
using Xceed.Wpf.AvalonDock.Controls;

namespace RenbeRia.Services.Internal
{
    internal static class LicenseNotifier
    {
        /// <summary>
        /// Set once the indicator has been inserted; it stops Init from building it twice and gates
        /// the other public methods.
        /// </summary>
        private static bool _initialized;
        private static Image _image;
        private static Grid _notifierGrid;
        private static TextBlock _messageTextBlock;
        private static Border _popupBorder;
        private static System.Windows.Controls.Primitives.Popup _messagePopup;
        private static bool _isTaken;
        /// <summary>
        /// Chooses between the light and dark icon files in SetWorkplaceStatus.
        /// </summary>
        private static bool _isLight = true;
        private static Dispatcher _currentDispatcher;
        /// <summary>
        /// Makes ShowMessage open the popup at most once until the status changes.
        /// </summary>
        private static bool _messageShowed;

        public static void Init(UIApplication application)
        {
            try
            {
                if (_initialized)
                    return;
                _isLight = true;
                // If the root visual is not the expected main window type, the cast throws; the
                // catch below logs it and the notifier stays uninitialized.
                var ribbon = (UIFramework.MainWindow)GetWindowRoot(application);
                var rdp = Extentions.FindVisualChildren<DockPanel>(ribbon);
                foreach (var dockPanel in rdp)
                {
                    if (dockPanel.Name == "MainWindow_Caption")
                    {
                        // Captured on the thread running Init, so later calls from other threads,
                        // such as the timer callback, can marshal UI changes back to it.
                        _currentDispatcher = Dispatcher.CurrentDispatcher;
                        
                        // Starts hidden; SetVisibility(true) makes it appear.
                        _notifierGrid = new Grid
                        {
                            Name = "ModPlusLicenseServerStatusNotifier",
                            Visibility = Visibility.Hidden
                        };
                        _image = new Image
                        {
                            Width = 16,
                            Height = 16,
                            Stretch = Stretch.None,
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Margin = new Thickness(4, 0, 4, 0),
                            IsHitTestVisible = false,
                            IsManipulationEnabled = false
                        };
                        
                        _messageTextBlock = new TextBlock
                        {
                            Margin = new Thickness(6),
                            Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#4c4c4c"),
                            Text = Language.GetCommonItem("licenseIssued")
                        };
                        var captionTextBlock = new TextBlock
                        {
                            Text = "ModPlus", 
                            Margin = new Thickness(6),
                            FontWeight = FontWeights.Bold,
                            Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#4c4c4c")
                        };
                        var ls = new StackPanel
                        {
                            Orientation = Orientation.Vertical
                        };
                        ls.Children.Add(captionTextBlock);
                        ls.Children.Add(_messageTextBlock);
                        _popupBorder = new Border
                        {
                            Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#efefef"),
                            BorderThickness = new Thickness(1),
                            BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#e0e0e0"),
                            CornerRadius = new CornerRadius(4),
                            Child = ls
                        };
                        // Anchored to the icon and placed to its left, offset 18 units in each
                        // direction; because StaysOpen is false, it closes when the user clicks
                        // elsewhere.
                        _messagePopup = new System.Windows.Controls.Primitives.Popup
                        {
                            AllowsTransparency = true,
                            Child = _popupBorder,
                            PlacementTarget = _image,
                            Placement = System.Windows.Controls.Primitives.PlacementMode.Left,
                            HorizontalOffset = 18,
                            VerticalOffset = 18,
                            StaysOpen = false
                        };
                        _notifierGrid.Children.Add(_image);
                        _notifierGrid.Children.Add(_messagePopup);
                        
                        DockPanel.SetDock(_notifierGrid, Dock.Right);
                        // Inserted at index 3 and docked right; if the panel holds fewer than
                        // three children, Insert throws and the catch logs it before _initialized
                        // is set.
                        dockPanel.Children.Insert(3, _notifierGrid);
                        _initialized = true;
                        // Shows the not-taken icon at start-up; _isTaken is already false, so
                        // _messageShowed is not reset.
                        SetWorkplaceStatus(false);
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception);
            }
        }

        public static void SetVisibility(bool isVisible)
        {
            try
            {
                if (!_initialized)
                    return;
                Invoke(() => _notifierGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden);
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception);
            }
        }
        public static void SetWorkplaceStatus(bool isTaken)
        {
            try
            {
                if (!_initialized)
                    return;
                // A status change re-arms ShowMessage so the new state can be announced once.
                if (_isTaken != isTaken)
                    _messageShowed = false;
                _isTaken = isTaken;
                string icon;
                if (_isLight)
                    icon = isTaken ? "LicenseIsTaken16.png" : "LicenseIsNotTaken16.png";
                else
                    icon = isTaken ? "LicenseIsTaken16_dark.png" : "LicenseIsNotTaken16_dark.png";
                Invoke(() =>
                {
                    // Loads the icon as a pack URI from the Resources folder of this add-in's
                    // assembly.
                    _image.Source = new BitmapImage(new Uri(
                        $"pack://application:,,,/RenbeRia_2021;component/Resources/{icon}"));
                    _messagePopup.IsOpen = false;
                });
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception);
            }
        }
        public static void ShowMessage(int duration = 2000)
        {
            try
            {
                if (!_initialized)
                    return;
                // Nothing is shown while the indicator is hidden, and the flag stays unset, so a
                // call after SetVisibility(true) can still show the message.
                if (_notifierGrid.Visibility != Visibility.Visible)
                    return;
                
                if (_messageShowed)
                    return;
                _messageShowed = true;

                // A one-shot timer whose Elapsed event runs off the UI thread, which is why it
                // closes the popup through Invoke; it disposes itself after firing. With the
                // default, the popup stays open about 2000 ms.
                var timer = new System.Timers.Timer(duration) { AutoReset = false };
                timer.Elapsed += (_, _) =>
                {
                    Invoke(() => _messagePopup.IsOpen = false);
                    timer.Dispose();
                };
                timer.Start();
                // The timer starts just before the popup opens, so the duration is counted from
                // slightly before the popup appears.
                Invoke(() => _messagePopup.IsOpen = true);
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception);
            }
        }

        /// <summary>
        /// Restores the default message text; unlike the other public methods it does not check
        /// _initialized and depends on the dispatcher captured in Init.
        /// </summary>
        public static void ReSetMessage()
        {
            Invoke(() => _messageTextBlock.Text = Language.GetCommonItem("licenseIssued"));
        }

        private static Visual GetWindowRoot(UIApplication uiApplication)
        {
            try
            {
                // Returns null if the handle has no WPF source or if any exception is raised.
                return HwndSource.FromHwnd(uiApplication.MainWindowHandle)?.RootVisual;
            }
            catch
            {
                return null;
            }
        }

        private static void Invoke(Action action)
        {
            // Dispatcher.Invoke is synchronous, so callers wait for the UI thread; exceptions from
            // the action are logged and never reach the caller.
            _currentDispatcher.Invoke(() =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Debug.WriteLine(exception);
                }
            });
        }
    }
}
