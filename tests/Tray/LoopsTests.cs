/*
 * Runs the tray program's update steps without windows, using answers registered on the update and
 * storage hosts through TrayTest's WriteJson and WriteBytes. The steps are the shared-library
 * update and the search for missed plugins. The class belongs to the StandIn collection, so it
 * shares the program folder with the other tests there and never runs alongside them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using rensaRen;
using rensaRen.Updaters;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using SupportedProducts;
using Xunit;

namespace Tests.Tray
{
    /// <summary>
    /// What the loops and the settings window run, where it runs without windows
    /// </summary>
    [Collection(nameof(StandIn))]
    public class LoopsTests : TrayTest
    {
        public LoopsTests(StandIn standIn)
            : base(standIn)
        {
        }

        [Fact]
        public async Task SharedLibrariesAreInstalledWhenTheServerListDiffers()
        {
            WriteJson($"{UpdateHost}/components/components", new[] { new ComponentDto { ComponentType = ComponentType.ExtGeneralFiles, Version = new Version(2, 0, 0, 0) } });
            WriteJson($"{UpdateHost}/extgeneraldata/fileinfos", new[] { new RemoteFileInfoDto { FileName = "mpShared.dll", Extension = ".dll" } });
            var library = Path.Combine(StandIn.Data, "build", "mpShared.dll");
            WriteLibrary(library, "2.0.0.0");
            // The package is a zip with the library under Extensions, as the storage host serves
            // it.
            WriteBytes($"{StorageHost}/ExtGeneralData/ExtGeneralFiles.mpif", Zip(("Extensions/mpShared.dll", library)));
            var installed = Path.Combine(UpdaterSettings.ExtensionsDirectory, "mpShared.dll");

            Assert.True(await UpdateExtGeneralFiles());
            Assert.True(File.Exists(installed));
            Assert.Equal(new Version(2, 0, 0, 0), VersionUtils.GetExtGeneralFilesVersion());

            // same version, nothing missing: no update
            Assert.False(await UpdateExtGeneralFiles());

            // a library of the list is missing: installed again
            File.Delete(installed);
            Assert.True(await UpdateExtGeneralFiles());
            Assert.True(File.Exists(installed));
        }

        [Fact]
        public void MissedPluginsAreThePublishedOnesNotInstalled()
        {
            // mpHave has a file for 2021, so it counts as installed; mpHidden is left out because
            // it is not published.
            WriteLibrary(Path.Combine(CurDir, "Functions", "Revit", "mpHave", "mpHave_2021.dll"), "1.0.0.0");
            var plugins = new List<PluginDto>
            {
                new PluginDto { Name = "mpHave", IsPublished = true, ProductFor = ProductFor.Revit, AvailProductExternalVersion = new List<string> { "2020", "2021" }, Version = new Version(1, 0, 0, 0) },
                new PluginDto { Name = "mpMissing", IsPublished = true, ProductFor = ProductFor.Revit, AvailProductExternalVersion = new List<string> { "2021" }, Version = new Version(1, 2, 0, 0) },
                new PluginDto { Name = "mpHidden", IsPublished = false, ProductFor = ProductFor.Renga, Version = new Version(1, 0, 0, 0) }
            };

            Assert.Equal(new[] { "mpMissing" }, System.Linq.Enumerable.Select(UpdaterHelpers.GetMissedPlugins(plugins), p => p.Name));
        }

        private static async Task<bool> UpdateExtGeneralFiles()
        {
            // Both clients are created for each update and disposed after it.
            using (var storage = StorageApiClient.CreateClient())
            using (var api = await UpdateApiClient.CreateClientAsync())
                return await new ExtFilesUpdate().UpdateExtGeneralFiles(api, storage);
        }
    }
}
