using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using rensaRen;
using rensaRen.Updaters;
using rensaRen.Updaters.UpdateItems;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using SupportedProducts.Products;
using Xunit;

namespace Tests.Tray
{
    /// <summary>
    /// The steps of Updater.CheckAndUpdateAll on the stand-in server. The method itself, and UpdatesInstaller's
    /// Download and Install, touch the progress window (WPF, not loadable under Mono): the members they call are
    /// called here in their order.
    /// </summary>
    [Collection(nameof(StandIn))]
    public class UpdateFlowTests : TrayTest
    {
        public UpdateFlowTests(StandIn standIn)
            : base(standIn)
        {
        }

        [Fact]
        public async Task UpdateCheckFindsTheNewerPluginAndNotTheEqualOne()
        {
            WriteLibrary(Path.Combine(CurDir, "Functions", "AutoCAD", "mpOlder", "mpOlder_2021.dll"), "1.0.0.0");
            WriteLibrary(Path.Combine(CurDir, "Functions", "AutoCAD", "mpSame", "mpSame_2021.dll"), "2.0.0.0");
            WriteFunctions(Plugin("mpOlder", "1.1.0.0"), Plugin("mpSame", "2.0.0.0"));

            var items = new PluginsUpdateChecker(await GetRemotePlugins(), new UpdateMessage(new ProductStorage())).CheckForUpdates();

            var item = Assert.IsType<PluginUpdateItem>(Assert.Single(items));
            Assert.Equal("mpOlder", item.Name);
            Assert.Equal("2021", item.AvailProductExternalVersion);
            // The name follows plugin_productVersion_pluginVersion.mpif, giving
            // mpOlder_2021_1.1.0.0.mpif here.
            Assert.Equal("mpOlder_2021_1.1.0.0.mpif", item.InstallationFileName);
        }

        [Fact]
        public async Task DownloadAndInstallPutThePluginInPlaceAndRecordIt()
        {
            // Mono's registry keeps key names in lower case (Windows keeps their case), and the record is matched
            // with the file name as written: the plugin's name is lower case here
            var plugin = Path.Combine(CurDir, "Functions", "AutoCAD", "mpolder", "mpolder_2021.dll");
            WriteLibrary(plugin, "1.0.0.0");
            WriteFunctions(Plugin("mpolder", "1.1.0.0"));
            var source = Path.Combine(StandIn.Data, "build", "mpolder_2021.dll");
            WriteLibrary(source, "1.1.0.0");
            WriteBytes($"{StorageHost}/Plugins/AutoCAD/mpolder/mpolder_2021_1.1.0.0.mpif", Zip(("Functions/AutoCAD/mpolder/mpolder_2021.dll", source)));
            var item = (PluginUpdateItem)new PluginsUpdateChecker(await GetRemotePlugins(), new UpdateMessage(new ProductStorage())).CheckForUpdates().Single();

            // UpdatesInstaller.Download: into a new folder of the installation folder
            var mpif = Path.Combine(UpdaterSettings.GetRandomInstallationDirectory(), item.InstallationFileName);
            // The using blocks close the file before InstallMpif opens it.
            using (var storage = StorageApiClient.CreateClient())
            using (var stream = await storage.DownloadPluginMpif(item.ProductFor, item.AvailProductExternalVersion, item.Name, item.Version))
            using (var file = File.Create(mpif))
                await stream.CopyToAsync(file);

            // UpdatesInstaller.Install: the archive into CurDir, the plugin file found, the plugin recorded
            Assert.True(await UpdaterHelpers.InstallMpif(new List<string> { mpif }));
            // GetPluginFile must turn name, product version and product back into the same path
            // that was installed.
            Assert.Equal(plugin, UpdatesInstaller.GetPluginFile(item.Name, item.AvailProductExternalVersion, item.ProductFor));
            Assert.Equal("1.1.0.0", FileVersion(plugin));
            // The test calls SavePluginData itself, as Install would; GetLocalPlugins then lists
            // the plugin as name$productVersion.
            RegistryData.SavePluginData(item.Name, item.AvailProductExternalVersion, bool.TrueString);
            Assert.Contains("mpolder$2021", RegistryData.GetLocalPlugins());
            Assert.True(RegistryData.PluginAnyFileExistAndOn("mpolder"));
        }

