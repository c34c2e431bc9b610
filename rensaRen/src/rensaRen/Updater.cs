/*
 * Checks a server for updates to the program, its core and its plugins, downloads them and
 * installs them only while none of the dependency applications is running; otherwise it saves them
 * to install later. CheckAndUpdateAll runs the whole pass. It merges the update list saved by an
 * earlier pass with what CheckUpdates yields, hands the list to UpdatesInstaller, and then
 * refreshes menus, add-in files, registry data and the tray icon. The fields _errors,
 * _updateMessage and _productStorage are shared with the checkers and installers for one pass, and
 * _errors is cleared when the pass ends. The tray icon and its status text follow whether
 * dependency apps are open and whether downloaded files are still waiting to be installed.
 */
using rensaRen.Updaters;
using rensaRen.Updaters.UpdateItems;
using rensaRen.Utils;
using rensaRen.Web;
using rensaRen.Web.Dto;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using SupportedProducts;
using SupportedProducts.Products;
using rensaRen.Models;
using rensaRen.Xaml;
using File = System.IO.File;
using Path = System.IO.Path;
using rensaRen.Properties;

namespace rensaRen
{
    /// <summary>
    /// Основной класс обновления
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Collects error keys from the checkers, the installer and the menu fill during one pass.
        /// They are shown with the result message and cleared in the finally block, so they never
        /// carry over into the next call.
        /// </summary>
        private readonly List<KeyError> _errors;

        /// <summary>
        /// Builds the result text and tracks HasImportantUpdates. It is shared with every checker
        /// and with the installer, so each of them adds to the same message.
        /// </summary>
        private readonly UpdateMessage _updateMessage;

        /// <summary>
        /// Shared with NewPluginsChecker and UpdateMessage. UpdateCui reads its Autocad and Revit
        /// lists to decide which standard menus to refill.
        /// </summary>
        private readonly ProductStorage _productStorage;

        /// <summary>
        /// Основной класс обновления
        /// </summary>
        public Updater()
        {
            _errors = new List<KeyError>();
            _productStorage = new ProductStorage();
            // _productStorage must be assigned before this line because UpdateMessage receives it
            // in its constructor.
            _updateMessage = new UpdateMessage(_productStorage);
        }

        /// <summary>
        /// Класс логгирования времени
        /// </summary>
        private class TimeLogger
        {
            /// <summary>
            /// Starts when the logger is created, so each entry records the time elapsed since the
            /// start of the pass, not since the previous entry.
            /// </summary>
            private readonly Stopwatch _timer = Stopwatch.StartNew();
            private readonly StringBuilder _log = new StringBuilder();

            public void Add(string message)
            {
                // For example, Add("Download languages") appends a line such as "Download
                // languages: 00:00:04.1234567".
                _log.AppendLine($"{message}: {_timer.Elapsed}");
            }

