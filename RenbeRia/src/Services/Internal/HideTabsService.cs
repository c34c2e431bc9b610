/*
 * Shows or hides Revit ribbon tabs based on a user-chosen list of tab ids, which is stored as a
 * comma-separated setting. A single lazily created instance holds the UIApplication passed to
 * Init. Setting IsOn saves the flag and subscribes or unsubscribes the ViewActivated handler, so
 * Init must run before IsOn is set. When a view is activated in a document other than the last one
 * processed, HideTabs walks the ribbon tabs and sets each eligible tab's visibility from the list.
 * Load reads the list once and caches it, and Save replaces the cache and writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using LanleTroAPI;

namespace RenbeRia.Services.Internal
{
    internal class HideTabsService
    {
        private static HideTabsService _instance;
        private UIApplication _uiApplication;
        private List<string> _toHide;

        /// <summary>
        /// HideTabs never touches these tab ids, and CanProcessed also excludes any id containing
        /// "family" in any letter case.
        /// </summary>
        private readonly string[] _ignore = 
        {
            "ModPlus", 
            "Modify", 
            "Second_Modify", 
            "InPlaceModelFamilyTab", 
            "InPlaceMassFamilyTab",
            "InPlaceZoneFamilyTab",
            "FamilyEditorTab"
        };

        /// <summary>
        /// In a family document these tabs are skipped entirely, so HideTabs leaves their
        /// visibility unchanged instead of applying the hide list.
        /// </summary>
        private readonly string[] _hideInFamilies =
        {
            "Architecture",
            "Structure",
            "Steel",
            "thePrecastTab", 
            "Systems",
            "Insert",
            "Annotate",
            "Analyze",
            "MassingSite",
            "Collaborate",
            "View",
            "Manage"
        };
        private bool _isOn;
        /// <summary>
        /// Holds the hash code of the document last processed, with -1 meaning none yet, so the
        /// first activated document normally triggers HideTabs.
        /// </summary>
        private int _currentDocHash = -1;

        private HideTabsService()
        {
            // If the setting is missing or can't be parsed, the feature starts off.
            _isOn = bool.TryParse(UserConfigFile.GetValue("Revit", "HideTabs"), out var result) && result;
        }

        public static HideTabsService Instance => _instance ?? (_instance = new HideTabsService());

        public bool IsOn
        {
            get => _isOn;
            set
            {
                _isOn = value;
                UserConfigFile.SetValue("Revit", "HideTabs", value.ToString(), true);
                if (value)
                    _uiApplication.ViewActivated += UiApplicationOnViewActivated;
                else
                    _uiApplication.ViewActivated -= UiApplicationOnViewActivated;
            }
        }

        public void Init(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            if (IsOn)
                _uiApplication.ViewActivated += UiApplicationOnViewActivated;
        }

        public void HideTabs(Document doc, bool throwException = false)
        {
            try
            {
                var tabsToHide = Load().ToList();
                var rb = ComponentManager.Ribbon;
                foreach (var ribbonTab in rb.Tabs)
                {
                    if (doc != null && doc.IsFamilyDocument && _hideInFamilies.Contains(ribbonTab.Id))
                        continue;

                    if (CanProcessed(ribbonTab))
                        ribbonTab.IsVisible = !IsOn || !tabsToHide.Contains(ribbonTab.Id);
                }
            }
            catch
            {
                // Errors are swallowed unless the caller passes throwException to have them
                // rethrown.
                if (throwException)
                    throw;
            }
        }

        public List<string> Load()
        {
            if (_toHide == null)
            {
                _toHide = new List<string>();
                var v = UserConfigFile.GetValue("Revit", "TabsToHide");
                // Empty segments are dropped, so "A,,B" yields the two ids A and B.
                foreach (var s in v.Split(','))
                {
                    if (!string.IsNullOrEmpty(s))
                        _toHide.Add(s);
                }
            }

            return _toHide;
        }

        public void Save(List<string> tabsToHide)
        {
            // Copies the caller's list, so later changes to that list don't alter the cache.
            _toHide = new List<string>(tabsToHide.Count);
            _toHide.AddRange(tabsToHide);
            UserConfigFile.SetValue("Revit", "TabsToHide", string.Join(",", tabsToHide), true);
        }

        public bool CanProcessed(RibbonTab ribbonTab)
        {
            return ribbonTab != null
                   && ribbonTab.Id != null
                   && !_ignore.Contains(ribbonTab.Id)
                   && !ribbonTab.Id.ToLower().Contains("family");
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (e.Document == null)
                return;
            // Only a change of document triggers HideTabs; switching views within the same
            // document does nothing.
            var hash = e.Document.GetHashCode();
            if (_currentDocHash != hash)
            {
                HideTabs(e.Document);
                _currentDocHash = hash;
            }
        }
    }
}
