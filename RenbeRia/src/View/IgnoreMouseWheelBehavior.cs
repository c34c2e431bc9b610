/*
 * Stops the attached element from scrolling on the mouse wheel itself and passes the wheel on to
 * its ancestors instead. It does this by handling the tunnelling PreviewMouseWheel event and
 * raising a new MouseWheel event from the element. When Window is set and any popup is open, the
 * event is left untouched so the popup can scroll.
 */
namespace RenbeRia.View;

using global::ModPlus.Xaml.Behaviors;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

/// <summary>
/// Ignore mouse wheel
/// </summary>
internal sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
{
    /// <summary>
    /// Identifies the <see cref="Window"/> dependency property
    /// </summary>
    public static readonly DependencyProperty WindowProperty =
        DependencyProperty.Register(
            nameof(Window), typeof(Window), typeof(IgnoreMouseWheelBehavior), new PropertyMetadata(default(Window)));

    /// <summary>
    /// Window for check if popup open
    /// </summary>
    public Window? Window
    {
        get => (Window?)GetValue(WindowProperty);
        set => SetValue(WindowProperty, value);
    }

    /// <inheritdoc />
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PreviewMouseWheel += this.AssociatedObject_PreviewMouseWheel;
    }

    /// <inheritdoc />
    protected override void OnDetaching()
    {
        AssociatedObject.PreviewMouseWheel -= this.AssociatedObject_PreviewMouseWheel;
        base.OnDetaching();
    }

    private void AssociatedObject_PreviewMouseWheel(object? sender, MouseWheelEventArgs e)
    {
        if (this.Window is not null)
        {
            // The check covers popups anywhere in the application, not only those in Window.
            // Window only switches this check on.
            if (GetOpenPopups().Any())
                return;
        }

        // Handling the preview event also marks the paired MouseWheel as handled, so the element's
        // own scrolling does not run.
        e.Handled = true;

        var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = UIElement.MouseWheelEvent,
        };

        // The new event bubbles from the element to its ancestors, so an enclosing scroller
        // receives the wheel.
        AssociatedObject.RaiseEvent(eventArg);
    }

    private static IEnumerable<Popup> GetOpenPopups()
    {
        // A popup is found as a presentation source whose root visual's Parent is a Popup.
        return PresentationSource.CurrentSources
            .OfType<HwndSource>()
            .Select(h => h.RootVisual)
            .OfType<FrameworkElement>()
            .Select(f => f.Parent)
            .OfType<Popup>()
            .Where(p => p.IsOpen);
    }
}