            /// <summary>
            /// Сохранение лога
            /// </summary>
            public void Save()
            {
                // The file is overwritten on every save, so it only ever holds the log of the
                // latest completed pass.
                var folder = Path.Combine(Path.GetTempPath(), "ModPlus");
                Directory.CreateDirectory(folder);
                var filePath = Path.Combine(folder, "AutoUpdaterLog.txt");
                try
                {
                    // A write failure is swallowed so that logging never aborts the update pass.
                    File.WriteAllText(filePath, _log.ToString());
                }
                catch
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Проверка обновлений и их установка
        /// </summary>
        /// <param name="byClick">Проверка обновлений выполняется по нажатию кнопки меню</param>
        public async void CheckAndUpdateAll(bool byClick)
        {
            // Returns at once if any window is already open or another pass is running. The flag
            // is set just below and is reset only in the finally block, so overlapping calls do
            // nothing. Callers cannot await this method because it is async void.
            if (UpdaterHelpers.IsAnyWindowOpen())
                return;
            if (UpdaterHelpers.IsUpdatingProcess)
                return;
            UpdaterHelpers.IsUpdatingProcess = true;

            ProgressWindow progressWindow = null;

            var log = new TimeLogger();
            log.Add($"Start date: {DateTime.Now}");

            try
            {
                // Sets the tray icon to its "working" variant for the duration of the pass.
                CheckDependAppsAndChangeTryIcon(isUpdateProcess: true);

                // tryCount starts at -1, so the first attempt logs 0. Failed attempts 0, 1 and 2
                // are retried, and a failure at 3 is rethrown, which gives four attempts at most.
                var tryCount = -1;
                do
                {
                    tryCount++;
                    log.Add($"Try count: {tryCount}");
                    try
                    {
                        // Проверка коннекта к интернету и доступности сервера
                        var (connectionSuccess, exception) = await WebUtils.HasAllConnectionAsync(3, 2000);
                        // If the connection check fails, control skips this block and reaches the
                        // busy-icon code below it. Only a successful pass leaves the loop through
                        // the break inside this block.
                        if (connectionSuccess)
                        {
                            log.Add("Check connection");

                            // Загрузка языковых файлов
                            Language.DownloadLanguages(out var languagesDownloaded);
                            log.Add("Download languages");

                            // Both clients are disposed when the loop is left through the break
                            // inside the using blocks.
                            using (var storageClient = StorageApiClient.CreateClient())
                            {
                                using (var apiClient = await UpdateApiClient.CreateClientAsync())
                                {
                                    var components = await apiClient.GetAllComponents();
                                    log.Add("Get components data from server");

                                    UpdaterSettings.RemotePlugins = await apiClient.GetAllFunctions();
                                    log.Add("Get functions data from server");

                                    var updateItemsSaveService = new UpdateItemsSaveService();
                                    // Loads the update list saved by an earlier pass whose
                                    // downloads could not be installed because a dependency app
                                    // was open.
                                    var updateItemsData = updateItemsSaveService.Get<UpdateItemsData>();

                                    // Iterates backwards so that RemoveAt does not shift items
                                    // that have not been visited yet. Items whose install file no
                                    // longer exists are dropped.
                                    for (int i = updateItemsData.UpdateItems.Count - 1; i >= 0; i--)
                                    {
                                        if (!updateItemsData.UpdateItems[i].HasInstallFile())
                                        {
                                            updateItemsData.UpdateItems.RemoveAt(i);
                                        }
                                    }

                                    // Restores the important-updates flag that was saved with the
                                    // pending list, so postponed important updates still count.
                                    _updateMessage.HasImportantUpdates = updateItemsData.HasImportantUpdates;

                                    // Сначала проверяем обновление программы
                                    var moduleChecker = new ModuleChecker(components);
                                    var updaterUpdateItems = moduleChecker.CheckForUpdates();
                                    log.Add("Check module updates");
                                    // Only the first item is considered, and only if it is an
                                    // UpdaterUpdateItem. It is installed before anything else, and
                                    // the pass then waits 3 seconds before continuing.
                                    if (updaterUpdateItems.FirstOrDefault() is UpdaterUpdateItem updaterUpdateItem)
                                    {
                                        // Если какие-то обновления программы, скачиваются и устанавливается приоритетно 
                                        await new ModuleInstaller().Install(storageClient, updaterUpdateItem);
                                        await Task.Delay(TimeSpan.FromSeconds(3));
                                    }

                                    var newPluginInstallItems = new List<PluginInstallItem>();
                                    // CheckUpdates is a lazy iterator, so the checkers run and
                                    // write their log entries while this loop consumes them.
                                    foreach (var updateItem in CheckUpdates(UpdaterSettings.RemotePlugins, components, log))
                                    {
                                        if (!updateItemsData.UpdateItems.Any(i =>
                                            i.InstallationFileName == updateItem.InstallationFileName))
                                        {
                                            if (updateItem is PluginInstallItem pii)
                                            {
                                                newPluginInstallItems.Add(pii);
                                            }

                                            // Если появилось обновление
                                            foreach (var localUpdateItem in updateItemsData.UpdateItems
                                                .Where(i =>
                                                    i.Name == updateItem.Name &&
                                                    Version.Parse(i.Version) < Version.Parse(updateItem.Version))
                                                .ToList())
                                            {
                                                updateItemsData.UpdateItems.Remove(localUpdateItem);
                                            }

                                            updateItemsData.UpdateItems.Add(updateItem);
                                        }
                                    }

                                    // Asks about the new plugins collected above before anything
                                    // is downloaded.
                                    await NewPluginsInstallRequestService.Request(newPluginInstallItems);
                                    log.Add("Ask for install new plugins");

                                    if (updateItemsData.HasUpdatesToInstall() && byClick)
                                    {
                                        // show progress on download; the window of a failed
                                        // earlier pass is closed first
                                        progressWindow?.Close();
                                        progressWindow = new ProgressWindow();
                                        progressWindow.Show();
                                        // An empty Invoke at Render priority pumps the dispatcher
                                        // so that the new window is drawn before the awaited
                                        // download begins.
                                        progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                                    }

                                    var updatesInstaller = new UpdatesInstaller(storageClient, _errors, _updateMessage);
                                    // progressWindow may still be null here, so the download runs
                                    // without visible progress unless the check was started by a
                                    // click.
                                    await updatesInstaller.Download(updateItemsData.UpdateItems, progressWindow);
                                    log.Add("Download updates");

                                    // When a dependency app is open, the pending list and its
                                    // importance are saved for the next pass, the tray shows the
                                    // number of updates, and the flags ask for installation once
                                    // the apps are closed.
                                    if (DependencyAppsWorkStatus.IsAnyOpen() && updateItemsData.HasUpdatesToInstall())
                                    {
                                        updateItemsData.HasImportantUpdates = _updateMessage.HasImportantUpdates;
                                        updateItemsSaveService.Set(updateItemsData);
                                        ChangeTryIconByUpdateItemsCount(updateItemsData.UpdateItems);
                                        UpdaterHelpers.HasNotInstalledDownloadedInstallFiles = true;
                                        UpdaterHelpers.UpdateAfterClosing = true;
                                        progressWindow?.Close();
                                    }
                                    else
                                    {
                                        // Without this reset, a flag left over from an earlier
                                        // pass would keep the tray and the balloon reporting files
                                        // that are waiting.
                                        UpdaterHelpers.HasNotInstalledDownloadedInstallFiles = false;
                                    }

                                    if (updateItemsData.HasUpdatesToInstall())
                                    {
                                        // A window is opened for the install step only if there is
                                        // none yet, and only for a click or for important updates
                                        // with ShowProgressDialog enabled.
                                        if (((_updateMessage.HasImportantUpdates && UpdaterSettings.ShowProgressDialog) ||
                                             byClick) &&
                                            progressWindow == null)
                                        {
                                            progressWindow = new ProgressWindow();
                                            progressWindow.Show();
                                            progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                                        }
                                    }

                                    // Installs only while every dependency app is closed.
                                    // Afterwards the downloaded files and the saved list are
                                    // removed, so the next pass starts from an empty list.
                                    if (!DependencyAppsWorkStatus.IsAnyOpen() && updateItemsData.HasUpdatesToInstall())
                                    {
                                        await updatesInstaller.Install(updateItemsData.UpdateItems, progressWindow);
                                        ClearInstallationFilesFolder();
                                        updateItemsSaveService.Delete();
                                        log.Add("Install updates");
                                    }

                                    if (!DependencyAppsWorkStatus.IsAnyOpen())
                                    {
                                        // An item marked Install that is still not IsInstalled
                                        // after the install step adds one error for the whole
                                        // pass.
                                        if (updateItemsData.UpdateItems.Any(i => i.Install && !i.IsInstalled))
                                        {
                                            _errors.Add(KeyError.NotAllUpdatesWhereInstalled);
                                        }
                                    }

                                    var pluginInstallItems = updateItemsData.UpdateItems.OfType<PluginInstallItem>().ToList();

                                    // Plugins not marked for installation are handed to
                                    // AddToRegistry.
                                    UpdaterHelpers.AddToRegistry(pluginInstallItems.Where(p => !p.Install).ToList());

                                    // The returned flag selects both the extra note in the result
                                    // message and the balloon shown after a manual check.
                                    var extGeneralFilesUpdated = await new ExtFilesUpdate().UpdateExtGeneralFiles(apiClient, storageClient, components);
                                    
                                    log.Add("Update extensions");

                                    // UpdateCui returns true when the standard menus were
                                    // refilled, so the message asks to open the configurator.
                                    var needToOpenConfigForUpdateCui = UpdateCui(pluginInstallItems, progressWindow);
                                    log.Add("Update CUI");

                                    var resultMessage =_updateMessage.GetResultMessage();

                                    // The local function captures the result values computed
                                    // above, so every branch below shows the same message.
                                    void ShowResult()
                                    {
                                        if (!string.IsNullOrEmpty(resultMessage))
                                        {
                                            UpdateMessages.ShowMessagesWithErrors(
                                                _errors,
                                                resultMessage,
                                                needToOpenConfigForUpdateCui,
                                                extGeneralFilesUpdated);
                                        }
                                    }

                                    RecreateRevitAddinFiles();
                                    UpdateControlPanelData(UpdaterSettings.RemotePlugins);
                                    log.Add("Update Control Panel data");

                                    // A click always shows the result. Otherwise the result is
                                    // shown for important updates when ShowResultDialog is on. If
                                    // unimportant notifications are turned off and there are no
                                    // errors, the pass stays silent. In the remaining cases the
                                    // ShowResultDialog setting decides. Silent outcomes defer
                                    // installation until the apps close, when any app is open.
                                    if (byClick)
                                    {
                                        ShowResult();
                                    }
                                    else if (_updateMessage.HasImportantUpdates && UpdaterSettings.ShowResultDialog)
                                    {
                                        ShowResult();
                                    }
                                    else if (UpdaterSettings.NotShowNotificationsForUnimportantUpdates &&
                                             !_errors.Any())
                                    {
                                        // а обновления некритические
                                        if (DependencyAppsWorkStatus.IsAnyOpen())
                                            UpdaterHelpers.UpdateAfterClosing = true;
                                    }
                                    else
                                    {
                                        if (UpdaterSettings.ShowResultDialog)
                                        {
                                            ShowResult();
                                        }
                                        else
                                        {
                                            if (DependencyAppsWorkStatus.IsAnyOpen())
                                                UpdaterHelpers.UpdateAfterClosing = true;
                                        }
                                    }
                                        

                                    // A manual check that produced no errors and no message still
                                    // gets a balloon. Updated extension files take priority, then
                                    // downloaded files waiting for installation, and otherwise the
                                    // third message.
                                    if (byClick && 
                                        !_errors.Any() && 
                                        string.IsNullOrEmpty(resultMessage))
                                    {
                                        if (extGeneralFilesUpdated)
                                        {
                                            UpdaterHelpers.ShowBalloonTip(
                                                "ModPlus",
                                                Language.GetItem("AutoUpdater", "h39"),
                                                BalloonIcon.Info, null);
                                        }
                                        else if (UpdaterHelpers.HasNotInstalledDownloadedInstallFiles)
                                        {
                                            UpdaterHelpers.ShowBalloonTip(
                                                "ModPlus",
                                                Language.GetItem("AutoUpdater", "msg44"),
                                                BalloonIcon.Info, null);
                                        }
                                        else
                                        {
                                            UpdaterHelpers.ShowBalloonTip(
                                                "ModPlus",
                                                Language.GetItem("AutoUpdater", "msg35"),
                                                BalloonIcon.Info, null);
                                        }
                                    }

                                    App.ExtractCleaner();
                                    log.Add("Extract and run cleaner");

                                    // чтобы иконка трея не зависала на (не установлено обновление)
                                    CheckDependAppsAndChangeTryIcon(false);
                                    log.Add("Refresh try icons");

                                    // Runs only on the successful path, after every other update
                                    // step of the pass.
                                    await CurrentGeneralVersionWatcher.CalculateGeneralVersion();

                                    break;
                                }
                            }
                        }

                        // Reached only when the connection check failed. The exception it
                        // returned, which may be null, is attached to the balloon.
                        App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.trayIconBusy);
                        if (byClick)
                        {
                            UpdaterHelpers.ShowBalloonTip(
                                Language.GetItem("AutoUpdater", "h32"),
                                Language.GetItem("AutoUpdater", "err19"),
                                BalloonIcon.Error, exception);
                        }

                        break;
                    }
                    catch (Exception e)
                    {
                        if (tryCount < 3)
                        {
                            if (e.Message.Contains("The service is unavailable"))
                            {
                                await Task.Delay(TimeSpan.FromMinutes(5));
                            }

                            await Task.Delay(TimeSpan.FromSeconds(3));
                        }
                        else
                        {
                            throw;
                        }
                    }
                } while (true);

                // Runs only after the loop ends without an exception, so the time log is saved
                // only for passes that did not fail.
                UpdaterHelpers.UnblockPath(UpdaterSettings.CurDir);
                log.Add("Unblock files");

                log.Save();
            }
            catch (Exception exception)
            {
                // Any error that is rethrown after the last retry, or raised outside the loop,
                // ends up here. The tray shows the busy icon, and only a click-started check gets
                // a balloon.
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.trayIconBusy);
                if (byClick)
                {
                    UpdaterHelpers.ShowBalloonTip(
                        Language.GetItem("AutoUpdater", "h32"),
                        exception.Message,
                        BalloonIcon.Error, exception);
                }

                UpdaterHelpers.ProcessException(exception, null);
            }
            finally
            {
                ErrorsLogger.SendLog();
                ErrorsLogger.ShowHtmlException();
                // Clearing the flag and the error list here lets the next call start a fresh pass
                // whatever happened in this one.
                UpdaterHelpers.IsUpdatingProcess = false;
                _errors.Clear();
                progressWindow?.Close();
            }
        }