        [Fact]
        public async Task ComponentsAreCheckedDownloadedAndInstalled()
        {
            // The remote AutoUpdater version equals the running assembly's version, so
            // ModuleChecker finds nothing newer.
            var version = typeof(UpdaterHelpers).Assembly.GetName().Version;
            WriteJson($"{UpdateHost}/components/components", new[]
            {
                new ComponentDto { ComponentType = ComponentType.AutoUpdater, Version = version },
                new ComponentDto { ComponentType = ComponentType.Configurator, Version = new Version(3, 0, 0, 0) }
            });
            var configurator = Path.Combine(StandIn.Data, "build", "mpConfig.exe");
            WriteLibrary(configurator, "3.0.0.0");
            // mpConfig.exe sits at the archive root, so it unpacks directly into CurDir.
            WriteBytes($"{StorageHost}/Configurator/Configurator_3.0.0.0.mpif", Zip(("mpConfig.exe", configurator)));
            // One remote plugin that no installed host program can take.
            WriteFunctions(Plugin("mpNew", "1.0.0.0"));
            // CoreUpdateChecker adds a KeyError here for each component it cannot read, while
            // still returning the items it could check.
            var errors = new List<KeyError>();
            var message = new UpdateMessage(new ProductStorage());

            List<ComponentDto> components;
            List<PluginDto> plugins;
            using (var api = await UpdateApiClient.CreateClientAsync())
            {
                components = await api.GetAllComponents();
                plugins = await api.GetAllFunctions();
            }

            // the program's own version is the remote one: nothing to update
            Assert.Empty(new ModuleChecker(components).CheckForUpdates());
            // no host program is installed here: no new plugin is offered
            Assert.Empty(new NewPluginsChecker(plugins, new ProductStorage(), message).CheckForUpdates());
            // the configurator is missing; the other components aren't on the server
            var item = Assert.IsType<AppUpdateItem>(Assert.Single(new CoreUpdateChecker(errors, components, message).CheckForUpdates()));
            Assert.Equal("Configurator_3.0.0.0.mpif", item.InstallationFileName);
            Assert.Contains(KeyError.ErrorReadingFileOnSite, errors);

            var mpif = Path.Combine(UpdaterSettings.GetRandomInstallationDirectory(), item.InstallationFileName);
            using (var storage = StorageApiClient.CreateClient())
            using (var stream = await storage.DownloadComponentMpif(item.InstallationFileName))
            using (var file = File.Create(mpif))
                await stream.CopyToAsync(file);
            // Here InstallMpif gets true as its second argument; in the traversal test below, the
            // same call returns true where the default call returns false.
            Assert.True(await UpdaterHelpers.InstallMpif(new List<string> { mpif }, true));

            Assert.Equal("3.0.0.0", FileVersion(Path.Combine(CurDir, "mpConfig.exe")));
            Assert.Empty(new CoreUpdateChecker(new List<KeyError>(), components, message).CheckForUpdates());
        }

        [Fact]
        public async Task InstallKeepsAFileWithAHigherVersion()
        {
            var installed = Path.Combine(CurDir, "Extensions", "mpShared.dll");
            WriteLibrary(installed, "2.0.0.0");
            var older = Path.Combine(StandIn.Data, "build", "mpShared.dll");
            WriteLibrary(older, "1.5.0.0");
            var mpif = Path.Combine(UpdaterSettings.GetRandomInstallationDirectory(), "ExtDlls.mpif");
            File.WriteAllBytes(mpif, Zip(("Extensions/mpShared.dll", older)));

            Assert.True(await UpdaterHelpers.InstallMpif(new[] { mpif }));

            Assert.Equal("2.0.0.0", FileVersion(installed));
        }

