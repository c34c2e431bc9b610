/*
 * Attaches a context menu to the tab that shows the active document's selected view in Revit's
 * document panes, and can keep each pane's tabs sorted. Each view activation starts a one-shot 500
 * ms timer and reapplies sorting. When the timer fires on a pool thread, BuildMenu is marshaled
 * onto the dispatcher captured in the constructor. BuildMenu walks every pane, matches tabs to
 * open non-linked documents by pointer, clears menus on tabs that do not qualify and builds a
 * fresh menu for the tab that does. The sort choice lives in _sort and persists through the user
 * config file, and ChangeSortSettings applies it to the panes only after _changeSortSettings has
 * been set.
 */
using Autodesk.Revit.DB;
using GongSolutions.Wpf.DragDrop.Utilities;
using RenbeRia.Models.Internal;
using RenbeRia.View;
using LanleTroAPI;
using LanleTroAPI.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Application = Autodesk.Revit.ApplicationServices.Application;
using ExceptionBox = LanleTroAPI.Windows.ExceptionBox;
using MenuItem = System.Windows.Controls.MenuItem;
using PostableCommand = Autodesk.Revit.UI.PostableCommand;
using RevitCommandId = Autodesk.Revit.UI.RevitCommandId;
using Timer = System.Timers.Timer;
using UIDocument = Autodesk.Revit.UI.UIDocument;
using ViewType = Autodesk.Revit.DB.ViewType;

namespace RenbeRia.Services.Internal;

/// <summary>
/// Pane, tab and document-pointer lookups such as GetDocumentPanes and GetTabDocumentId come from
/// BaseTabService.
/// </summary>
internal class TabContextMenuService : BaseTabService
{
    /// <summary>
    /// Group name passed with each item key to Language.GetItem to fetch the header and tooltip
    /// text.
    /// </summary>
    private const string Revitdlls = "RevitDlls";
    /// <summary>
    /// Gate for ChangeSortSettings. Nothing in this class sets it back to false, so after the first
    /// sort request every view activation reapplies the sort state. That includes the off state,
    /// which clears the descriptions.
    /// </summary>
    private bool _changeSortSettings;
    /// <summary>
    /// Current sort choice, seeded from the config value and flipped by the checkable menu item; on
    /// each rebuild it drives that item's IsChecked.
    /// </summary>
    private bool _sort;
    /// <summary>
    /// One-shot timer, so the menu is built 500 ms after a view activation or a sort toggle rather
    /// than inside the event itself.
    /// </summary>
    private readonly Timer _timer;
    /// <summary>
    /// Captured so that BuildMenu, triggered from Timer.Elapsed on a thread-pool thread, runs back
    /// on the constructing thread, where the WPF controls it edits must be accessed.
    /// </summary>
    private readonly Dispatcher _dispatcher;

    public TabContextMenuService(Autodesk.Revit.UI.UIApplication uiApplication, Autodesk.Revit.UI.UIControlledApplication uiControlledApplication)
        : base(uiApplication, uiControlledApplication)
    {
        uiApplication.ViewActivated += UiApplicationOnViewActivated;
        _dispatcher = Dispatcher.CurrentDispatcher;
        
        // A saved true applies the sort at once. With false, _changeSortSettings stays false and
        // the panes keep their order until the user toggles the item.
        _sort = SortByDocumentName;
        if (_sort)
        {
            _changeSortSettings = true;
            ChangeSortSettings();
        }

        _timer = new Timer(500);
        // With AutoReset off, each Start produces a single Elapsed event 500 ms later.
        _timer.AutoReset = false;
        _timer.Elapsed += TimerOnElapsed;
    }

    private bool SortByDocumentName
    {
        // A missing or unparsable value reads as false; only a case-insensitive "true" yields
        // true.
        get => bool.TryParse(UserConfigFile.GetValue("TabContextMenuService", "SortByDocumentName"), out var r) && r;
        // Stored as "True" or "False" by bool.ToString, which the getter parses back.
        set => UserConfigFile.SetValue("TabContextMenuService", "SortByDocumentName", value.ToString(), true);
    }

    private void UiApplicationOnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
    {
        // Starts the delayed rebuild, then reapplies sorting immediately; that call does nothing
        // until _changeSortSettings has been set.
        _timer.Start();
        ChangeSortSettings();
    }