        /// <summary>
        /// Проверка запущенных программ-зависимостей и изменения описания иконки в трее
        /// </summary>
        /// <param name="isUpdateProcess">Процесс обновления идет</param>
        public static void CheckDependAppsAndChangeTryIcon(bool isUpdateProcess)
        {
            // When an app is open and downloaded files are waiting, the "downloaded" status
            // replaces the busy icon. Otherwise the busy icon is chosen (its OnWork variant during
            // a pass) and the status names the Sapr app first, then the configurator. If neither
            // of them is open, the status text is left as it was.
            if (DependencyAppsWorkStatus.IsAnyOpen())
            {
                // Если загружены файлы обновлений, то устанавливаем соответствующую иконку
                if (UpdaterHelpers.HasNotInstalledDownloadedInstallFiles)
                {
                    ChangeTryIconToolTipWhenUpdatesDownloaded();
                    return;
                }

                // Иначе - используем иконку - занято работой
                App.IconViewModel.Icon = isUpdateProcess
                    ? FileUtil.BytesToIcon(Resources.trayIconBusyOnWork)
                    : FileUtil.BytesToIcon(Resources.trayIconBusy);

                if (DependencyAppsWorkStatus.IsSaprOpen())
                {
                    App.IconViewModel.SetStatus(Language.GetItem("AutoUpdater", "msg3"));
                    return;
                }

                if (DependencyAppsWorkStatus.IsConfiguratorOpen())
                {
                    App.IconViewModel.SetStatus(Language.GetItem("AutoUpdater", "msg4"));
                    return;
                }

                return;
            }

            // With no dependency app open, the allow icon is shown and the status text is cleared.
            App.IconViewModel.Icon = isUpdateProcess
                ? FileUtil.BytesToIcon(Resources.trayIconAllowOnWork)
                : FileUtil.BytesToIcon(Resources.trayIconAllow);
            App.IconViewModel.SetStatus(string.Empty);
        }

