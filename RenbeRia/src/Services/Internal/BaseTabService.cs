/*
 * Finds the document-tab controls of the host's main window in its WPF visual tree and links each
 * tab to the native document it shows. A lookup goes from the window's root visual to the document
 * pane group, then to its panes, then to each pane's tabs. A tab is matched to a document by
 * comparing GetTabDocumentId with GetDocumentPointer. Most lookups give null or an empty list when
 * a window or control is missing, so callers can chain them without extra checks. Subclasses get
 * both application objects through the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using UIFramework;
using Xceed.Wpf.AvalonDock.Controls;
using DropDownButton = Xceed.Wpf.AvalonDock.Controls.DropDownButton;

namespace RenbeRia.Services.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class BaseTabService
    {
        protected BaseTabService(UIApplication uiApplication, UIControlledApplication uiControlledApplication)
        {
            UiApplication = uiApplication;
            UiControlledApplication = uiControlledApplication;
        }

        protected UIApplication UiApplication { get; }

        protected UIControlledApplication UiControlledApplication { get; }

        protected LayoutDocumentPaneGroupControl GetDocumentPaneGroupControl()
        {
            // This root comes from ComponentManager.ApplicationWindow and is cast to MainWindow
            // for the search.
            var rootVisual = GetWindowRoot();
            return rootVisual != null
                ? MainWindow.FindFirstChild<LayoutDocumentPaneGroupControl>((MainWindow)rootVisual)
                : null;
        }

        /// <summary>
        /// The same search in the main window of the given application. A missing window gives null.
        /// </summary>
        protected LayoutDocumentPaneGroupControl GetDocumentPaneGroupControl(UIApplication uiApplication)
        {
            // Any failure, such as a handle with no HwndSource, is caught and gives null, the same
            // as a root that is not a MainWindow.
            try
            {
                return HwndSource.FromHwnd(uiApplication.MainWindowHandle)?.RootVisual is MainWindow mainWindow
                    ? MainWindow.FindFirstChild<LayoutDocumentPaneGroupControl>(mainWindow)
                    : null;
            }
            catch
            {
                return null;
            }
        }

        protected IEnumerable<LayoutDocumentPaneControl> GetDocumentPanes(LayoutDocumentPaneGroupControl docTabGroup)
        {
            // A null group gives an empty list rather than null, so results from the chained
            // lookups can be looped over directly.
            return docTabGroup == null
                ? new List<LayoutDocumentPaneControl>()
                : docTabGroup.FindVisualChildren<LayoutDocumentPaneControl>();
        }

        protected long GetDocumentPointer(Document doc)
        {
            // There are two reflective steps. The Document's non-public getMFCDoc gives a native
            // wrapper, and that wrapper's non-public GetPointerValue gives an IntPtr, which is
            // widened to long.
            var getMfcDocMi = doc.GetType().GetMethod("getMFCDoc", BindingFlags.Instance | BindingFlags.NonPublic);
            var mfcDoc = getMfcDocMi?.Invoke(doc, null);
            var getPointerValueMi =
                mfcDoc?.GetType().GetMethod("GetPointerValue", BindingFlags.Instance | BindingFlags.NonPublic);
            return ((IntPtr)getPointerValueMi.Invoke(mfcDoc, null)).ToInt64();
        }

        protected IEnumerable<TabItem> GetDocumentTabs(LayoutDocumentPaneControl docPane)
        {
            return docPane == null ? new List<TabItem>() : docPane.FindVisualChildren<TabItem>();
        }

        /// <summary>
        /// The native pointer of the document whose view a tab shows, as <see cref="GetDocumentPointer"/> gives
        /// it: read from the DocumentId property of the tab's content, or of that content's own content. A tab
        /// without one gives -1.
        /// </summary>
        protected long GetTabDocumentId(TabItem tabItem)
        {
            var content = tabItem.Content;
            // At most two levels are checked. For example, if a tab's content has no DocumentId
            // but its Content holds an object that has one, the second pass returns that value.
            for (var i = 0; i < 2 && content != null; i++)
            {
                var value = content.GetType().GetProperty("DocumentId")?.GetValue(content);
                if (value != null)
                    return Convert.ToInt64(value is IntPtr pointer ? pointer.ToInt64() : value);
                content = content.GetType().GetProperty("Content")?.GetValue(content);
            }

            return -1;
        }

        protected DropDownButton GetTabsDropDownButton(LayoutDocumentPaneControl docPane)
        {
            // Returns the first DropDownButton found inside the pane, or null when the pane is
            // null.
            return docPane != null ? MainWindow.FindFirstChild<DropDownButton>(docPane) : null;
        }

        protected Visual GetWindowRoot()
        {
            try
            {
                // GetDocumentPaneGroupControl() relies on the null returned here when no root
                // visual can be read.
                return HwndSource.FromHwnd(ComponentManager.ApplicationWindow)?.RootVisual;
            }
            catch
            {
                return null;
            }
        }
    }
}
