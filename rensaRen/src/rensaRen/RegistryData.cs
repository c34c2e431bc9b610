/*
 * Keeps each plugin's on/off state and a ribbon layout in the current user's registry, and matches
 * plugins against DLL files under the Functions folder of UpdaterSettings.CurDir. A plugin key
 * either holds an OnOff value itself or has one subkey per version, whose DLL is named
 * name_version.dll. The reading methods use Software\LanleTro\Plugins and fall back to
 * LanleTro\Functions only when that key is absent. SaveCuiFromXElement rewrites one layout under
 * Adaptation as nested group, function and stacked-panel keys. Each level stores a $-separated
 * Order value that keeps the XML order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

// ReSharper disable once InconsistentNaming
#pragma warning disable 1591

namespace rensaRen
{
    public static class RegistryData
    {

        public static List<string> GetLocalPlugins()
        {
            // Only bare file names are kept, taken from all subfolders. The Contains checks below
            // are exact and case-sensitive. GetFiles throws when the Functions folder does not
            // exist.
            var localPlugins = Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Functions"), "*.dll", SearchOption.AllDirectories).Select(Path.GetFileName).ToList();
            // The HashSet keeps the result free of duplicates.
            var keys = new HashSet<string>();
            // The key under Software\LanleTro is preferred. The LanleTro\Functions key is read
            // only when the first key is absent.
            var regKey = Registry.CurrentUser.OpenSubKey(@"Software\LanleTro\Plugins") ?? Registry.CurrentUser.OpenSubKey(@"LanleTro\Functions");
            // An empty list is returned when neither registry key exists.
            if (regKey == null) return keys.ToList();
            using (regKey)
            {
                foreach (var name in regKey.GetSubKeyNames())
                {
                    using var plKey = regKey.OpenSubKey(name);
                    if (plKey == null) continue;
                    var plKeyVersionKeys = plKey.GetSubKeyNames();
                    // A plugin with version subkeys yields one entry per version whose DLL exists.
                    // For example, Foo with subkey 2.1 is listed as "Foo$2.1" when Foo_2.1.dll is
                    // present. Without subkeys, the entry is just "Foo", provided Foo.dll is
                    // present.
                    if (plKeyVersionKeys.Any())
                    {
                        foreach (var pluginVersionKey in plKeyVersionKeys)
                        {
                            using var vk = plKey.OpenSubKey(pluginVersionKey);
                            // Version subkeys that cannot be opened are skipped without affecting
                            // the others.
                            if (vk == null) continue;
                            var pluginKey = name + "$" + pluginVersionKey;
                            if (localPlugins.Contains(name + "_" + pluginVersionKey + ".dll"))
                                keys.Add(pluginKey);
                        }
                    }
                    else
                    {
                        if (localPlugins.Contains(name + ".dll"))
                            keys.Add(name);
                    }
                }
            }

            return keys.ToList();
        }


        public static void SavePluginData(string pluginName, string availProductExternalVersion, string onOff)
        {
            // CreateSubKey opens the key or creates it. The null-conditional calls below make a
            // null key at any level skip the write without throwing.
            var subKey = Registry.CurrentUser.CreateSubKey(@"Software\LanleTro");
            using (subKey)
            {
                var plugins = subKey?.CreateSubKey("Plugins");
                using (plugins)
                {
                    var plKey = plugins?.CreateSubKey(pluginName);
                    using (plKey)
                    {
                        // With a version, OnOff goes under Plugins\name\version; without one, it
                        // goes on the plugin key itself. A null onOff is stored as an empty
                        // string.
                        if (!string.IsNullOrEmpty(availProductExternalVersion))
                        {
                            var plVersionKey = plKey?.CreateSubKey(availProductExternalVersion);
                            using (plVersionKey)
                            {
                                plVersionKey?.SetValue("OnOff", onOff ?? string.Empty, RegistryValueKind.String);
                            }
                        }
                        else
                        {
                            plKey?.SetValue("OnOff", onOff ?? string.Empty, RegistryValueKind.String);
                        }
                    }
                }
            }
        }

        public static bool PluginAnyFileExistAndOn(string name)
        {
            // This reads the same two registry locations as GetLocalPlugins, in the same order of
            // preference.
            var key = Registry.CurrentUser.OpenSubKey(@"Software\LanleTro\Plugins\" + name) ?? 
                      Registry.CurrentUser.OpenSubKey(@"LanleTro\Functions\" + name);
            if (key != null)
            {
                using (key)
                {
                    var versionSubKeysNames = key.GetSubKeyNames();
                    if (versionSubKeysNames.Length > 0)
                    {
                        foreach (var versionSubKeysName in versionSubKeysNames)
                        {
                            string onOffString;
                            using (var versionKey = key.OpenSubKey(versionSubKeysName))
                                onOffString = versionKey?.GetValue("OnOff") as string;
                            // A version counts as on when its OnOff is non-empty, is not "False"
                            // and its DLL exists. Text that does not parse as a boolean also
                            // counts as on, so "1" is on and "False" is off. The first matching
                            // version ends the search.
                            if (!string.IsNullOrEmpty(onOffString) &&
                                HasPluginFile(name + "_" + versionSubKeysName + ".dll") &&
                                (!bool.TryParse(onOffString, out var b) || b))
                                return true;
                        }
                    }
                    else
                    {
                        var onOffString = key.GetValue("OnOff") as string;
                        // An empty or missing OnOff on an unversioned plugin means off.
                        if (string.IsNullOrEmpty(onOffString)) return false;
                        if (HasPluginFile(name + ".dll") && (!bool.TryParse(onOffString, out var b) || b))
                            return true;
                    }
                }
            }

            return false;
        }

        public static void SaveCuiFromXElement(string cuiName, XElement cuiXElement)
        {
            var subKey = Registry.CurrentUser.CreateSubKey(@"Software\LanleTro");
            using (subKey)
            {
                var adaptation = subKey?.CreateSubKey("Adaptation");
                using (adaptation)
                {
                    // The old layout is deleted first so that groups or functions absent from the
                    // new XML do not remain. With false as the second argument, no exception is
                    // thrown when the key is absent.
                    adaptation?.DeleteSubKeyTree(cuiName, false);
                    var cui = adaptation?.CreateSubKey(cuiName);
                    using (cui)
                    {
                        // Order
                        var cuiOrder = string.Empty;
                        // This pass applies the same filter as the group pass below, so Order
                        // names exactly the group keys that get written. For example, groups A, an
                        // empty B and C give "A$C".
                        foreach (var element in cuiXElement.Elements("Group"))
                        {
                            var groupName = element.Attribute("GroupName")?.Value;
                            if (element.HasElements && !string.IsNullOrEmpty(groupName))
                                cuiOrder += groupName + "$";
                        }

                        // TrimEnd drops the trailing separator, and an empty layout stores an
                        // empty string.
                        cui?.SetValue("Order", cuiOrder.TrimEnd('$'));

                        // Groups
                        foreach (var element in cuiXElement.Elements("Group"))
                        {
                            var groupName = element.Attribute("GroupName")?.Value;
                            // Groups without a SwitchableMenu attribute are stored as "General".
                            var switchableMenu = element.Attribute("SwitchableMenu")?.Value ?? "General";
                            if (element.HasElements && !string.IsNullOrEmpty(groupName))
                            {
                                // Group
                                var groupKey = cui?.CreateSubKey(groupName);
                                using (groupKey)
                                {
                                    var order = string.Empty;
                                    // Stacked panels get synthetic names per group, starting from
                                    // 0.
                                    var stkPanelCount = 0;
                                    foreach (var gElement in element.Elements())
                                    {
                                        if (gElement.Name == "Function")
                                        {
                                            var name = gElement.Attribute("Name")?.Value;
                                            var wh = gElement.Attribute("WH")?.Value;
                                            // A Function without both Name and WH is skipped and
                                            // left out of the group's Order.
                                            if (!string.IsNullOrEmpty(name) && 
                                                !string.IsNullOrEmpty(wh))
                                            {
                                                order += name + "$";
                                                // function
                                                var functionKey = groupKey?.CreateSubKey(name);
                                                using (functionKey)
                                                {
                                                    // Sub-function Order is written only when the
                                                    // function element has children; WH is written in
                                                    // every case.
                                                    if (gElement.HasElements)
                                                    {
                                                        var subFunctionOrder = string.Empty;
                                                        foreach (var subFunction in gElement.Elements("SubFunction"))
                                                        {
                                                            var sfName = subFunction.Attribute("Name")?.Value;
                                                            if (!string.IsNullOrEmpty(sfName))
                                                            {
                                                                subFunctionOrder += sfName + "$";
                                                                // Each sub-function is stored as an empty key, so
                                                                // the handle is disposed at once.
                                                                functionKey?.CreateSubKey(sfName)?.Dispose();
                                                            }
                                                        }

                                                        functionKey?.SetValue(
                                                            "Order",
                                                            subFunctionOrder.TrimEnd('$'));
                                                    }

                                                    functionKey?.SetValue("WH", wh, RegistryValueKind.String);
                                                }
                                            }
                                        }
                                        else if (gElement.Name == "StackedPanel")
                                        {
                                            // Empty StackedPanel elements are skipped and do not
                                            // use up a number, so the non-empty ones are numbered
                                            // StkPanel_0, StkPanel_1 and so on.
                                            if (gElement.HasElements)
                                            {
                                                var skName = $"StkPanel_{stkPanelCount}";
                                                stkPanelCount++;
                                                order += skName + "$";
                                                // StackedPanel
                                                var stkpKey = groupKey?.CreateSubKey(skName);
                                                using (stkpKey)
                                                {
                                                    var stkpOrder = string.Empty;
                                                    foreach (var sfElement in gElement.Elements("Function"))
                                                    {
                                                        var name = sfElement.Attribute("Name")?.Value;
                                                        if (!string.IsNullOrEmpty(name))
                                                        {
                                                            stkpOrder += name + "$";
                                                            // Functions inside a stacked panel are stored as
                                                            // empty keys; no WH is kept for them.
                                                            stkpKey?.CreateSubKey(name)?.Dispose();
                                                        }
                                                    }

                                                    stkpKey?.SetValue("Order", stkpOrder.TrimEnd('$'));
                                                }
                                            }
                                        }
                                    }

                                    // The group's Order mixes function names and panel names in
                                    // XML order, for example "Draw$StkPanel_0$Erase".
                                    groupKey?.SetValue("Order", order.TrimEnd('$'));
                                    groupKey?.SetValue("SwitchableMenu", switchableMenu);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The file name must match whole, so "a.dll" does not match "xa.dll". The Functions folder
        /// is scanned recursively on every call.
        /// </summary>
        private static bool HasPluginFile(string fileName)
        {
            var files =
                Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Functions"), fileName,
                    SearchOption.AllDirectories);
            return files.Any();
        }
    }
}