        /// <summary>
        /// Изменение иконки трея в зависимости от количества обновлений для установки
        /// </summary>
        /// <param name="updateItems">Список элементов загрузки обновлений</param>
        private void ChangeTryIconByUpdateItemsCount(IEnumerable<BaseUpdateItem> updateItems)
        {
            // Counts distinct Names among items marked Install. For example, items A, A and B give
            // 2 and select tryIconUpdates2, while 10 or more give tryIconUpdatesU. A count of 0
            // leaves the icon and status unchanged.
            var updatesCount = updateItems
                .Where(i => i.Install)
                .GroupBy(i => i.Name).Count();
            if (updatesCount == 0)
                return;
            if (updatesCount == 1)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates1);
            else if (updatesCount == 2)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates2);
            else if (updatesCount == 3)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates3);
            else if (updatesCount == 4)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates4);
            else if (updatesCount == 5)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates5);
            else if (updatesCount == 6)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates6);
            else if (updatesCount == 7)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates7);
            else if (updatesCount == 8)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates8);
            else if (updatesCount == 9)
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdates9);
            else
                App.IconViewModel.Icon = FileUtil.BytesToIcon(Resources.tryIconUpdatesU);

            ChangeTryIconToolTipWhenUpdatesDownloaded();
        }

        /// <summary>
        /// Each check is independent and later matches overwrite earlier ones. If the configurator
        /// and Revit are both open, for example, the Revit message is what remains.
        /// </summary>
        private static void ChangeTryIconToolTipWhenUpdatesDownloaded()
        {
            if (DependencyAppsWorkStatus.IsConfiguratorOpen())
            {
                App.IconViewModel.SetStatus(Language.GetItem("AutoUpdater", "msg37"));
            }

            if (DependencyAppsWorkStatus.IsAcadOpen())
            {
                App.IconViewModel.SetStatus(Language.GetItem("AutoUpdater", "msg38"));
            }

            if (DependencyAppsWorkStatus.IsRevitOpen())
            {
                App.IconViewModel.SetStatus(Language.GetItem("AutoUpdater", "msg39"));
            }
            
            if (DependencyAppsWorkStatus.IsRengaOpen())
            {
                App.IconViewModel.SetStatus(Language.GetItem("AutoUpdater", "msg40"));
            }
        }

        /// <summary>
        /// Yields core updates first, then updates to installed plugins, then new plugins. The
        /// checkers are created only when enumeration starts, and each log entry is written once
        /// its group has been fully consumed.
        /// </summary>
        private IEnumerable<BaseUpdateItem> CheckUpdates(
            List<PluginDto> remoteFunctions, List<ComponentDto> components, TimeLogger log)
        {
            var coreUpdateChecker = new CoreUpdateChecker(_errors, components, _updateMessage);
            var pluginsUpdateChecker = new PluginsUpdateChecker(remoteFunctions, _updateMessage);
            var newPluginsChecker = new NewPluginsChecker(remoteFunctions, _productStorage, _updateMessage);

            foreach (var item in coreUpdateChecker.CheckForUpdates())
            {
                yield return item;
            }

            log.Add("Check core updates");

            foreach (var item in pluginsUpdateChecker.CheckForUpdates())
            {
                yield return item;
            }

            log.Add("Check plugins updates");

            foreach (var item in newPluginsChecker.CheckForUpdates())
            {
                yield return item;
            }

            log.Add("Check new plugins");
        }

        private bool UpdateCui(IEnumerable<PluginInstallItem> pluginInstallItems, ProgressWindow progressWindow)
        {
            // A menu refill is needed when any plugin install item ended up installed.
            var needUpdateStandardCui =
                pluginInstallItems.Any(p => p.IsInstalled);

            var firstUpdateOn216Release = false;
            if (Version.Parse("16.0.0.0") == Assembly.GetExecutingAssembly().GetName().Version)
            {
                // отключим при последующих вызовах проверку
                var value = RegistryUtils.GetValue("SwitchableMenuUpdateOnRelease");
                if (string.IsNullOrEmpty(value))
                {
                    firstUpdateOn216Release = true;
                    RegistryUtils.SetValue("SwitchableMenuUpdateOnRelease", "True");
                }
            }

            // Returns true only when a refill is needed and the GetStandardCui setting allows it.
            // The caller uses that result to ask the user to open the configurator.
            if ((needUpdateStandardCui || firstUpdateOn216Release) && UpdaterSettings.GetStandardCui)
            {
                if (progressWindow != null)
                {
                    progressWindow.TbProgress.Text = Language.GetItem("AutoUpdater", "msg8");
                    progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                }

                // Each menu set is filled only if the product storage lists at least one
                // installation of that product. Failures are reported through _errors.
                if (_productStorage.Autocad.Count != 0)
                {
                    UpdaterHelpers.FillStandardCui("AutoCAD", _errors);
                }

                if (_productStorage.Revit.Count != 0)
                {
                    UpdaterHelpers.FillStandardCui("Revit", _errors);
                }

                return true;
            }

            return false;
        }

        private void RecreateRevitAddinFiles()
        {
            // Add-in files are recreated only for versions whose add-in folder already holds the
            // file. Any exception is swallowed and also skips the remaining versions, because the
            // try block encloses the whole loop.
            try
            {
                foreach (var revitVersion in ProductHelpers.SupportedRevitVersions)
                {
                    var addinFolder = RevitAddinsLocation.GetAddinFolder(revitVersion, false);
                    if (File.Exists(Path.Combine(addinFolder, ProductHelpers.RevitAddinFileName)))
                    {
                        ProductHelpers.TryAttachLanleTroToRevit(addinFolder, revitVersion, true);
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Обновление информации для панели управления ModPlus
        /// </summary>
        /// <param name="remotePlugins">Удаленные плагины</param>
        private void UpdateControlPanelData(List<PluginDto> remotePlugins)
        {
            try
            {
                // HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\ModPlus
                using (var sk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true))
                {
                    // The subkey is opened writable. If it does not exist, nothing is written, and
                    // any exception is logged instead of thrown.
                    using (var subKey = sk.OpenSubKey("ModPlus", true))
                    {
                        if (subKey != null)
                        {
                            // The displayed version is computed from the missing plugins as
                            // reported against the remote list. The size is written as a DWORD.
                            subKey.SetValue(
                                "DisplayVersion",
                                VersionUtils.GetGeneralVersion(
                                    UpdaterHelpers.GetMissedPlugins(remotePlugins).ToList()).ToString(),
                                RegistryValueKind.String);
                            subKey.SetValue("EstimatedSize", VersionUtils.GetSize(), RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorsLogger.AddExceptionToLog(exception);
            }
        }

        /// <summary>
        /// Удаление всех файлов и папок в директории InstallationFiles
        /// </summary>
        private void ClearInstallationFilesFolder()
        {
            try
            {
                // Deletes the contents of the folder but keeps the folder itself. The first
                // failure stops the cleanup silently and leaves the remaining entries in place.
                if (Directory.Exists(UpdaterSettings.InstallationDirectory))
                {
                    var directoryInfo = new DirectoryInfo(UpdaterSettings.InstallationDirectory);
                    foreach (var fileInfo in directoryInfo.GetFiles())
                    {
                        fileInfo.Delete();
                    }

                    foreach (var dirInfo in directoryInfo.GetDirectories())
                    {
                        dirInfo.Delete(true);
                    }
                }
            }
            catch
            {
                // Do nothing
            }
        }
    }
}
