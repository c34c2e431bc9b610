/*
 * Checks the configurator's MainViewModel against plugin files and registry records that each test
 * creates for itself. The constructor notes whether the Plugins key already existed and points
 * UpdaterSettings.CurDir at a new temporary folder. AddPlugin then writes a DLL under Functions
 * and, unless told not to, a record through RegistryData.SavePluginData. Every plugin name carries
 * this instance's random prefix. That lets Dispose delete only its own subkeys, restore CurDir and
 * the remembered menu product, and remove only the keys the test created and left empty.
 */
using System;
using System.IO;
using System.Linq;
using LanleTroAPI.Enums;
using Microsoft.Win32;
using mpConfig.ViewModels;
using rensaRen;
using rensaRen.Utils;
using Xunit;

namespace Tests.Config
{
    /// <summary>
    /// The configurator's view model on a program folder of its own: plugin files written by the
    /// test, plugin records in the registry (removed after); in the stand-in's collection, as the tray
    /// program's tests, because they all set the program folder (UpdaterSettings.CurDir)
    /// </summary>
    [Collection(nameof(StandIn))]
    public sealed class ConfiguratorTests : IDisposable
    {
        private const string PluginsKey = @"Software\LanleTro\Plugins";
        private readonly string _curDir = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read in a field initializer, so before the constructor replaces CurDir; Dispose puts it
        /// back for the other tests of the collection.
        /// </summary>
        private readonly string _oldCurDir = UpdaterSettings.CurDir;
        private readonly string _oldProductForMenu = RegistryUtils.GetValue("AutodeskProductForMenu");
        /// <summary>
        /// Dispose removes the Plugins key and its parent only when this is false, so keys that
        /// existed before the test are kept even if they end up empty.
        /// </summary>
        private readonly bool _hadPluginsKey;
        // Mono's registry gives subkey names in lower case, so the plugin names are lower case
        private readonly string _prefix = "mptest" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ConfiguratorTests()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(PluginsKey))
                _hadPluginsKey = key != null;
            UpdaterSettings.CurDir = _curDir;
        }

        [Fact]
        public void PluginsOfTheSelectedProductAreListedAndFiltered()
        {
            // Two Revit plugins with records switched on and off, one plugin of another product,
            // and one Revit file without a record, which the list is expected to leave out.
            AddPlugin("Revit", "grids", "2021", "True");
            AddPlugin("Revit", "sheets", "2021", "False");
            AddPlugin("AutoCAD", "lines", "2021", "True");
            AddPlugin("Revit", "norecord", "2021", null);

            var vm = new MainViewModel { SelectedProduct = SupportedProduct.Revit };
            Assert.Equal(new[] { _prefix + "grids", _prefix + "sheets" }, vm.Plugins.Select(p => p.Name));
            Assert.Equal(new[] { true, false }, vm.Plugins.Select(p => p.IsOn));
            // AddPlugin puts 2021 both in the file name and in the record, so this holds whichever
            // of the two the view model reads.
            Assert.All(vm.Plugins, p => Assert.Equal("2021", p.ExternalVersion));

            // The padded text still matches, so the filter is expected to trim it; the shared
            // prefix is never searched for, as it would match every plugin.
            vm.SearchText = " sheets ";
            Assert.Equal(new[] { _prefix + "sheets" }, vm.Plugins.Select(p => p.Name));
            vm.SearchText = "nothing like it";
            Assert.Empty(vm.Plugins);

            // The search is cleared first so that only the product decides the list; a leftover
            // filter would hide the lines plugin.
            vm.SearchText = string.Empty;
            vm.SelectedProduct = SupportedProduct.AutoCAD;
            Assert.Equal(new[] { _prefix + "lines" }, vm.Plugins.Select(p => p.Name));
        }

        [Fact]
        public void SwitchingAPluginIsSavedInItsRecord()
        {
            AddPlugin("Renga", "walls", null, "True");
            var plugin = new MainViewModel { SelectedProduct = SupportedProduct.Renga }.Plugins.Single();
            Assert.True(RegistryData.PluginAnyFileExistAndOn(plugin.Name));

            // The change is expected to reach the registry at once: the raw record, RegistryData
            // and a newly built view model all read it.
            plugin.IsOn = false;
            Assert.Equal("False", ReadOnOff(plugin.Name));
            Assert.False(RegistryData.PluginAnyFileExistAndOn(plugin.Name));
            Assert.False(new MainViewModel { SelectedProduct = SupportedProduct.Renga }.Plugins.Single().IsOn);

            plugin.IsOn = true;
            Assert.True(RegistryData.PluginAnyFileExistAndOn(plugin.Name));
        }

        [Fact]
        public void ProductOfTheMenuIsRemembered()
        {
            var vm = new MainViewModel { AutodeskProductForMenu = SupportedProduct.Revit };
            Assert.Equal("Revit", RegistryUtils.GetValue("AutodeskProductForMenu"));
            Assert.True(Enum.TryParse(RegistryUtils.GetValue("AutodeskProductForMenu"), out SupportedProduct remembered));
            Assert.Equal(vm.AutodeskProductForMenu, remembered);
        }

        public void Dispose()
        {
            UpdaterSettings.CurDir = _oldCurDir;
            RegistryUtils.SetValue("AutodeskProductForMenu", _oldProductForMenu);
            using (var key = Registry.CurrentUser.OpenSubKey(PluginsKey, true))
            {
                // key is null when the Plugins key is missing, and the empty sequence then skips
                // the loop; only subkeys with this instance's prefix are deleted.
                foreach (var name in key?.GetSubKeyNames().Where(n => n.StartsWith(_prefix)) ?? Enumerable.Empty<string>())
                    key.DeleteSubKeyTree(name);
            }

            // The keys the test created are removed when nothing else is in them
            if (!_hadPluginsKey)
            {
                // The inner key comes first, so that once it is gone its parent can be found empty
                // as well.
                foreach (var path in new[] { PluginsKey, @"Software\LanleTro" })
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(path))
                    {
                        // A missing key gives null, which never equals 0, so nothing is deleted;
                        // passing false lets DeleteSubKey pass over a key that is already gone.
                        if (key?.SubKeyCount == 0 && key.ValueCount == 0)
                            Registry.CurrentUser.DeleteSubKey(path, false);
                    }
                }
            }

            // Only AddPlugin's CreateDirectory makes this folder, so a test that writes no plugin
            // leaves nothing to delete.
            if (Directory.Exists(_curDir))
                Directory.Delete(_curDir, true);
        }

        /// <summary>
        /// A plugin file in the product's folder of Functions and, unless onOff is null, its record
        /// </summary>
        private void AddPlugin(string product, string name, string version, string onOff)
        {
            name = _prefix + name;
            var folder = Path.Combine(_curDir, "Functions", product, name);
            Directory.CreateDirectory(folder);
            // grids with version 2021 gives <prefix>grids_2021.dll, and walls without a version
            // gives <prefix>walls.dll; the file is written empty.
            File.WriteAllText(Path.Combine(folder, version == null ? name + ".dll" : $"{name}_{version}.dll"), string.Empty);
            if (onOff != null)
                RegistryData.SavePluginData(name, version, onOff);
        }

        private static string ReadOnOff(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(PluginsKey + "\\" + name))
                return key?.GetValue("OnOff") as string;
        }
    }
}
