/*
 * Turns each change of the Revit selection into a context ribbon panel of commands that fit the
 * selected elements, and runs those commands when their buttons are clicked. Once Subscribe hooks
 * the selection monitor, each change goes through OnSelectionChanged, which removes the previous
 * panel, clears the shared Rules flags, sets the flags whose element tests pass and starts a
 * one-shot timer. TimerOnElapsed then switches to the captured UI dispatcher and adds one panel
 * per visible Modify tab, with a button for each true flag. Each button holds a nested ICommand
 * handler that reads the selection again at click time and either replaces it with related
 * elements or, for the work-plane and link-reload commands, changes the model through RevitEvent.
 * The nested Utils helpers serve both the rule tests and the handlers, and IsOn, kept in the
 * registry, gates the whole pipeline.
 */
namespace RenbeRia.Services.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using LanleTroAPI;
    using rensaRen.Utils;
    using Models;
    using Utils;

    /// <summary>
    /// Контекстные команды Revit
    /// </summary>
    internal static class BuiltInCommandsService
    {
        /// <summary>
        /// One timer shared by every selection change. It only triggers TimerOnElapsed, which reads
        /// Rules when it fires, so the panel shows whatever Rules holds at that moment, not at the
        /// moment Start was called.
        /// </summary>
        private static readonly Timer Timer;
        /// <summary>
        /// Set once in the static constructor and used by every panel build, so ribbon work always
        /// returns to the same thread.
        /// </summary>
        private static readonly Dispatcher Dispatcher;
        /// <summary>
        /// One instance reused for every selection. OnSelectionChanged resets and fills it, and
        /// TimerOnElapsed only reads it to decide which buttons to add.
        /// </summary>
        private static readonly RulesClass Rules;
        /// <summary>
        /// Backing field for IsOn. It is read on each selection change and written only by the IsOn
        /// setter, which also updates the registry.
        /// </summary>
        private static bool _isOn;

        /// <summary>
        /// Builds the timer, the rule flags and the starting on/off state once. All later work goes
        /// through these shared statics.
        /// </summary>
        static BuiltInCommandsService()
        {
            // One-shot 100 ms delay between a selection change and the panel build; AutoReset is
            // off so each Start builds the panel at most once.
            Timer = new Timer(100);
            Timer.AutoReset = false;
            // Wired once here, so each Start leads to one TimerOnElapsed call.
            Timer.Elapsed += TimerOnElapsed;
            // Captured on the thread that first touches this class; TimerOnElapsed runs on a pool
            // thread and must marshal ribbon changes back through this dispatcher.
            Dispatcher = Dispatcher.CurrentDispatcher;
            // All flags start false and are set only in OnSelectionChanged.
            Rules = new RulesClass();
            // A missing or unparsable registry value counts as on; only a stored "False" turns the
            // feature off.
            _isOn = !bool.TryParse(RegistryUtils.GetValue("RevitBuilInCommands"), out var r) || r; // default is true;
        }

        /// <summary>
        /// Значение включен или выключен
        /// </summary>
        internal static bool IsOn
        {
            // Returns the value held in memory. The registry is read only in the static
            // constructor, so an outside edit to the key takes effect only after a restart.
            get => _isOn;
            // No comparison with the old value is made, so assigning the current value still
            // rewrites the registry entry.
            set
            {
                _isOn = value;
                // Persisted under the same key the static constructor reads, so the choice
                // survives a restart.
                RegistryUtils.SetValue("RevitBuilInCommands", value.ToString());
            }
        }

        /// <summary>
        /// Each call adds another handler, so calling it more than once would process every
        /// selection change that many times.
        /// </summary>
        internal static void Subscribe()
        {
            // Until this runs, no selection change reaches the class and no panel is ever shown.
            ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;
        }

        /// <summary>
        /// Bridges the monitor's event to OnSelectionChanged, passing on the document and the
        /// selected ids taken from the event arguments.
        /// </summary>
        private static void SelectionMonitorOnOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            // When switched off the old panel is left as is; it only goes away on the next
            // selection processed while on.
            if (!IsOn)
                return;
            // The document comes from the event, not from the active UI document, so rules are
            // judged against the document the selection belongs to.
            OnSelectionChanged(e.Document, e.SelectedElementIds);
        }

        /// <summary>
        /// Rebuilds the rule set for the current selection and schedules the panel. Any exception
        /// is swallowed, so a failing check leaves the panel hidden and never reaches the host.
        /// </summary>
        private static void OnSelectionChanged(Document doc, IEnumerable<ElementId> selectedIds)
        {
            try
            {
                // Delete panel
                RemovePanel();

                // Rules is shared with the timer callback, so it must be cleared before new flags
                // are set or stale commands would show.
                Rules.Reset();

                // Materialized once because ids.Count is compared with every rule count below. An
                // empty selection skips all tests, so clearing the selection only removes the old
                // panel and builds no new one.
                var ids = selectedIds.ToList();
                // The pattern test only gives the materialized element list a name; a non-null
                // List always matches, so the branch runs for any non-empty selection. Ids that
                // resolve to no element yield nulls in els, and a null reaching a lambda such as
                // IsViewer throws, which the outer catch swallows, leaving no panel.
                if (ids.Count > 0 && ids.Select(doc.GetElement).ToList() is { } els)
                {
                    // The primary rules form one exclusive chain: only the first branch whose test
                    // covers every selected element turns on, so their order sets priority. A
                    // selection of two Groups, for example, enables only SelectElementsInGroup
                    // even if the groups also hold rebar. Each test compares a count with
                    // ids.Count, which means all elements, not some, must qualify.
                    if (els.OfType<Viewport>().Count() == ids.Count ||
                        els.Count(e => Utils.IsViewer(e, out _)) == ids.Count)
                    {
                        // если только видовые экраны, то только одна команда - открыть вид на экране
                        Rules.OpenView = true;
                    }
                    else if (els.OfType<Group>().Count() == ids.Count)
                    {
                        // Reached only when every element is a Group, for example three groups. A
                        // group plus a wall gives 1 of 2 and falls through to the later tests.
                        Rules.SelectElementsInGroup = true;
                    }
                    else if (els.OfType<AssemblyInstance>().Count() == ids.Count)
                    {
                        // The same all-or-nothing rule applies to assemblies. A selection that
                        // mixes groups and assemblies matches neither this branch nor the group
                        // branch.
                        Rules.SelectElementsInAssembly = true;
                    }
                    else if (els.OfType<BeamSystem>().Count() == ids.Count)
                    {
                        // Reached only for selections made wholly of beam systems.
                        Rules.SelectElementsInBeamSystem = true;
                    }
                    else if (els.OfType<AreaReinforcement>().Count() + els.OfType<PathReinforcement>().Count() == ids.Count)
                    {
                        // Area and path reinforcement are counted together, so a mix such as one
                        // area and two path reinforcements gives 1 + 2 = 3 of 3 ids and still
                        // qualifies.
                        Rules.SelectRebarsInSystem = true;
                    }
                    else if (els.Count(e => Utils.GetReinforcementIds(e).Any()) == ids.Count)
                    {
                        // Each element must host at least one reinforcement item found by
                        // GetReinforcementIds. For example, two walls of which only one holds
                        // rebar give 1 of 2 and fail this test.
                        Rules.SelectRebarsInHost = true;
                    }
                    else if (els.OfType<FamilyInstance>().Count() == ids.Count 
                             && els.OfType<FamilyInstance>().Any(f => f.GetSubComponentIds().Any()))
                    {
                        // Unlike the tests above, this one needs all elements to be family
                        // instances but only one of them to have subcomponents. The work-plane
                        // branch after it is the only one that does not look at every element: it
                        // needs exactly one element, a 3D active view and a family instance hosted
                        // on a face, a reference plane or a level.
                        Rules.SelectFamilyComponents = true;
                    }
                    else if (doc.ActiveView is View3D
                             && els.Count == 1
                             && els.OfType<FamilyInstance>().Any(f => f.HostFace != null || f.Host is ReferencePlane || f.Host is Level))
                        Rules.WorkPlaneByHostPlane = true;
                    else if (els.OfType<Dimension>().Count() == ids.Count)
                        Rules.SelectDimensionReferencedElements = true;
                    else if (els.OfType<RevitLinkInstance>().Count()
                             + els.Count(e => e.Is(BuiltInCategory.OST_RasterImages))
                             + els.OfType<ImportInstance>().Count(i => i.IsLinked) == ids.Count)
                        Rules.ReloadLink = true;

                    // Parent-group and parent-assembly rules are checked apart from the chain
                    // above, so they can appear together with any primary command. Within this
                    // pair a group parent wins: when every element is in a group, parent
                    // assemblies are not offered.
                    if (els.Count(e => e.GroupId != null && e.GroupId != ElementId.InvalidElementId) == ids.Count)
                        Rules.SelectParentGroups = true;
                    else if (els.Count(e => e.AssemblyInstanceId != null && e.AssemblyInstanceId != ElementId.InvalidElementId) == ids.Count)
                        Rules.SelectParentAssemblies = true;

                    // Nested family check: every selected element must be a FamilyInstance with a
                    // SuperComponent, since any other element drops the count below ids.Count.
                    if (els.OfType<FamilyInstance>().Count(e => e.SuperComponent != null) == ids.Count)
                        Rules.SelectParentFamily = true;

                    // Independent of both chains above, so SelectHost can appear next to any other
                    // command. A single hosted door, for example, gives SelectHost, and also
                    // SelectFamilyComponents if the door has subcomponents.
                    if (Utils.AllWithHost(els))
                        Rules.SelectHost = true;

                    // The panel is not built here but 100 ms later on the timer; a fast new
                    // selection restarts at RemovePanel and Rules.Reset, so only the latest
                    // selection's rules reach the ribbon.
                    if (Rules.AnyTrue())
                        Timer.Start();
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Runs on a timer thread; Dispatcher.Invoke blocks it until the UI thread has added the
        /// panel. Exceptions are swallowed.
        /// </summary>
        private static void TimerOnElapsed(object sender, ElapsedEventArgs e)
            => Dispatcher.Invoke(() =>
            {
                try
                {
                    // Read fresh on each run, so tabs created after startup are found as well.
                    var ribbon = Autodesk.Windows.ComponentManager.Ribbon;
                    // Only tabs visible when the timer fires get the panel. A Modify tab that
                    // appears later for the same selection gets none until the next selection
                    // change.
                    foreach (var tab in ribbon.Tabs)
                    {
                        // A panel is added to every visible tab whose Id contains "Modify", so
                        // several such tabs each get their own copy.
                        if (!tab.Id.Contains("Modify") || !tab.IsVisible)
                            continue;
                        // Each matching tab gets its own freshly built panel, source and buttons;
                        // nothing is shared between tabs.
                        var pan = new Autodesk.Windows.RibbonPanel();
                        // This Id must stay equal to the one RemovePanel compares with, or old
                        // panels would pile up across selections.
                        var src = new Autodesk.Windows.RibbonPanelSource
                        {
                            Id = "ModPlus_Modify",
                            Name = "ModPlus",
                            Title = "ModPlus"
                        };

                        // Buttons are added in this fixed order, not the order of the rule checks,
                        // so a primary command and a parent or host command always keep the same
                        // relative place.
                        if (Rules.OpenView)
                            src.Items.Add(AddButton_OpenView());

                        // Set only when every selected element is a Group; the button selects
                        // their members.
                        if (Rules.SelectElementsInGroup)
                            src.Items.Add(AddButton_SelectElementsInGorup());

                        // Set only when every selected element is an AssemblyInstance.
                        if (Rules.SelectElementsInAssembly)
                            src.Items.Add(AddButton_SelectElementsInAssembly());

                        // The parent-group and parent-assembly buttons sit right after the
                        // in-group and in-assembly buttons, ahead of the beam system button,
                        // whatever primary command is present.
                        if (Rules.SelectParentGroups)
                            src.Items.Add(AddButton_SelectParentGorups());

                        if (Rules.SelectParentAssemblies)
                            src.Items.Add(AddButton_SelectParentAssemblies());

                        // Set only when every selected element is a BeamSystem.
                        if (Rules.SelectElementsInBeamSystem)
                            src.Items.Add(AddButton_SelectElementsInBeamSystem());

                        // Set when all elements are family instances and at least one of them has
                        // subcomponents.
                        if (Rules.SelectFamilyComponents)
                            src.Items.Add(AddButton_SelectFamilyComponents());

                        // Set when every selected element is a family instance nested in another
                        // family.
                        if (Rules.SelectParentFamily)
                            src.Items.Add(AddButton_SelectParentFamily());

                        // Set when the selection consists only of area and path reinforcement.
                        if (Rules.SelectRebarsInSystem)
                            src.Items.Add(AddButton_SelectRebarsInSystem());

                        // Set when every element hosts at least one reinforcement item.
                        if (Rules.SelectRebarsInHost)
                            src.Items.Add(AddButton_SelectRebarsInHost());

                        // Set only for a single family instance, in a 3D active view, hosted on a
                        // face, a reference plane or a level.
                        if (Rules.WorkPlaneByHostPlane)
                            src.Items.Add(AddButton_WorkPlaneByHostPlane());

                        // Set when GetHostId finds a valid host for every selected element.
                        if (Rules.SelectHost)
                            src.Items.Add(AddButton_SelectHost());

                        // Set when every selected element is a Dimension.
                        if (Rules.SelectDimensionReferencedElements)
                            src.Items.Add(AddButton_SelectDimensionReferencedElements());

                        // Set for selections made only of Revit link instances, raster images and
                        // linked imports. For example, one link plus one image counts 1 + 1 = 2 of
                        // 2, and the handler then reloads their types.
                        if (Rules.ReloadLink)
                            src.Items.Add(AddButton_ReloadLink());

                        // The source is assigned only after all buttons are added, and the panel
                        // is attached after that, so the tab receives a complete panel.
                        pan.Source = src;
                        tab.Panels.Add(pan);
                    }
                }
                catch (Exception)
                {
                    // ignore
                }
            });

        /// <summary>
        /// Removes every panel whose source Id is "ModPlus_Modify" from all tabs, matching the Id
        /// given in TimerOnElapsed.
        /// </summary>
        private static void RemovePanel()
        {
            try
            {
                // Same ribbon lookup as TimerOnElapsed. This method is called from
                // OnSelectionChanged, on the thread that raised the selection event.
                var ribbon = Autodesk.Windows.ComponentManager.Ribbon;
                foreach (var tab in ribbon.Tabs)
                {
                    // Iterates over a copy because the loop removes panels from the collection it
                    // is walking.
                    foreach (var panel in tab.Panels.ToList())
                    {
                        // Any panel with this Id is removed, including the copies that
                        // TimerOnElapsed added to several Modify tabs.
                        if (panel.Source.Id == "ModPlus_Modify")
                        {
                            tab.Panels.Remove(panel);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        #region Add buttons

        /// <summary>
        /// Large vertical button. Its label and tooltip title come from item h102 and its tooltip
        /// body from h103; a click runs OpenViewCommandHandler.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_OpenView()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_VIEWPORT_OPENVIEW",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h102")),
                CommandHandler = new OpenViewCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h102"),
                    Content = Language.GetItem("RevitDlls", "h103"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprOpenView"),
                LargeImage = GetLargeIcon("mprOpenView")
            };
        }

        /// <summary>
        /// Shares label key h104 with the assembly, beam system and dimension buttons. Only the
        /// tooltip body, h105 here, tells them apart.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectElementsInGorup()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_ELEMENTS_IN_GROUP",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h104")),
                CommandHandler = new SelectElementsInGroupCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h104"),
                    Content = Language.GetItem("RevitDlls", "h105"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectElementsInGroup"),
                LargeImage = GetLargeIcon("mprSelectElementsInGroup")
            };
        }

        /// <summary>
        /// Uses the same h104 label as the group button, with tooltip body h106 and its own
        /// assembly icons.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectElementsInAssembly()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_ELEMENTS_IN_ASSEMBLY",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h104")),
                CommandHandler = new SelectElementsInAssemblyCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h104"),
                    Content = Language.GetItem("RevitDlls", "h106"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectElementsInAssembly"),
                LargeImage = GetLargeIcon("mprSelectElementsInAssembly")
            };
        }

        /// <summary>
        /// Reuses the group icons, so the in-group and parent-group buttons look alike. Their label
        /// keys differ: h131 here.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectParentGorups()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_PARENT_GROUPS",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h131")),
                CommandHandler = new SelectParentGroupsCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h131"),
                    Content = Language.GetItem("RevitDlls", "h133"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectElementsInGroup"),
                LargeImage = GetLargeIcon("mprSelectElementsInGroup")
            };
        }

        /// <summary>
        /// Reuses the assembly icons, with label h132 and tooltip body h134.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectParentAssemblies()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_PARENT_ASSEMBLIES",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h132")),
                CommandHandler = new SelectParentAssembliesCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h132"),
                    Content = Language.GetItem("RevitDlls", "h134"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectElementsInAssembly"),
                LargeImage = GetLargeIcon("mprSelectElementsInAssembly")
            };
        }

        /// <summary>
        /// Again labelled h104; the tooltip body h107 and the beam system icons set it apart.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectElementsInBeamSystem()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_ELEMENTS_IN_BEAM_SYSTEM",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h104")),
                CommandHandler = new SelectElementsInBeamSystemCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h104"),
                    Content = Language.GetItem("RevitDlls", "h107"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectElementsInBeamSystem"),
                LargeImage = GetLargeIcon("mprSelectElementsInBeamSystem")
            };
        }

        /// <summary>
        /// Label h108, tooltip body h109. A click runs SelectFamilyComponentsCommandHandler, which
        /// walks nested families through Utils.GetComponents.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectFamilyComponents()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_FAMILY_COMPONENTS",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h108")),
                CommandHandler = new SelectFamilyComponentsCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h108"),
                    Content = Language.GetItem("RevitDlls", "h109"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectFamilyComponents"),
                LargeImage = GetLargeIcon("mprSelectFamilyComponents")
            };
        }

        /// <summary>
        /// Reuses the family component icons, with its own label h141 and tooltip body h142.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectParentFamily()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_PARENT_FAMILY",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h141")),
                CommandHandler = new SelectParentFamilyCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h141"),
                    Content = Language.GetItem("RevitDlls", "h142"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectFamilyComponents"),
                LargeImage = GetLargeIcon("mprSelectFamilyComponents")
            };
        }

        /// <summary>
        /// The label key h110 is also used as the transaction name in
        /// WorkPlaneByHostPlaneCommandHandler.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_WorkPlaneByHostPlane()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_WORK_PLANE_BY_HOST_PLANE",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h110")),
                CommandHandler = new WorkPlaneByHostPlaneCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h110"),
                    Content = Language.GetItem("RevitDlls", "h111"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprWorkPlaneByHostPlane"),
                LargeImage = GetLargeIcon("mprWorkPlaneByHostPlane")
            };
        }

        /// <summary>
        /// Label h116, tooltip body h117.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectRebarsInSystem()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_REBARS_IN_SYSTEM",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h116")),
                CommandHandler = new SelectRebarsInSystemCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h116"),
                    Content = Language.GetItem("RevitDlls", "h117"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectRebarsInSystem"),
                LargeImage = GetLargeIcon("mprSelectRebarsInSystem")
            };
        }

        /// <summary>
        /// Shares label h116 and the icons with the rebars-in-system button. Only the tooltip body,
        /// h130, and the handler differ.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectRebarsInHost()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_REBARS_IN_HOST",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h116")),
                CommandHandler = new SelectRebarsInHostCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h116"),
                    Content = Language.GetItem("RevitDlls", "h130"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectRebarsInSystem"),
                LargeImage = GetLargeIcon("mprSelectRebarsInSystem")
            };
        }

        /// <summary>
        /// Label h119, tooltip body h120. A click selects the hosts returned by Utils.GetHostId.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectHost()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_HOST",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h119")),
                CommandHandler = new SelectHostCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h119"),
                    Content = Language.GetItem("RevitDlls", "h120"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectHost"),
                LargeImage = GetLargeIcon("mprSelectHost")
            };
        }

        /// <summary>
        /// Labelled h104 like the other select-elements buttons; the tooltip body is h125.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_SelectDimensionReferencedElements()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_SELECT_DIMENSION_REFERENCED_ELEMENTS",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h104")),
                CommandHandler = new SelectDimensionReferencedElementsCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h104"),
                    Content = Language.GetItem("RevitDlls", "h125"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprSelectDimensionReferencedElements"),
                LargeImage = GetLargeIcon("mprSelectDimensionReferencedElements")
            };
        }

        /// <summary>
        /// The label key h127 is also used as the transaction name in ReloadLinkCommandHandler.
        /// </summary>
        private static Autodesk.Windows.RibbonButton AddButton_ReloadLink()
        {
            return new Autodesk.Windows.RibbonButton
            {
                Id = "MODPLUS_RELOAD_LINK",
                Orientation = Orientation.Vertical,
                Size = Autodesk.Windows.RibbonItemSize.Large,
                ShowImage = true,
                ShowText = true,
                Text = App.RibbonBuilder.ConvertLName(Language.GetItem("RevitDlls", "h127")),
                CommandHandler = new ReloadLinkCommandHandler(),
                ToolTip = new Autodesk.Windows.RibbonToolTip
                {
                    Title = "ModPlus: " + Language.GetItem("RevitDlls", "h127"),
                    Content = Language.GetItem("RevitDlls", "h128"),
                    IsHelpEnabled = false
                },
                Image = GetSmallIcon("mprReloadLink"),
                LargeImage = GetLargeIcon("mprReloadLink")
            };
        }

        /// <summary>
        /// Icon file names follow the pattern name_16x16.png or name_16x16_dark.png under
        /// GetIconBaseUri, e.g. "mprOpenView_16x16.png".
        /// </summary>
        private static BitmapImage GetSmallIcon(string name) => new (
            new Uri(IsDarkTheme() ? $"{GetIconBaseUri()}{name}_16x16_dark.png" : $"{GetIconBaseUri()}{name}_16x16.png", UriKind.RelativeOrAbsolute));

        /// <summary>
        /// Same naming pattern as GetSmallIcon at 32x32, e.g. "mprOpenView_32x32_dark.png" for the
        /// dark variant.
        /// </summary>
        private static BitmapImage GetLargeIcon(string name) => new (
            new Uri(IsDarkTheme() ? $"{GetIconBaseUri()}{name}_32x32_dark.png" : $"{GetIconBaseUri()}{name}_32x32.png", UriKind.RelativeOrAbsolute));

        /// <summary>
        /// Pack URI into this assembly's resources; the assembly name in it must match the built
        /// assembly or the icons fail to load.
        /// </summary>
        private static string GetIconBaseUri() => @"pack://application:,,,/RenbeRia_2021;component/Resources/BuiltInCommands/";

        /// <summary>
        /// Returns false here, so GetSmallIcon and GetLargeIcon always build the file names without
        /// the _dark suffix.
        /// </summary>
        private static bool IsDarkTheme()
        {
            return false;
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Opens the view behind each selected viewport or viewer element.
        /// </summary>
        private class OpenViewCommandHandler : ICommand
        {
            /// <summary>
            /// Not raised anywhere in this class. Since CanExecute always returns true, the button
            /// stays enabled for as long as its panel exists; the same holds for every handler
            /// below.
            /// </summary>
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            /// <summary>
            /// Reads the selection at click time rather than reusing the ids seen by
            /// OnSelectionChanged, so the current selection is what gets handled.
            /// </summary>
            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    // Does nothing when there is no UI application or no active document.
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var views = new HashSet<View>();
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement))
                        {
                            // A viewport whose ViewId is invalid, or whose id does not resolve to
                            // a View, is not taken here and falls through to the IsViewer check.
                            if (element is Viewport viewport 
                                && viewport.ViewId != ElementId.InvalidElementId
                                && uiDoc.Document.GetElement(viewport.ViewId) is View viewFromViewport)
                            {
                                // The HashSet collapses duplicates, so two viewports of one view
                                // switch to it only once.
                                views.Add(viewFromViewport);
                            }
                            else if (Utils.IsViewer(element, out var view))
                            {
                                views.Add(view);
                            }
                        }

                        if (views.Any())
                        {
                            // The selection is cleared before switching views. With several views
                            // each assignment replaces the last, so the view left active is
                            // whichever the HashSet yields last.
                            uiDoc.Selection.SetElementIds(new List<ElementId>());

                            foreach (var view in views)
                            {
                                uiDoc.ActiveView = view;
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces a selection of groups with their leaf members.
        /// </summary>
        private class SelectElementsInGroupCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        // OfType drops any non-group elements, so only the groups in the current
                        // selection are expanded.
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).OfType<Group>())
                        {
                            // Members of several groups are appended in selection order; an id
                            // found twice is not removed.
                            ids.AddRange(Utils.GetMemberIds(element));
                        }

                        // When nothing was found, the selection is left as it was instead of being
                        // cleared; the handlers below use the same guard.
                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces a selection of assemblies with their leaf members, in the same way as the group
        /// handler.
        /// </summary>
        private class SelectElementsInAssemblyCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        // Only AssemblyInstance elements are expanded; any other selected element
                        // adds nothing.
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).OfType<AssemblyInstance>())
                        {
                            ids.AddRange(Utils.GetMemberIds(element));
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces the selection with the groups that directly contain the selected elements.
        /// </summary>
        private class SelectParentGroupsCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        // Assumes every selected id resolves to an element; a null element throws
                        // in the lambda and SafeExecute takes the exception.
                        foreach (var id in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).Select(e => e.GroupId))
                        {
                            // Elements outside any group give null or InvalidElementId and are
                            // skipped. Two members of the same group add its id twice.
                            if (id != null && id != ElementId.InvalidElementId)
                                ids.Add(id);
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces the selection with the assemblies that own the selected elements.
        /// </summary>
        private class SelectParentAssembliesCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        foreach (var id in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).Select(e => e.AssemblyInstanceId))
                        {
                            // Skips elements that belong to no assembly. The new selection is the
                            // assemblies themselves, not their members.
                            if (id != null && id != ElementId.InvalidElementId)
                                ids.Add(id);
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces selected beam systems with their beams. A beam that is itself a group or an
        /// assembly is expanded further by GetMemberIds.
        /// </summary>
        private class SelectElementsInBeamSystemCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).OfType<BeamSystem>())
                        {
                            ids.AddRange(Utils.GetMemberIds(element));
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces selected family instances with all their nested components.
        /// </summary>
        private class SelectFamilyComponentsCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).OfType<FamilyInstance>())
                        {
                            // For an instance A that holds B, which holds C, GetComponents yields
                            // C and then B, so every depth below A is selected.
                            ids.AddRange(Utils.GetComponents(element));
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces the selection with the families that directly contain the selected nested
        /// instances.
        /// </summary>
        private class SelectParentFamilyCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        // Each FamilyInstance maps to its SuperComponent, which is only the next
                        // level up, not the top-level family.
                        foreach (var element in uiDoc.Selection.GetElementIds()
                                     .Select(uiDoc.Document.GetElement)
                                     .OfType<FamilyInstance>()
                                     .Select(e => e.SuperComponent))
                        {
                            // Instances without a parent family are skipped, so a mixed selection
                            // selects only the parents that exist.
                            if (element != null)
                                ids.Add(element.Id);
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Sets the 3D view's work plane from the host of the selected family instance.
        /// </summary>
        private class WorkPlaneByHostPlaneCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    // Acts only on the first selected FamilyInstance in the active 3D graphical
                    // view; any other selected elements are ignored.
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc
                        && uiDoc.ActiveGraphicalView is View3D view
                        && uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).OfType<FamilyInstance>().FirstOrDefault() is { } familyInstance)
                    {
                        // The model change is deferred through RevitEvent because a ribbon click
                        // runs outside a Revit API context where transactions can start.
                        ModPlus.RevitEvent.Run(() => SafeExecute.Execute(() =>
                        {
                            // Host face is tried first, then reference plane, then level; the
                            // order matches the test in OnSelectionChanged, so whichever host kind
                            // made the button show is the one used.
                            if (familyInstance.HostFace != null)
                            {
                                // Each branch opens its own transaction named with item h110, the
                                // key also used for the button label.
                                using var t = new Transaction(uiDoc.Document, Language.GetItem("RevitDlls", "h110"));
                                t.Start();
                                // A sketch plane built on the host face becomes the view's work
                                // plane, and ShowActiveWorkPlane then displays it.
                                view.SketchPlane = SketchPlane.Create(uiDoc.Document, familyInstance.HostFace);
                                view.ShowActiveWorkPlane();
                                t.Commit();
                            }
                            else if (familyInstance.Host is ReferencePlane referencePlane)
                            {
                                using var t = new Transaction(uiDoc.Document, Language.GetItem("RevitDlls", "h110"));
                                t.Start();
                                // For a reference plane host, the plane comes from GetPlane
                                // instead of a face.
                                view.SketchPlane = SketchPlane.Create(uiDoc.Document, referencePlane.GetPlane());
                                view.ShowActiveWorkPlane();
                                t.Commit();
                            }
                            else if (familyInstance.Host is Level level)
                            {
                                using var t = new Transaction(uiDoc.Document, Language.GetItem("RevitDlls", "h110"));
                                t.Start();
                                // For a level host, the sketch plane is built from the level's
                                // plane reference.
                                view.SketchPlane = SketchPlane.Create(uiDoc.Document, level.GetPlaneReference());
                                view.ShowActiveWorkPlane();
                                t.Commit();
                            }
                        }));
                    }
                });
        }

        /// <summary>
        /// Replaces selected area and path reinforcement with the rebars they generate.
        /// </summary>
        private class SelectRebarsInSystemCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement))
                        {
                            // Each element is tested against both types, and an element of neither
                            // type adds nothing.
                            if (element is AreaReinforcement areaReinforcement)
                                ids.AddRange(areaReinforcement.GetRebarInSystemIds());

                            if (element is PathReinforcement pathReinforcement)
                                ids.AddRange(pathReinforcement.GetRebarInSystemIds());
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces the selected host elements with everything they hold as reinforcement.
        /// </summary>
        private class SelectRebarsInHostCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement))
                        {
                            // GetReinforcementIds yields the area and path reinforcements, fabric
                            // areas, fabric sheets, rebar containers and rebars hosted by the
                            // element, so all of them become the new selection.
                            ids.AddRange(Utils.GetReinforcementIds(element));
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces the selection with the hosts of the selected elements.
        /// </summary>
        private class SelectHostCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement))
                        {
                            // GetHostId handles rebar, reinforcement systems, rebar in system,
                            // rebar containers, hosted family instances, openings, stacked wall
                            // members and divided surfaces; any other element gives
                            // InvalidElementId and is skipped here.
                            var id = Utils.GetHostId(element);
                            if (id != null && id != ElementId.InvalidElementId)
                                ids.Add(id);
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Replaces selected dimensions with the elements they reference.
        /// </summary>
        private class SelectDimensionReferencedElementsCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc)
                    {
                        var ids = new List<ElementId>();
                        foreach (var element in uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).OfType<Dimension>())
                        {
                            // Only references with a valid element id are kept; one element can
                            // appear more than once if the dimension refers to it several times.
                            ids.AddRange(element.References.OfType<Reference>().Select(r => r.ElementId).Where(id => id != null && id != ElementId.InvalidElementId));
                        }

                        if (ids.Any())
                        {
                            uiDoc.Selection.SetElementIds(ids);
                        }
                    }
                });
        }

        /// <summary>
        /// Reloads the types behind the selected links, raster images and linked imports.
        /// </summary>
        private class ReloadLinkCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
                => SafeExecute.Execute(() =>
                {
                    // Linked ImportInstances are kept and non-linked ones dropped, then each
                    // element is mapped to its type; elements with no type id are skipped before
                    // the type lookup.
                    if (ModPlus.UiApplication?.ActiveUIDocument is { } uiDoc
                        && uiDoc.Selection.GetElementIds()
                            .Select(uiDoc.Document.GetElement)
                            .Where(e => e is not ImportInstance { IsLinked: false })
                            .Select(e => e.GetTypeId())
                            .Where(id => id != ElementId.InvalidElementId)
                            .Select(uiDoc.Document.GetElement)
                            .ToList() is { } linksTypes
                        && linksTypes.Any())
                    {
                        // Types are sorted into three lists, because image and CAD types reload
                        // inside a transaction while Revit link types reload after it.
                        var cadLinkTypes = new List<CADLinkType>();
                        var imageTypes = new List<ImageType>();
                        var revitLinkTypes = new List<RevitLinkType>();

                        // Two instances of one link type put that type into the list twice, so it
                        // is reloaded twice.
                        foreach (var linksType in linksTypes)
                        {
                            // Any type outside these three classes, such as that of an ordinary
                            // element picked along with the links, is ignored.
                            if (linksType is RevitLinkType revitLinkType)
                            {
                                revitLinkTypes.Add(revitLinkType);
                            }

                            if (linksType is ImageType imageType)
                            {
                                imageTypes.Add(imageType);
                            }

                            if (linksType is CADLinkType cadLinkType)
                            {
                                cadLinkTypes.Add(cadLinkType);
                            }
                        }

                        // Reload
                        if (imageTypes.Any() || cadLinkTypes.Any() || revitLinkTypes.Any())
                        {
                            // Image and CAD types reload inside one transaction run through
                            // RevitEvent, so all of them succeed or the transaction does not
                            // commit. The click is outside the API context, so Revit link types
                            // reload in the same run, after the transaction, since they reload
                            // with no transaction.
                            ModPlus.RevitEvent.Run(() =>
                            {
                                // Named with item h127, the same key as the button label.
                                using var t = new Transaction(uiDoc.Document, Language.GetItem("RevitDlls", "h127"));
                                t.Start();
                                foreach (var imageType in imageTypes)
                                {
                                    imageType.Reload();
                                }

                                foreach (var cadLinkType in cadLinkTypes)
                                {
                                    cadLinkType.Reload();
                                }

                                // Committed before the Revit link loop starts, so those reloads
                                // run with no open transaction.
                                t.Commit();

                                foreach (var revitLinkType in revitLinkTypes)
                                    revitLinkType.Reload();
                            });
                        }
                    }
                });
        }

        #endregion

        #region Utils

        /// <summary>
        /// Inside BuiltInCommandsService the name Utils resolves to this nested class, so calls
        /// such as Utils.IsViewer reach the methods here.
        /// </summary>
        private static class Utils
        {
            /// <summary>
            /// Built once and reused by every IsViewer call, to limit GetDependentElements to the
            /// Views category.
            /// </summary>
            private static readonly ElementCategoryFilter ViewsFilter = new ElementCategoryFilter(BuiltInCategory.OST_Views);

            /// <summary>
            /// Flattens nested groups, assemblies and beam systems into leaf ids, so the containers
            /// themselves are never returned. An element of any other type yields nothing.
            /// </summary>
            public static IEnumerable<ElementId> GetMemberIds(Element element)
            {
                if (element is Group group)
                {
                    // Ids are produced lazily, one member at a time. For example, a group holding
                    // a wall and a nested group of two doors yields three ids, the wall and both
                    // doors, and never the nested group.
                    foreach (var memberId in group.GetMemberIds())
                    {
                        foreach (var id in ProcessMemeber(element.Document, memberId))
                        {
                            yield return id;
                        }
                    }
                }
                else if (element is AssemblyInstance assemblyInstance)
                {
                    // Assembly members go through the same ProcessMemeber expansion as group
                    // members.
                    foreach (var memberId in assemblyInstance.GetMemberIds())
                    {
                        foreach (var id in ProcessMemeber(element.Document, memberId))
                        {
                            yield return id;
                        }
                    }
                }
                else if (element is BeamSystem beamSystem)
                {
                    foreach (var memberId in beamSystem.GetBeamIds())
                    {
                        // Beam может быть группой или сборкой, поэтому надо их обрабатывать рекурсивно
                        foreach (var id in ProcessMemeber(element.Document, memberId))
                        {
                            yield return id;
                        }
                    }
                }
            }

            /// <summary>
            /// Depth-first: for each nested instance, its components come first and then the
            /// instance itself, so every level of the family tree is returned.
            /// </summary>
            public static IEnumerable<ElementId> GetComponents(FamilyInstance familyInstance)
            {
                // Only the direct subcomponents are listed here; deeper levels come from the
                // recursive call.
                foreach (var subComponentId in familyInstance.GetSubComponentIds())
                {
                    var element = familyInstance.Document.GetElement(subComponentId);
                    // A sub-instance with no components of its own skips the recursion and is
                    // returned directly.
                    if (element is FamilyInstance subFamilyInstance && subFamilyInstance.GetSubComponentIds().Any())
                    {
                        foreach (var id in GetComponents(subFamilyInstance))
                        {
                            yield return id;
                        }
                    }

                    // Returned after its descendants, so a parent id always follows its children.
                    yield return subComponentId;
                }
            }

            public static bool AllWithHost(IEnumerable<Element> elements)
            {
                // An empty input gives true because All holds on an empty sequence;
                // OnSelectionChanged only calls it with at least one id.
                return elements.All(
                    e => GetHostId(e) is { } hostId && hostId != ElementId.InvalidElementId);
            }

            /// <summary>
            /// Checks run from the specific reinforcement types to the general ones, and the first
            /// match returns.
            /// </summary>
            public static ElementId GetHostId(Element element)
            {
                if (element is Rebar rebar)
                {
                    return rebar.GetHostId();
                }

                if (element is AreaReinforcement areaReinforcement)
                {
                    return areaReinforcement.GetHostId();
                }

                if (element is PathReinforcement pathReinforcement)
                {
                    return pathReinforcement.GetHostId();
                }

                // A rebar in a system gets its host through the owning area or path reinforcement;
                // if SystemId is neither, control falls through to the checks below and ends with
                // InvalidElementId.
                if (element is RebarInSystem rebarInSystem)
                {
                    // SystemId is looked up once for each type test; a system of another kind
                    // returns nothing here.
                    if (rebarInSystem.Document.GetElement(rebarInSystem.SystemId) is AreaReinforcement areaRein)
                    {
                        return areaRein.GetHostId();
                    }

                    if (rebarInSystem.Document.GetElement(rebarInSystem.SystemId) is PathReinforcement pathRein)
                    {
                        return pathRein.GetHostId();
                    }
                }

                if (element is RebarContainer rebarContainer)
                {
                    return rebarContainer.GetHostId();
                }

                // A family instance without a Host falls through to the later checks and ends up
                // as InvalidElementId.
                if (element is FamilyInstance familyInstance && familyInstance.Host is { } familyInstanceHost)
                {
                    return familyInstanceHost.Id;
                }

                // Openings report their host element directly.
                if (element is Opening opening && opening.Host is { } openingHost)
                {
                    return openingHost.Id;
                }

                // For a stacked wall member the owning stacked wall is the host.
                if (element is Wall { IsStackedWallMember: true } wall)
                {
                    return wall.StackedWallOwnerId;
                }

                // A divided surface returns its Host's id when a Host is present.
                if (element is DividedSurface { Host: { } dividedSurfaceHost })
                {
                    return dividedSurfaceHost.Id;
                }

                // InvalidElementId means no host; callers test for it and for null.
                return ElementId.InvalidElementId;
            }

            /// <summary>
            /// Used both for the OpenView rule in OnSelectionChanged and by OpenViewCommandHandler,
            /// which uses the view it returns.
            /// </summary>
            public static bool IsViewer(Element element, out View view)
            {
                // A viewer element counts only if a dependent element in the Views category
                // resolves to a View; otherwise view is null and false is returned.
                if (element.Category.Is(BuiltInCategory.OST_Viewers)
                    && element.GetDependentElements(ViewsFilter).Select(element.Document.GetElement).OfType<View>().FirstOrDefault() is { } viewFromElement)
                {
                    view = viewFromElement;
                    return true;
                }

                // Assigned on the false path too, because an out parameter must be set before the
                // method returns.
                view = null;
                return false;
            }

            public static IEnumerable<ElementId> GetReinforcementIds(Element element)
            {
                // Returns no ids when the element cannot host rebar, so
                // GetReinforcementIds(e).Any() is false for such elements.
                var rebarHostData = RebarHostData.GetRebarHostData(element);
                if (rebarHostData != null)
                {
                    // Ids are yielded lazily in a fixed order: area reinforcements, path
                    // reinforcements, fabric areas, fabric sheets, containers, then rebars.
                    foreach (var id in rebarHostData.GetAreaReinforcementsInHost().Select(e => e.Id))
                        yield return id;

                    foreach (var id in rebarHostData.GetPathReinforcementsInHost().Select(e => e.Id))
                        yield return id;

                    foreach (var id in rebarHostData.GetFabricAreasInHost().Select(e => e.Id))
                        yield return id;

                    foreach (var id in rebarHostData.GetFabricSheetsInHost().Select(e => e.Id))
                        yield return id;

                    foreach (var id in rebarHostData.GetRebarContainersInHost().Select(e => e.Id))
                        yield return id;

                    foreach (var id in rebarHostData.GetRebarsInHost().Select(e => e.Id))
                        yield return id;
                }
            }

            /// <summary>
            /// A member that is itself a group, assembly or beam system is expanded through
            /// GetMemberIds; anything else is returned as is, recursing to any depth.
            /// </summary>
            private static IEnumerable<ElementId> ProcessMemeber(Document doc, ElementId memberId)
            {
                // An id that resolves to null is not a container, so it is returned unchanged.
                var subElement = doc.GetElement(memberId);
                if (IsContainerElement(subElement))
                {
                    foreach (var id in GetMemberIds(subElement))
                    {
                        yield return id;
                    }
                }
                else
                {
                    yield return memberId;
                }
            }

            /// <summary>
            /// These are the three kinds GetMemberIds can expand; anything else counts as a leaf.
            /// </summary>
            private static bool IsContainerElement(Element element)
            {
                return element is Group
                       || element is AssemblyInstance
                       || element is BeamSystem;
            }
        }

        #endregion

        /// <summary>
        /// Flags are written during selection handling and read by the timer callback; each one
        /// controls one button.
        /// </summary>
        private class RulesClass
        {
            /// <summary>
            /// This flag and the next eight primary flags, except the parent ones, come from the
            /// exclusive chain in OnSelectionChanged, so at most one of them is true per selection.
            /// </summary>
            public bool OpenView { get; set; }
            
            public bool SelectElementsInGroup { get; set; }

            public bool SelectElementsInAssembly { get; set; }

            /// <summary>
            /// SelectParentGroups and SelectParentAssemblies come from a separate check. At most
            /// one of them is true, and it may sit next to a primary flag.
            /// </summary>
            public bool SelectParentGroups { get; set; }

            public bool SelectParentAssemblies { get; set; }

            public bool SelectElementsInBeamSystem { get; set; }

            public bool SelectFamilyComponents { get; set; }

            /// <summary>
            /// Set by its own test, independent of both chains.
            /// </summary>
            public bool SelectParentFamily { get; set; }

            public bool WorkPlaneByHostPlane { get; set; }

            public bool SelectRebarsInSystem { get; set; }

            public bool SelectRebarsInHost { get; set; }

            /// <summary>
            /// Set by its own test through Utils.AllWithHost.
            /// </summary>
            public bool SelectHost { get; set; }

            public bool SelectDimensionReferencedElements { get; set; }

            public bool ReloadLink { get; set; }

            /// <summary>
            /// Must clear every flag; a flag left out here would carry its old value into the next
            /// selection.
            /// </summary>
            public void Reset()
            {
                OpenView = false;
                SelectElementsInGroup = false;
                SelectElementsInAssembly = false;
                SelectParentGroups = false;
                SelectParentAssemblies = false;
                SelectElementsInBeamSystem = false;
                SelectFamilyComponents = false;
                SelectParentFamily = false;
                WorkPlaneByHostPlane = false;
                SelectRebarsInSystem = false;
                SelectRebarsInHost = false;
                SelectHost = false;
                SelectDimensionReferencedElements = false;
                ReloadLink = false;
            }

            /// <summary>
            /// Used to skip the timer when no button would be added, so an empty panel is never
            /// shown.
            /// </summary>
            public bool AnyTrue()
            {
                // Must include every flag as well, or a selection that sets only the missing flag
                // would never start the timer.
                return OpenView
                       || SelectElementsInGroup
                       || SelectElementsInAssembly
                       || SelectParentGroups
                       || SelectParentAssemblies
                       || SelectElementsInBeamSystem
                       || SelectFamilyComponents
                       || SelectParentFamily
                       || WorkPlaneByHostPlane
                       || SelectRebarsInSystem
                       || SelectRebarsInHost
                       || SelectHost
                       || SelectDimensionReferencedElements
                       || ReloadLink;
            }
        }
    }
}
