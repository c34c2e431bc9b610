// Stand-in for the host's main window class (UIFramework), written from this project's callers. It is not the
// host's window: a plain window with the host's search for a child control.
namespace UIFramework
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    public class MainWindow : Window
    {
        /// <summary>The first visual child of the given type, searched breadth first; null if there is none.</summary>
        public static T FindFirstChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(item); i++)
                {
                    var child = VisualTreeHelper.GetChild(item, i);
                    if (child is T found)
                        return found;
                    queue.Enqueue(child);
                }
            }

            return null;
        }
    }
}
