/*
 * Checks the Revit add-in's services one at a time on Host's documents. SelectionMonitor raises on
 * Idling, and HideTabsService hides ribbon tabs as views are activated. BuiltInCommandsService's
 * private rules and helpers are reached by reflection, and its link-reload handler is run.
 * AppStartTests starts App against a LicenseStandIn on a free local port. It resets the
 * licence-server Variables in a finally block so that later tests find them switched off.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using LanleTroAPI;
using LanleTroAPI.LicenseServer;
using RenbeRia;
using RenbeRia.Models;
using RenbeRia.Services;
using RenbeRia.Services.Internal;
using Server;
using Xunit;

namespace Tests.Revit
{
    [Collection(Host.Collection)]
    public class ServicesTests
    {
        [Fact]
        public void SelectionMonitorRaisesOnlyWhenTheSelectionChanges()
        {
            var host = new Host();
            var wall = host.Add(new Wall());
            var raised = new List<ISet<ElementId>>();
            using var monitor = new SelectionMonitor(new UIControlledApplication(host.Application));
            monitor.OnSelectionChanged += (_, e) => raised.Add(e.SelectedElementIds);

            host.UiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { wall.Id });
            host.UiApplication.Raise(new IdlingEventArgs());
            // A second Idling event with the same selection must not raise again; the count of two
            // below depends on it.
            host.UiApplication.Raise(new IdlingEventArgs());
            host.UiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());
            // Clearing the selection raises once more, with an empty set.
            host.UiApplication.Raise(new IdlingEventArgs());

            Assert.Equal(2, raised.Count);
            Assert.Equal(new[] { wall.Id }, raised[0]);
            Assert.Empty(raised[1]);
        }

        [Fact]
        public void HideTabsHidesTheChosenTabsExceptIgnoredOnesAndInFamiliesTheirTabs()
        {
            var host = new Host();
            var tabs = new[] { "Architecture", "Insert", "Modify", "Add-Ins" }.Select(id => new RibbonTab { Id = id }).ToList();
            // The ribbon is shared static state, so it is cleared to hold only these four tabs.
            ComponentManager.Ribbon.Tabs.Clear();
            tabs.ForEach(ComponentManager.Ribbon.Tabs.Add);
            var service = HideTabsService.Instance;
            service.Init(host.UiApplication);
            // Modify is saved too, yet the assertions expect it never hidden; Insert is not saved
            // and stays visible.
            service.Save(new List<string> { "Architecture", "Modify", "Add-Ins" });
            service.IsOn = true;

            var family = new Document("Family") { IsFamilyDocument = true };
            host.UiApplication.Raise(new ViewActivatedEventArgs(family));
            var inFamily = tabs.Select(t => t.IsVisible).ToArray();
            host.UiApplication.Raise(new ViewActivatedEventArgs(host.Document));
            var inProject = tabs.Select(t => t.IsVisible).ToArray();
            service.IsOn = false;
            service.HideTabs(host.Document);

            // In the family only Add-Ins is hidden, and in the project Architecture is hidden as
            // well; switching IsOn off and calling HideTabs shows all four again.
            Assert.Equal(new[] { true, true, true, false }, inFamily);
            Assert.Equal(new[] { false, true, true, false }, inProject);
            Assert.All(tabs, t => Assert.True(t.IsVisible));
            // The chosen tabs are stored as one comma-separated value in the user settings.
            Assert.Equal("Architecture,Modify,Add-Ins", UserConfigFile.GetValue("Revit", "TabsToHide"));
        }

        [Fact]
        public void BuiltInCommandsOfferTheCommandsThatFitTheWholeSelection()
        {
            var host = new Host();
            // group holds wall, rebar and innerGroup; wall hosts rebar and parent; nested is a
            // component of parent; inner sits in innerGroup.
            var group = host.Add(new Group());
            var wall = host.Add(new Wall { GroupId = group.Id });
            var rebar = host.Add(new Rebar { HostId = wall.Id, GroupId = group.Id });
            var parent = host.Add(new FamilyInstance { Host = wall });
            var nested = host.Add(new FamilyInstance { SuperComponent = parent });
            var innerGroup = host.Add(new Group { GroupId = group.Id });
            var inner = host.Add(new Wall { GroupId = innerGroup.Id });

            Assert.Equal(new[] { "SelectElementsInGroup" }, Rules(host, group));
            Assert.Equal(new[] { "SelectParentGroups", "SelectRebarsInHost" }, Rules(host, wall));
            Assert.Equal(new[] { "SelectHost", "SelectParentGroups" }, Rules(host, rebar));
            Assert.Equal(new[] { "SelectFamilyComponents", "SelectHost" }, Rules(host, parent));
            Assert.Equal(new[] { "SelectParentFamily" }, Rules(host, nested));
            // Wall and parent share no rule, so a mixed selection is expected to enable none.
            Assert.Empty(Rules(host, wall, parent));
            // The inner group's wall counts as a member but the inner group itself does not, as
            // the expected list shows.
            Assert.Equal(new[] { wall.Id, rebar.Id, inner.Id }, Call<IEnumerable<ElementId>>("GetMemberIds", group));
            Assert.Equal(new[] { nested.Id }, Call<IEnumerable<ElementId>>("GetComponents", parent));
            Assert.Equal(wall.Id, Call<ElementId>("GetHostId", parent));
        }

        [Fact]
        public void ReloadLinksReloadsTheTypesOfTheSelectedModelAndCadLinks()
        {
            var host = new Host();
            var modelLinkType = host.Add(new RevitLinkType { Loaded = false });
            var cadLinkType = host.Add(new CADLinkType { Loaded = false });
            var modelLink = host.Add(new RevitLinkInstance { TypeId = modelLinkType.Id });
            var cadLink = host.Add(new ImportInstance { IsLinked = true, TypeId = cadLinkType.Id });
            host.UiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { modelLink.Id, cadLink.Id });
            // The handler is expected to queue its work on this event, so the types are loaded
            // only after the Idling event below.
            RenbeRia.ModPlus.RevitEvent = new AutoSaverEvent();
            // The handler is a private nested type, created by Activator through its parameterless
            // constructor.
            var reload = typeof(BuiltInCommandsService).GetNestedType("ReloadLinkCommandHandler", BindingFlags.NonPublic);

            ((System.Windows.Input.ICommand)System.Activator.CreateInstance(reload)).Execute(null);
            host.UiApplication.Raise(new IdlingEventArgs());

            Assert.True(modelLinkType.Loaded);
            Assert.True(cadLinkType.Loaded);
        }

        /// <summary>
        /// The rules the service sets for a selection (read from its private rule set)
        /// </summary>
        private static string[] Rules(Host host, params Element[] selection)
        {
            // Runs the private static handler for the given ids, then reads the static Rules
            // object it leaves behind; every public property of that object must be bool or the
            // cast throws.
            var service = typeof(BuiltInCommandsService);
            service.GetMethod("OnSelectionChanged", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { host.Document, selection.Select(e => e.Id) });
            var rules = service.GetField("Rules", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Names of the properties that are true, sorted so the assertions do not depend on
            // declaration order.
            return rules.GetType().GetProperties().Where(p => (bool)p.GetValue(rules)).Select(p => p.Name).OrderBy(n => n).ToArray();
        }

        private static T Call<T>(string name, Element element)
        {
            var utils = typeof(BuiltInCommandsService).GetNestedType("Utils", BindingFlags.NonPublic);
            var result = utils.GetMethod(name).Invoke(null, new object[] { element });
            // A sequence is copied into a list before the cast, so T must be
            // IEnumerable<ElementId> for such results and the plain result type otherwise.
            return result is IEnumerable<ElementId> ids ? (T)(object)ids.ToList() : (T)result;
        }
    }

    /// <summary>
    /// The add-in's start on the host's stand-ins with a local licence server set. Run alone: the licence tests
    /// use the same licence-server settings and the autosave tests the same user settings.
    /// </summary>
    [CollectionDefinition(nameof(AppStartTests), DisableParallelization = true)]
    [Collection(nameof(AppStartTests))]
    public class AppStartTests
    {
        [Fact]
        public void StartAsksTheLocalLicenseServerForALicenceAndTakesNoneItRefuses()
        {
            // A free local port for the licence server the test starts; the server is disposed
            // when the test ends.
            var port = StandIn.FreePort();
            using var server = new LicenseStandIn(port);
            server.Start();
            Variables.IsLocalLicenseServerEnable = true;
            Variables.LocalLicenseServerIpAddress = "127.0.0.1";
            Variables.LocalLicenseServerPort = port;
            UserConfigFile.SetValue("Revit", "MoveBackupFiles", "False", false); // the autosave tests' folder is gone
            var app = new App();
            var application = new UIControlledApplication(new Autodesk.Revit.ApplicationServices.Application());
            try
            {
                Assert.Equal(Result.Succeeded, app.OnStartup(application));

                // The last request that reached the server starts with TAKE Revit, so startup
                // asked for a Revit licence.
                Assert.StartsWith("TAKE Revit ", server.LastRequest);
                // The test expects no client to be running afterwards.
                Assert.False(ClientStarter.IsClientWorking());
            }
            finally
            {
                // Shutdown and the reset of the licence-server settings run even when an assertion
                // fails.
                app.OnShutdown(application);
                Variables.IsLocalLicenseServerEnable = false;
                Variables.LocalLicenseServerIpAddress = string.Empty;
                Variables.LocalLicenseServerPort = null;
            }
        }
    }
}