    private void TimerOnElapsed(object sender, ElapsedEventArgs e)
    {
        // Invoke blocks the timer thread until BuildMenu has finished on the dispatcher thread.
        _dispatcher.Invoke(BuildMenu);
    }

    /// <summary>
    /// A tab gets a menu only if three things hold: it belongs to an open non-linked document, it
    /// is its pane's selected tab, and that document is the active UI document. Other matched tabs
    /// have their menu cleared, and with no active UI document the tab is left unchanged. Each item
    /// sits in its own try block, so an item that fails is simply absent while the rest of the menu
    /// is still assigned.
    /// </summary>
    private void BuildMenu()
    {
        try
        {
            var documentPaneGroupControl = GetDocumentPaneGroupControl(UiApplication);
            var documentPanes = GetDocumentPanes(documentPaneGroupControl);

            foreach (var pane in documentPanes)
            {
                // Materialized once per pane because it is filtered again for every document.
                var tabs = GetDocumentTabs(pane).ToList();
                var openedDocument = pane.SelectedItem;
                foreach (Document document in UiApplication.Application.Documents)
                {
                    if (document.IsLinked)
                        continue;

                    // A tab is matched to its document by comparing the id stored on the tab with
                    // the document's pointer; a document with no tab in this pane matches nothing.
                    long documentPointer = GetDocumentPointer(document);
                    foreach (var tabItem in tabs.Where(tabItem => GetTabDocumentId(tabItem) == documentPointer))
                    {
                        if (tabItem.Content != openedDocument)
                        {
                            // not the active document
                            tabItem.ContextMenu = null;
                            continue;
                        }

                        // Without an active UI document the tab keeps whatever menu it had before.
                        if (UiApplication.ActiveUIDocument == null)
                        {
                            continue;
                        }

                        // The items act on the active document and its view, so the selected tab of
                        // another document (in another pane) gets no menu.
                        if (!UiApplication.ActiveUIDocument.Document.Equals(document))
                        {
                            tabItem.ContextMenu = null;
                            continue;
                        }

                        // Captured at build time. Handlers below act on this view even after
                        // another view becomes active, until a view activation rebuilds the menu.
                        var activeGraphicalView = UiApplication.ActiveUIDocument.ActiveGraphicalView;

                        // means that this tab (document) have an opened activeView
                        var contextMenu = new ContextMenu();

                        // sort 
                        try
                        {
                            var miSorting = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm1"),
                                IsCheckable = true,
                                IsChecked = _sort,
                                ToolTip = LanleTroAPI.Language.GetItem(Revitdlls, "tcm2")
                            };
                            // Shortens the hover delay before the tooltip appears to 200 ms.
                            ToolTipService.SetInitialShowDelay(miSorting, 200);
                            miSorting.Click += (s, a) => SafeExecute.Execute(() =>
                            {
                                // Order matters. The flag must be set before ChangeSortSettings,
                                // which returns early without it. The new value is then persisted,
                                // and the timer rebuilds the menu so the check mark follows _sort.
                                _sort = !_sort;
                                _changeSortSettings = true;
                                ChangeSortSettings();
                                SortByDocumentName = _sort;
                                _timer.Start();
                            });

                            contextMenu.Items.Add(miSorting);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // separator
                        contextMenu.Items.Add(new Separator());

                        // activate document 
                        try
                        {
                            var miActivateDocument = new MenuItem { Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm3") };
                            // PostCommand queues Modify; Revit runs it after this handler returns
                            // control, not immediately.
                            miActivateDocument.Click += (s, a) => SafeExecute.Execute(() =>
                                UiApplication.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Modify)));

                            contextMenu.Items.Add(miActivateDocument);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // open sheet
                        try
                        {
                            var miOpenSheet = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm4"),
                                ToolTip = LanleTroAPI.Language.GetItem(Revitdlls, "tcm5")
                            };
                            ToolTipService.SetInitialShowDelay(miOpenSheet, 200);
                            // Keeps the tooltip available when the item is disabled because no
                            // sheet holds the view.
                            ToolTipService.SetShowOnDisabled(miOpenSheet, true);
                            List<Sheet> sheets;
                            // Schedules are placed on sheets through ScheduleSheetInstance and
                            // other views through Viewport, so the lookup depends on the view
                            // type. Either branch yields the sheets that show the active view,
                            // wrapped as Sheet. The list is computed once here and captured by the
                            // click handler.
                            if (activeGraphicalView.ViewType != ViewType.Schedule)
                            {
                                // Each viewport of the active view gives its SheetId, which is
                                // resolved and kept only if it is a ViewSheet.
                                sheets = new FilteredElementCollector(document)
                                    .WhereElementIsNotElementType()
                                    .OfClass(typeof(Viewport))
                                    .OfType<Viewport>()
                                    .Where(v => v.ViewId != null && v.ViewId == activeGraphicalView.Id)
                                    .Select(v => v.Document.GetElement(v.SheetId))
                                    .OfType<ViewSheet>()
                                    .Select(v => new Sheet(v))
                                    .ToList();
                            }
                            else
                            {
                                // Each placed instance of the active schedule gives its owner
                                // view, kept only if it is a ViewSheet.
                                sheets = new FilteredElementCollector(document)
                                    .WhereElementIsNotElementType()
                                    .OfClass(typeof(ScheduleSheetInstance))
                                    .OfType<ScheduleSheetInstance>()
                                    .Where(s => s.ScheduleId != null && s.ScheduleId == activeGraphicalView.Id)
                                    .Select(s => s.Document.GetElement(s.OwnerViewId))
                                    .OfType<ViewSheet>()
                                    .Select(v => new Sheet(v))
                                    .ToList();
                            }

                            if (sheets.Any())
                            {
                                miOpenSheet.Click += (s, a) => SafeExecute.Execute(() =>
                                {
                                    var ids = new List<ElementId>();

                                    // One sheet opens directly. With several, the user picks in a
                                    // modal window, and cancelling leaves ids empty so nothing
                                    // opens. Example: the view sits on three sheets and the user
                                    // selects two; both are activated in turn and the second stays
                                    // active.
                                    if (sheets.Count == 1)
                                    {
                                        ids.Add(sheets.First().Id);
                                    }
                                    else
                                    {
                                        var chooseSheet = new SelectSheetWindow(sheets);
                                        if (ModPlus.ShowModal(chooseSheet) == true)
                                            ids.AddRange(chooseSheet.LbSheets.SelectedItems.OfType<Sheet>().Select(s => s.Id));
                                    }

                                    foreach (var id in ids)
                                    {
                                        // Assigning ActiveView opens each sheet in turn, so with
                                        // several ids the last one assigned ends up active.
                                        UiApplication.ActiveUIDocument.ActiveView = (ViewSheet)document.GetElement(id);
                                    }
                                });
                            }
                            else
                            {
                                // No sheet shows this view, so the item stays disabled and gets no
                                // click handler.
                                miOpenSheet.IsEnabled = false;
                            }

                            contextMenu.Items.Add(miOpenSheet);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // separator
                        contextMenu.Items.Add(new Separator());

                        // open file location / copy path
                        try
                        {
                            var miWorkWithFile = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm6"),
                            };
                            // Enablement is checked each time the menu opens, since the file can
                            // be saved, moved or deleted after the menu is built. An unsaved
                            // document has no file on disk, so the item stays disabled. The
                            // handlers belong to this menu, so a rebuild drops them with it.
                            contextMenu.Opened += (s, a) =>
                                miWorkWithFile.IsEnabled = File.Exists(document.PathName);

                            miWorkWithFile.Click += (s, a) => SafeExecute.Execute(() =>
                                FileSystemHelper.OpenExplorerAndSelectFile(document.PathName));

                            contextMenu.Items.Add(miWorkWithFile);

                            var miCopyFilePath = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm7"),
                            };
                            contextMenu.Opened += (s, a) =>
                                miCopyFilePath.IsEnabled = File.Exists(document.PathName);

                            miCopyFilePath.Click += (s, a) => SafeExecute.Execute(() =>
                                Clipboard.SetText(document.PathName));

                            contextMenu.Items.Add(miCopyFilePath);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // copy model path
                        try
                        {
                            var miModelPath = new MenuItem { Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm8") };
                            // Only workshared documents get a path: the central model path, or the
                            // cloud model path when that is null. A non-workshared document yields
                            // null, which disables the item. The path is converted to its
                            // user-visible form only when clicked.
                            var modelPath = document.IsWorkshared 
                                ? document.GetWorksharingCentralModelPath() ?? document.GetCloudModelPath() 
                                : null;
                            // An Empty ModelPath is treated like null.
                            if (modelPath != null && !modelPath.Empty)
                            {
                                miModelPath.Click += (s, a) => SafeExecute.Execute(() =>
                                    Clipboard.SetText(ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath)));
                            }
                            else
                            {
                                miModelPath.IsEnabled = false;
                            }

                            contextMenu.Items.Add(miModelPath);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // separator
                        contextMenu.Items.Add(new Separator());

                        // CloseAllViews
                        try
                        {
                            var miCloseAll = new MenuItem { Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm9") };
                            
                            miCloseAll.Click += (s, a) => SafeExecute.Execute(() =>
                            {
                                // Closes every open UI view of the active document except the view
                                // captured at build time. It then executes the command of the
                                // tab's close button, found by name in the tab's visual tree. If
                                // that button or its command is missing, the remaining view stays
                                // open.
                                var activeViewId = activeGraphicalView.Id;
                                foreach (var v in UiApplication.ActiveUIDocument.GetOpenUIViews())
                                {
                                    if (v.ViewId == activeViewId)
                                        continue;
                                    v.Close();
                                }

                                var closeButton = tabItem.GetVisualDescendents<Button>().ToList()
                                    .FirstOrDefault(c => c.Name == "mDocumentCloseButton");
                                if (closeButton != null && closeButton.Command != null)
                                    closeButton.Command.Execute(null);
                            });
                            contextMenu.Items.Add(miCloseAll);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // close all except this
                        try
                        {
                            var miCloseAllExceptThis = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm11")
                            };

                            // Evaluated each time the menu opens: with only one view open there is
                            // nothing else to close.
                            contextMenu.Opened += (s, a) =>
                                miCloseAllExceptThis.IsEnabled = UiApplication.ActiveUIDocument.GetOpenUIViews().Count > 1;

                            miCloseAllExceptThis.Click += (s, a) => SafeExecute.Execute(() =>
                            {
                                var activeViewId = activeGraphicalView.Id;
                                foreach (var v in UiApplication.ActiveUIDocument.GetOpenUIViews())
                                {
                                    if (v.ViewId == activeViewId)
                                        continue;
                                    v.Close();
                                }
                            });

                            contextMenu.Items.Add(miCloseAllExceptThis);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // CloseActive
                        try
                        {
                            var miCloseActive = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm10"),
                            };
                            // Searched for on opening and cached in the closure; ??= repeats the
                            // search on later openings only while it is still null.
                            Button? closeButton = null;
                            contextMenu.Opened += (s, a) =>
                            {
                                closeButton ??= tabItem.GetVisualDescendents<Button>()
                                    .FirstOrDefault(c => c.Name == "mDocumentCloseButton");

                                // The click dereferences closeButton and its command without
                                // checks, relying on this item being disabled whenever either is
                                // null.
                                miCloseActive.IsEnabled = closeButton != null &&
                                                          closeButton.Command != null;
                            };

                            miCloseActive.Click += (s, a) => SafeExecute.Execute(() => closeButton!.Command!.Execute(null));

                            contextMenu.Items.Add(miCloseActive);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // separator
                        contextMenu.Items.Add(new Separator());

                        // saveAll
                        try
                        {
                            var miSaveAll = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm12")
                            };
                            miSaveAll.Click += (s, a) => SafeExecute.Execute(() =>
                            {
                                // Saves and closes every other non-linked document, then posts
                                // Close for the active one. The posted command runs only after
                                // this handler returns, so the active document is closed last.
                                var activeDocument = UiApplication.ActiveUIDocument.Document;
                                var documents = UiApplication.Application.Documents.OfType<Document>().ToList();
                                foreach (var d in documents)
                                {
                                    if (d.Equals(activeDocument) || d.IsLinked)
                                        continue;
                                    new UIDocument(d).SaveAndClose();
                                }
                                UiApplication.PostCommand(RevitCommandId
                                    .LookupPostableCommandId(PostableCommand.Close));
                            });
                            contextMenu.Items.Add(miSaveAll);
                        }
                        catch
                        {
                            // SКip exc
                        }
                        
                        // save other
                        try
                        {
                            var miSaveOther = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm13")
                            };

                            // Enabled only when Application.Documents holds more than one document
                            // at the moment the menu opens.
                            contextMenu.Opened += (s, a) =>
                                miSaveOther.IsEnabled = UiApplication.Application.Documents.Size > 1;

                            miSaveOther.Click += (s, a) => SafeExecute.Execute(() =>
                            {
                                var activeDocument = UiApplication.ActiveUIDocument.Document;
                                var documents = UiApplication.Application.Documents.OfType<Document>().ToList();
                                foreach (var d in documents)
                                {
                                    if (d.Equals(activeDocument) || d.IsLinked)
                                        continue;
                                    new UIDocument(d).SaveAndClose();
                                }
                            });

                            contextMenu.Items.Add(miSaveOther);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // close all, but not save
                        try
                        {
                            var miCloseAllDontSave = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm14")
                            };
                            miCloseAllDontSave.Click += (s, a) => SafeExecute.Execute(() =>
                            {
                                // Closes every other non-linked document with Close(false), which
                                // discards unsaved changes, then posts Close for the active
                                // document.
                                var activeDocument = UiApplication.ActiveUIDocument.Document;
                                var documents = UiApplication.Application.Documents.OfType<Document>().ToList();
                                foreach (var d in documents)
                                {
                                    if (d.Equals(activeDocument) || d.IsLinked)
                                        continue;
                                    d.Close(false);
                                }
                                UiApplication.PostCommand(RevitCommandId
                                    .LookupPostableCommandId(PostableCommand.Close));
                            });
                            contextMenu.Items.Add(miCloseAllDontSave);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // close other, not save
                        try
                        {
                            var miCloseOtherDontSave = new MenuItem
                            {
                                Header = LanleTroAPI.Language.GetItem(Revitdlls, "tcm15")
                            };

                            contextMenu.Opened += (s, a) =>
                                miCloseOtherDontSave.IsEnabled = UiApplication.Application.Documents.Size > 1;

                            miCloseOtherDontSave.Click += (s, a) => SafeExecute.Execute(() =>
                            {
                                // Same loop as above but without the posted Close, so the active
                                // document stays open.
                                var activeDocument = UiApplication.ActiveUIDocument.Document;
                                var documents = UiApplication.Application.Documents.OfType<Document>().ToList();
                                foreach (var d in documents)
                                {
                                    if (d.Equals(activeDocument) || d.IsLinked)
                                        continue;
                                    d.Close(false);
                                }
                            });

                            contextMenu.Items.Add(miCloseOtherDontSave);
                        }
                        catch
                        {
                            // SКip exc
                        }

                        // Assigned only after all items are added, replacing the menu from the
                        // previous build.
                        tabItem.ContextMenu = contextMenu;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // A failure while enumerating panes, tabs or documents ends the whole pass and is
            // shown to the user; tabs handled earlier keep their new menus.
            ExceptionBox.ShowInExceptionBox(ex);
        }
    }

    /// <summary>
    /// Reorders the tabs of every pane. It clears the sort descriptions, adds an ascending sort on
    /// each item's ToolTip property when _sort is on, and refreshes so the new order takes effect.
    /// Tab colors are then reapplied. Without _changeSortSettings it does nothing.
    /// </summary>
    private void ChangeSortSettings()
    {
        if (!_changeSortSettings)
            return;

        var documentPaneGroupControl = GetDocumentPaneGroupControl(UiApplication);
        var documentPanes = GetDocumentPanes(documentPaneGroupControl);
        foreach (var pane in documentPanes)
        {
            // Clearing first stops descriptions from piling up across calls and lets turning
            // sorting off return the items to their source order.
            pane.Items.SortDescriptions.Clear();
            if (_sort)
                pane.Items.SortDescriptions.Add(new SortDescription("ToolTip", ListSortDirection.Ascending));
            pane.Items.Refresh();
        }

        // обновляем окраску вкладок
        ModPlus.TabColorizer.Colorize();
    }
}
