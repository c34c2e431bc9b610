/*
 * Downloads selected update files into one newly chosen installation directory and then installs
 * each downloaded package, reporting progress in an optional ProgressWindow. Download must run
 * before Install: Download sets UpdatesFolder on each item it saved, and Install skips every item
 * without an existing UpdatesFolder. Results go back through the items' IsInstalled flags, the
 * error list and the UpdateMessage passed in by the caller. A failure in one item is reported and
 * the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using rensaRen.Updaters.UpdateItems;
using rensaRen.Web;
using rensaRen.Web.Dto.Enums;
using rensaRen.Xaml;
using Clipboard = System.Windows.Clipboard;

namespace rensaRen.Updaters
{
    public class UpdatesInstaller
    {
        private readonly StorageApiClient _storageClient;
        /// <summary>
        /// Shared with the caller, who reads the errors added during Install.
        /// </summary>
        private readonly List<KeyError> _errors;
        private readonly UpdateMessage _updateMessage;
        /// <summary>
        /// Section name for every Language.GetItem lookup in this class.
        /// </summary>
        private readonly string _langItem = "AutoUpdater";

        public UpdatesInstaller(StorageApiClient storageClient, List<KeyError> errors, UpdateMessage updateMessage)
        {
            _storageClient = storageClient;
            _errors = errors;
            _updateMessage = updateMessage;
        }

        public async Task Download(List<BaseUpdateItem> updateItems, ProgressWindow progressWindow)
        {
            // An empty list returns at once, skipping DownloadFromStorage.
            if (!updateItems.Any())
                return;
            await DownloadFromStorage(updateItems, progressWindow);
        }

        private async Task DownloadFromStorage(List<BaseUpdateItem> updateItems, ProgressWindow progressWindow)
        {
            // One directory for the whole batch; every saved item gets it as UpdatesFolder.
            var installationDirectory = UpdaterSettings.GetRandomInstallationDirectory();
            // Only selected items without a file already present are downloaded; the progress
            // maximum and the counter use this filtered list.
            updateItems = updateItems.Where(a => a.Install && !a.HasInstallFile()).ToList();

            if (progressWindow != null)
                progressWindow.ProgressBar.Maximum = updateItems.Count;

            // Начинаем скачивание
            var message = Language.GetItem(_langItem, "h51");
            // Used when no translation exists; {0} is the current position and {1} the total, e.g.
            // "Downloading file: 2/5".
            if (string.IsNullOrEmpty(message))
                message = "Downloading file: {0}/{1}";
            
            // Скачиваем обновление
            for (var i = 0; i < updateItems.Count; i++)
            {
                var updateItem = updateItems[i];
                if (progressWindow != null)
                {
                    progressWindow.TbProgress.Text = string.Format(message, i + 1, updateItems.Count);
                    progressWindow.ProgressBar.Value = i + 1;
                    // Invoking a no-op at Render priority waits until already queued rendering
                    // runs, so the new text and bar value show before the download blocks.
                    progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                }

                try
                {
                    var filePath = Path.Combine(installationDirectory, updateItem.InstallationFileName);
                    // Skips names that resolve outside the directory, such as "..\x.mpif".
                    if (!IsInsideFolder(installationDirectory, filePath))
                        continue;

                    // Item types without a branch below keep Stream.Null, whose length is 0, so
                    // nothing is written and UpdatesFolder stays unset.
                    Stream stream = Stream.Null;
                    if (updateItem is AppUpdateItem)
                    {
                        stream = await _storageClient.DownloadComponentMpif(updateItem.InstallationFileName);
                    }
                    else if (updateItem is PluginInstallItem newPluginItem)
                    {
                        stream =
                            await _storageClient.DownloadPluginMpif(
                                newPluginItem.ProductFor,
                                newPluginItem.AvailProductExternalVersion,
                                newPluginItem.Name,
                                newPluginItem.Version);
                    }
                    else if (updateItem is PluginUpdateItem updatePluginItem)
                    {
                        stream =
                            await _storageClient.DownloadPluginMpif(
                                updatePluginItem.ProductFor,
                                updatePluginItem.AvailProductExternalVersion,
                                updatePluginItem.Name,
                                updatePluginItem.Version);
                    }

                    using (stream)
                    {
                        // A null or empty stream counts as a failed download: no file is written
                        // and UpdatesFolder stays unset.
                        if (stream != null && stream.Length > 0L)
                        {
                            // Both rewinds need a seekable stream; copying then starts from the
                            // first byte even if the client left the position at the end.
                            stream.Seek(0L, SeekOrigin.Begin);
                            // FileMode.Create overwrites a file of the same name.
                            using (var fileStream = new FileStream(
                                filePath,
                                FileMode.Create))
                            {
                                stream.Position = 0;
                                await stream.CopyToAsync(fileStream);
                            }

                            // Set only after a complete write, which is what makes the item
                            // eligible for Install.
                            updateItem.UpdatesFolder = installationDirectory;
                        }
                    }
                }
                catch (Exception exception)
                {
                    UpdaterHelpers.ProcessException(exception);
                }
            }
        }

        /// <summary>
        /// The bar maximum is the full list length and index counts every item, skipped or not, so
        /// the bar shows the position within the list. For example, with 4 items where only the
        /// third was downloaded, the bar jumps from 0 to 3 of 4.
        /// </summary>
        public async Task Install(List<BaseUpdateItem> updateItems, ProgressWindow progressWindow)
        {
            try
            {
                // Начинаем установку
                if (progressWindow  != null)
                    progressWindow.ProgressBar.Maximum = updateItems.Count;

                // Устанавливаем обновление
                int index = 0;
                foreach (var updateItem in updateItems)
                {
                    index++;
                    // Items not selected, or whose download never set UpdatesFolder, are skipped
                    // silently.
                    if (updateItem.Install && !string.IsNullOrEmpty(updateItem.UpdatesFolder) &&
                        Directory.Exists(updateItem.UpdatesFolder))
                    {
                        // Пересчитываем индикатор установки
                        if (progressWindow != null)
                        {
                            progressWindow.ProgressBar.Value = index;
                            progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                        }

                        try
                        {
                            // Устанавливаем скачанный продукт
                            var mpifFile = Path.Combine(updateItem.UpdatesFolder, updateItem.InstallationFileName);
                            // Requires the package to exist and to resolve inside UpdatesFolder;
                            // otherwise the item is skipped without an error entry.
                            if (string.IsNullOrEmpty(mpifFile) || !File.Exists(mpifFile) ||
                                !IsInsideFolder(updateItem.UpdatesFolder, mpifFile))
                                continue;

                            if (updateItem is AppUpdateItem appUpdateItem)
                            {
                                if (progressWindow != null)
                                {
                                    progressWindow.TbProgress.Text = Language.GetItem(_langItem, "msg14") + " " + updateItem.LocalName;

                                    progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                                }

                                // Only the component named "DwgBase" passes AppDataDirectory as
                                // the third argument; every other component passes null.
                                var dwgBaseUpdateFolder = updateItem.Name == "DwgBase" ? UpdaterSettings.AppDataDirectory : null;
                                // Success marks the item installed and adds a message; failure
                                // adds one ErrorUnpackingFiles entry for this item.
                                if (await UpdaterHelpers.InstallMpif(new List<string> { mpifFile }, true, dwgBaseUpdateFolder))
                                {
                                    _updateMessage.AddMessageAboutInstalledComponent(appUpdateItem);
                                    updateItem.IsInstalled = true;
                                }
                                else
                                {
                                    _errors.Add(KeyError.ErrorUnpackingFiles);
                                }
                            }
                            else if (updateItem is PluginUpdateItem pluginUpdateItem)
                            {
                                if (progressWindow != null)
                                {
                                    progressWindow.TbProgress.Text = Language.GetItem(_langItem, "p2") + " " + updateItem.LocalName;
                                    progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                                }

                                // Устанавливаем обновление плагина
                                if (await UpdaterHelpers.InstallMpif(new List<string> { mpifFile }))
                                {
                                    _updateMessage.AddMessageAboutInstalledPluginUpdate(pluginUpdateItem);

                                    // After unpacking, the plugin counts as installed only if
                                    // GetPluginFile finds its DLL; otherwise the message has
                                    // already been added, but IsInstalled stays false and no error
                                    // is recorded.
                                    if (!File.Exists(GetPluginFile(pluginUpdateItem)))
                                    {
                                        continue;
                                    }

                                    updateItem.IsInstalled = true;
                                }
                                else
                                {
                                    _errors.Add(KeyError.ErrorUnpackingFiles);
                                }
                            }
                            else if (updateItem is PluginInstallItem pluginInstallItem)
                            {
                                if (progressWindow != null)
                                {
                                    progressWindow.TbProgress.Text = Language.GetItem(_langItem, "p3") + " " + updateItem.LocalName;
                                    progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                                }

                                // Устанавливаем новый плагин
                                if (await UpdaterHelpers.InstallMpif(new List<string> { mpifFile }))
                                {
                                    _updateMessage.AddMessageAboutInstalledNewPlugin(pluginInstallItem);
                                    // A failed registry write adds an error, but IsInstalled is
                                    // still set because unpacking succeeded.
                                    if (!AddInstalledPluginToRegistry(pluginInstallItem))
                                    {
                                        _errors.Add(KeyError.ErrorUpdatePluginDataInRegistry);
                                    }

                                    updateItem.IsInstalled = true;
                                }
                                else
                                {
                                    _errors.Add(KeyError.ErrorUnpackingFiles);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A per-item failure ends only that item.
                            UpdaterHelpers.ProcessException(e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Anything thrown outside the per-item try, such as by the progress window, stops
                // the whole run and is shown as an error balloon with the exception message.
                UpdaterHelpers.ShowBalloonTip(Language.GetItem(_langItem, "h32"), e.Message, BalloonIcon.Error, e);
                UpdaterHelpers.ProcessException(e);
            }
        }

        /// <summary>
        /// Looks for the plugin DLL under CurDir\Functions\&lt;kind&gt;\&lt;name&gt;; the first two
        /// kinds use &lt;name&gt;_&lt;version&gt;.dll and the third &lt;name&gt;.dll without a
        /// version. For example name "Foo" and version "22" give
        /// CurDir\Functions\&lt;kind&gt;\Foo\Foo_22.dll. Returns an empty string when the file is
        /// missing or the kind matches none of the three.
        /// </summary>
        public static string GetPluginFile(string name, string availProductExternalVersion, string productFor)
        {
            if (productFor == ProductFor.AutoCAD.ToString())
            {
                var f = Path.Combine(UpdaterSettings.CurDir, "Functions", "AutoCAD", 
                    name, $"{name}_{availProductExternalVersion}.dll");

                if (File.Exists(f))
                    return f;
            }

            if (productFor == ProductFor.Revit.ToString())
            {
                var f = Path.Combine(UpdaterSettings.CurDir, "Functions", "Revit",
                    name, $"{name}_{availProductExternalVersion}.dll");

                if (File.Exists(f))
                    return f;
            }

            if (productFor == ProductFor.Renga.ToString())
            {
                var f = Path.Combine(UpdaterSettings.CurDir, "Functions", "Renga",
                    name, $"{name}.dll");

                if (File.Exists(f))
                    return f;
            }

            return string.Empty;
        }

        /// <summary>
        /// Compares full paths after adding exactly one trailing separator to the folder, so "C:\a"
        /// does not accept "C:\ab\x" while "C:\a\x" passes; case is ignored.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var baseFull = Path.GetFullPath(folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lets both plugin item types share the lookup through IPluginData.
        /// </summary>
        private static string GetPluginFile(IPluginData plugin)
        {
            return GetPluginFile(plugin.Name, plugin.AvailProductExternalVersion, plugin.ProductFor);
        }

        /// <summary>
        /// Добавление информации об установленном плагине в ветку реестра
        /// </summary>
        private static bool AddInstalledPluginToRegistry(PluginInstallItem pluginInstallItem)
        {
            try
            {
                // Stores the name and product version with bool.TrueString ("True") as the value;
                // any exception is reported and becomes false.
                RegistryData.SavePluginData(
                    pluginInstallItem.Name,
                    pluginInstallItem.AvailProductExternalVersion,
                    bool.TrueString);

                return true;
            }
            catch (Exception e)
            {
                UpdaterHelpers.ProcessException(e);
                return false;
            }
        }
    }
}