        [Fact]
        public async Task AnEntryLeavingTheFolderIsNotWritten()
        {
            var source = Path.Combine(StandIn.Data, "build", "evil.dll");
            WriteLibrary(source, "1.0.0.0");
            var mpif = Path.Combine(UpdaterSettings.GetRandomInstallationDirectory(), "evil.mpif");
            // One entry goes up directly and one goes up after entering Functions; both resolve to
            // the parent of CurDir.
            File.WriteAllBytes(mpif, Zip(("../evil.dll", source), ("Functions/../../evil2.dll", source)));
            var parent = Path.GetDirectoryName(CurDir);

            // With the default call, the archive reports failure; with true it reports success.
            // Either way, neither file may be written.
            Assert.False(await UpdaterHelpers.InstallMpif(new[] { mpif }));
            Assert.True(await UpdaterHelpers.InstallMpif(new[] { mpif }, true));

            Assert.False(File.Exists(Path.Combine(parent, "evil.dll")));
            Assert.False(File.Exists(Path.Combine(parent, "evil2.dll")));
            // No dll was written anywhere under CurDir either.
            Assert.Empty(Directory.GetFiles(CurDir, "*.dll", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task SelfUpdateEndsWithTheNewProgramInPlaceAndStartedAgain()
        {
            var version = typeof(UpdaterHelpers).Assembly.GetName().Version;
            var remote = new Version(version.Major, version.Minor + 1, 0, 0);
            var started = Path.Combine(StandIn.Data, "build", "started.txt");
            var program = Path.Combine(StandIn.Data, "build", "rensaRen.exe");
            WriteProgram(program, started);
            WriteBytes($"{StorageHost}/AutoUpdater/AutoUpdater_{remote}.mpif", Zip(("rensaRen.exe", program)));
            var components = new List<ComponentDto> { new ComponentDto { ComponentType = ComponentType.AutoUpdater, Version = remote } };
            var item = (UpdaterUpdateItem)new ModuleChecker(components).CheckForUpdates().Single();
            // A fresh token source is set on the static property before Install runs.
            UpdaterHelpers.CancellationTokenSource = new CancellationTokenSource();

            // the helper that ModuleInstaller writes out and starts ends with the new program started again
            using (var storage = StorageApiClient.CreateClient())
                await new ModuleInstaller().Install(storage, item);

            // The new program starts from the helper after Install returns, so its marker file is
            // polled.
            Assert.True(WaitFor(() => File.Exists(started)));
            // Byte-for-byte equality shows that the archived executable replaced the one in
            // CurDir; updMsg.txt is also left there.
            Assert.Equal(File.ReadAllBytes(program), File.ReadAllBytes(Path.Combine(CurDir, "rensaRen.exe")));
            Assert.True(File.Exists(Path.Combine(CurDir, "updMsg.txt")));
        }

        /// <summary>
        /// A program that, started, writes the given file
        /// </summary>
        private static void WriteProgram(string path, string writes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The GUID suffix keeps each emitted assembly's name unique within the test process.
            var name = new AssemblyName(Path.GetFileNameWithoutExtension(path) + "_" + Guid.NewGuid().ToString("N"));
            // Save access lets the builder write to disk in the target's folder; the module and
            // saved file names equal the target file name, so the executable lands exactly at
            // path.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.GetDirectoryName(path));
            var type = assembly.DefineDynamicModule(Path.GetFileName(path), Path.GetFileName(path)).DefineType("Program", TypeAttributes.Public);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            var il = main.GetILGenerator();
            // Main's body is File.WriteAllText(writes, ""): push both strings, call, return.
            il.Emit(OpCodes.Ldstr, writes);
            il.Emit(OpCodes.Ldstr, string.Empty);
            il.Emit(OpCodes.Call, typeof(File).GetMethod(nameof(File.WriteAllText), new[] { typeof(string), typeof(string) }));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            // Marking Main as a console application entry point makes the saved file a runnable
            // executable.
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(Path.GetFileName(path));
        }

        /// <summary>
        /// A published plugin for AutoCAD, available only for product version 2021, which matches
        /// the _2021 library names used in the tests.
        /// </summary>
        private static PluginDto Plugin(string name, string version) => new PluginDto
        {
            Name = name,
            IsPublished = true,
            ProductFor = ProductFor.AutoCAD,
            AvailProductExternalVersion = new List<string> { "2021" },
            Version = new Version(version)
        };

        private void WriteFunctions(params PluginDto[] plugins) => WriteJson($"{UpdateHost}/components/functions", plugins);

        /// <summary>
        /// Reads the functions list back through the API client, the same source the checkers are
        /// given in the update flow.
        /// </summary>
        private static async Task<List<PluginDto>> GetRemotePlugins()
        {
            using (var api = await UpdateApiClient.CreateClientAsync())
                return await api.GetAllFunctions();
        }
    }
}
