// Stand-in for the docking library the host's window uses (Xceed.Wpf.AvalonDock.Controls), written from this
// project's callers. It is not that library: the document pane controls are plain WPF controls of the same kind.
namespace Xceed.Wpf.AvalonDock.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    /// <summary>The area that holds the document panes.</summary>
    public class LayoutDocumentPaneGroupControl : Grid
    {
    }

    /// <summary>A pane of document tabs.</summary>
    public class LayoutDocumentPaneControl : TabControl
    {
    }

    /// <summary>The button that lists a pane's tabs.</summary>
    public class DropDownButton : ToggleButton
    {
    }

    public static class Extentions
    {
        /// <summary>Every visual descendant of the given type, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null)
                yield break;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child is T found)
                    yield return found;
                foreach (var descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}
