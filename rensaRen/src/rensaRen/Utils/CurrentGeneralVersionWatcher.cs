/*
 * Keeps UpdaterSettings.CurrentGeneralVersion in step with what is installed. StartWatch computes
 * it once, then watches the program folder and its subfolders. It recomputes whenever a DLL, or
 * any executable other than the cleaner, is created or deleted. The value is derived from the
 * remote plugin list, fetched once and cached in UpdaterSettings, together with the plugins found
 * missing locally; any failure sets it to "Error".
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using rensaRen.Updaters;
using rensaRen.Web;

namespace rensaRen.Utils
{
    internal static class CurrentGeneralVersionWatcher
    {
        private static FileSystemWatcher _watcher;

        /// <summary>
        /// As async void, this can't be awaited by the caller. The watcher is created only after
        /// the first calculation finishes.
        /// </summary>
        public static async void StartWatch()
        {
            await CalculateGeneralVersion();

            _watcher = new FileSystemWatcher(UpdaterSettings.CurDir)
            {
                IncludeSubdirectories = true,
                EnableRaisingEvents = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess
            };
            _watcher.Created += WatcherOnCreated;
            _watcher.Deleted += WatcherOnDeleted;
        }

        public static async Task CalculateGeneralVersion()
        {
            try
            {
                // The remote list is fetched only while the cache is null or empty, so later
                // recalculations reuse it.
                if (UpdaterSettings.RemotePlugins == null || !UpdaterSettings.RemotePlugins.Any())
                {
                    using (var apiClient = await UpdateApiClient.CreateClientAsync())
                    {
                        UpdaterSettings.RemotePlugins = await apiClient.GetAllFunctions();
                    }
                }

                UpdaterSettings.CurrentGeneralVersion = 
                    SupportedProducts.VersionUtils
                        .GetGeneralVersion(UpdaterHelpers.GetMissedPlugins(UpdaterSettings.RemotePlugins)
                        .ToList()).ToString();
                // The view is notified only after a successful calculation, not when the value
                // becomes "Error".
                App.IconViewModel.RaiseCurrentGeneralVersionChanged();
            }
            catch (Exception)
            {
                UpdaterSettings.CurrentGeneralVersion = "Error";
            }
        }

        /// <summary>
        /// Each matching event starts its own recalculation, so several file changes in a row
        /// trigger several runs.
        /// </summary>
        private static async void WatcherOnDeleted(object sender, FileSystemEventArgs e)
        {
            if (IsValid(e.FullPath))
            {
                await CalculateGeneralVersion();
            }
        }

        private static async void WatcherOnCreated(object sender, FileSystemEventArgs e)
        {
            if (IsValid(e.FullPath))
            {
                await CalculateGeneralVersion();
            }
        }

        private static bool IsValid(string path)
        {
            // Extensions are compared case-sensitively, so a file ending in ".DLL" does not
            // trigger a recalculation.
            var ext = Path.GetExtension(path);
            if (string.IsNullOrEmpty(ext))
                return false;
            if (ext == ".dll")
                return true;
            if (ext == ".exe")
            {
                return Path.GetFileName(path) != "mpCleaner.exe";
            }

            return false;
        }
    }
}
