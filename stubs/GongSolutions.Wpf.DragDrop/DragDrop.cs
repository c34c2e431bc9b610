// Stand-in for the drag and drop library (GongSolutions.Wpf.DragDrop), written from this project's callers. It is
// not that library: only the drop-target contract, the attached members the favourites window sets and the visual
// tree helper the callers use.
namespace GongSolutions.Wpf.DragDrop
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4,
    }

    /// <summary>What is dragged, over what, and what the target answers.</summary>
    public interface IDropInfo
    {
        object Data { get; }

        object TargetItem { get; }

        RelativeInsertPosition InsertPosition { get; }

        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>The two kinds of drop marks: a highlight of the target, or a line where the item goes.</summary>
    public static class DropTargetAdorners
    {
        public static Type Highlight { get; } = typeof(HighlightAdorner);

        public static Type Insert { get; } = typeof(InsertAdorner);

        private sealed class HighlightAdorner
        {
        }

        private sealed class InsertAdorner
        {
        }
    }

    /// <summary>
    /// Items of an items control (or tree) with <c>IsDragSource</c> are dragged by the mouse; an items control with
    /// <c>IsDropTarget</c> asks its <c>DropHandler</c> whether and how the dragged item is taken over the item under the
    /// mouse (before it in its upper half, after it in its lower half), and hands it the drop. A drop the handler
    /// refuses goes on to an enclosing drop target.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private const string Format = "GongSolutions.Wpf.DragDrop";
        private static UIElement _dragSource;
        private static Point _dragStart;
        private static object _dragItem;

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            element.PreviewMouseLeftButtonUp -= OnMouseUp;
            if (!(bool)e.NewValue)
                return;
            element.PreviewMouseLeftButtonDown += OnMouseDown;
            element.PreviewMouseMove += OnMouseMove;
            element.PreviewMouseLeftButtonUp += OnMouseUp;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragEnter -= OnDragOver;
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
            if (!element.AllowDrop)
                return;
            element.DragEnter += OnDragOver;
            element.DragOver += OnDragOver;
            element.Drop += OnDrop;
        }

        // The item under the mouse is remembered (the innermost source's, as the event tunnels); a press in a text
        // box selects text, not an item
        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragItem = FindItem(e.OriginalSource as DependencyObject, null, out _, out var inTextBox);
            _dragSource = inTextBox ? null : (UIElement)sender;
            _dragStart = e.GetPosition(_dragSource);
        }

        private static void OnMouseUp(object sender, MouseButtonEventArgs e) => _dragSource = null;

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragSource == null || _dragItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var offset = e.GetPosition(_dragSource) - _dragStart;
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var source = _dragSource;
            _dragSource = null;
            System.Windows.DragDrop.DoDragDrop(source, new DataObject(Format, _dragItem), DragDropEffects.Copy | DragDropEffects.Move);
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = Ask(sender, e);
            e.Effects = dropInfo?.Effects ?? DragDropEffects.None;
            e.Handled = e.Effects != DragDropEffects.None;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var dropInfo = Ask(sender, e);
            if (dropInfo == null || dropInfo.Effects == DragDropEffects.None)
                return;
            GetDropHandler((UIElement)sender).Drop(dropInfo);
            e.Handled = true;
        }

        // What the drop handler of the target answers for the item under the mouse
        private static DropInfo Ask(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null || !e.Data.GetDataPresent(Format))
                return null;
            var targetItem = FindItem(e.OriginalSource as DependencyObject, sender as ItemsControl, out var container, out _);
            var dropInfo = new DropInfo(e.Data.GetData(Format), targetItem);
            if (container != null)
                dropInfo.InsertPosition = e.GetPosition(container).Y < container.ActualHeight / 2
                    ? RelativeInsertPosition.BeforeTargetItem
                    : RelativeInsertPosition.AfterTargetItem;
            handler.DragOver(dropInfo);
            return dropInfo;
        }

        // The item of the nearest item container above the element: of the given items control, or of any
        private static object FindItem(DependencyObject element, ItemsControl owner, out FrameworkElement container, out bool inTextBox)
        {
            inTextBox = false;
            for (var d = element; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            {
                inTextBox |= d is TextBoxBase;
                var itemsControl = ItemsControl.ItemsControlFromItemContainer(d);
                if (itemsControl != null && (owner == null || itemsControl == owner))
                {
                    container = d as FrameworkElement;
                    return itemsControl.ItemContainerGenerator.ItemFromContainer(d);
                }
            }

            container = null;
            return null;
        }

        private sealed class DropInfo : IDropInfo
        {
            public DropInfo(object data, object targetItem)
            {
                Data = data;
                TargetItem = targetItem;
            }

            public object Data { get; }

            public object TargetItem { get; }

            public RelativeInsertPosition InsertPosition { get; set; }

            public Type DropTargetAdorner { get; set; }

            public DragDropEffects Effects { get; set; }
        }
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    public static class VisualTreeExtensions
    {
        /// <summary>Every visual descendant of the given type, depth first.</summary>
        public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d)
            where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                if (child is T found)
                    yield return found;
                foreach (var descendant in child.GetVisualDescendents<T>())
                    yield return descendant;
            }
        }
    }
}
