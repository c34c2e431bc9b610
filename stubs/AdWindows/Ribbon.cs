// Stand-in for the host's ribbon library (Autodesk.Windows in AdWindows), written from this project's callers. It
// is not that library: the ribbon here is a plain tree of tabs, panels and items that code can read and change.
namespace Autodesk.Windows
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();

        /// <summary>Handle of the host's main window; there is none here.</summary>
        public static IntPtr ApplicationWindow => IntPtr.Zero;
    }

    public class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public bool IsVisible { get; set; } = true;

        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public ObservableCollection<RibbonItem> Items { get; } = new ObservableCollection<RibbonItem>();
    }

    public enum RibbonItemSize
    {
        Standard,
        Large,
    }

    public class RibbonItem
    {
        public string Id { get; set; }

        public string Text { get; set; }

        public object ToolTip { get; set; }

        public RibbonItemSize Size { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }

        public Orientation Orientation { get; set; }

        public bool ShowImage { get; set; }

        public bool ShowText { get; set; }

        public ICommand CommandHandler { get; set; }
    }

    public class RibbonToolTip
    {
        public string Title { get; set; }

        public object Content { get; set; }

        public bool IsHelpEnabled { get; set; }
    }
}
