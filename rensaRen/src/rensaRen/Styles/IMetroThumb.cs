/*
 * Input element that raises thumb drag start, drag delta, drag completion and mouse double-click
 * events.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace rensaRen.Styles
{
    public interface IMetroThumb : IInputElement
    {
        event DragStartedEventHandler DragStarted;
        event DragDeltaEventHandler DragDelta;
        event DragCompletedEventHandler DragCompleted;
        event MouseButtonEventHandler MouseDoubleClick;
    }
}
