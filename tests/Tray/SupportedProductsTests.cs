/*
 * Tests finding a product from a per-user uninstall record and writing the Revit add-in manifest.
 * Each test gets a new temporary extensions folder, set on the static
 * SupportProductInteraction.ExtensionsDirectory. The constructor creates that folder, and Dispose
 * deletes it along with the registry record.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using SupportedProducts.Products;
using Xunit;

namespace Tests.Tray
{
    [Collection(nameof(StandIn))]
    public class SupportedProductsTests : IDisposable
    {
        /// <summary>
        /// The record is under the current user, and Dispose removes it with throwOnMissingSubKey
        /// false, so tests that never create it still clean up without error.
        /// </summary>
        private const string Record = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\TestRevit2021";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "products-" + Guid.NewGuid().ToString("N"));

        public SupportedProductsTests()
        {
            Directory.CreateDirectory(_folder);
            // This is a static setting that each test replaces; sharing the StandIn collection
            // keeps these tests from running at the same time.
            SupportProductInteraction.ExtensionsDirectory = _folder;
        }

        [Fact]
        public void RevitIsFoundFromItsUninstallRecord()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Record))
                key.SetValue("DisplayName", "Autodesk Revit 2021");

            var revit = new ProductStorage().Revit.Single(p => p.ExternalVersion == "2021");
            Assert.Equal("Autodesk Revit 2021", revit.DisplayName);
        }

        [Fact]
        public void RevitManifestStartsTheLibraryOnlyWhenItIsThere()
        {
            var addins = Path.Combine(_folder, "Addins");
            // No version library is in the folder yet, so attaching fails.
            Assert.False(ProductHelpers.TryAttachLanleTroToRevit(addins, "2021"));

            // An empty file with the version's name is enough to make attaching succeed.
            File.WriteAllText(Path.Combine(_folder, "RenbeRia_2021.dll"), string.Empty);
            Assert.True(ProductHelpers.TryAttachLanleTroToRevit(addins, "2021"));

            // The manifest written into addins names the library by its full path and names the
            // application class.
            var addIn = XElement.Load(Path.Combine(addins, ProductHelpers.RevitAddinFileName)).Element("AddIn");
            Assert.Equal(Path.Combine(_folder, "RenbeRia_2021.dll"), addIn.Element("Assembly").Value);
            Assert.Equal(ProductHelpers.RevitApplicationClassName, addIn.Element("FullClassName").Value);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Record, false);
            Directory.Delete(_folder, true);
        }
    }
}
