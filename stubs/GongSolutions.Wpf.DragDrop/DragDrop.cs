// Stand-in for the drag and drop library (GongSolutions.Wpf.DragDrop), written from this project's callers. It is
// not that library: only the drop-target contract and the visual tree helper the callers use.
namespace GongSolutions.Wpf.DragDrop
{
    using System;
    using System.Windows;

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
