/*
 * Runs the updater's startup and shutdown. OnStartup exits early when the program runs from the
 * archiver's temporary folder, when another instance runs in the same session, when localization
 * fails or when the program folder is not writable. It then makes one-time moves of old data into
 * the registry and into new folders, loads settings and sets up the tray icon. It then cleans up
 * files left by the update helper, sets the callbacks that SupportProductInteraction uses and
 * starts the background checker loops. OnExit cancels the shared CancellationTokenSource, saves
 * settings and disposes the tray icon.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Hardcodet.Wpf.TaskbarNotification;
using SupportedProducts.Products;
using rensaRen.TimeCheckers;
using rensaRen.Utils;
using mpConfig.Helpers;
using Microsoft.Win32;

namespace rensaRen;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App
{
    /// <summary>
    /// Language item for messages
    /// </summary>
    public const string LangItem = "AutoUpdater";

    /// <summary>
    /// Панель иконки в системном трее
    /// </summary>
    public static NotifyIconViewModel IconViewModel { get; private set; }

    /// <summary>
    /// Created under UpdaterSettings.CurDir on every start; Directory.CreateDirectory does nothing
    /// for a folder that already exists.
    /// </summary>
    private readonly List<string> _standardFolders = new()
    {
        "Functions",
        "Data",
        "Languages",
        "Extensions"
    };

    /// <inheritdoc />
    protected override void OnStartup(StartupEventArgs e)
    {
        // Any exception in the startup sequence is shown in a message box and added to
        // ErrorsLogger, and the remaining steps are skipped; this catch does not shut the
        // application down.
        try
        {
            // Если запущен изо временной папки - уведомление и выход
            if (new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName.Contains("Rar$EX"))
            {
                MessageBox.Show(
                    $"Running the application from the archiver's temporary folder is not allowed! Please unpack the contents of the archive into the \"{Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ModPlus")}\" folder",
                    "ModPlus updater",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                // Environment.Exit ends the process at once, so none of the later steps run.
                Environment.Exit(0);
            }

            // Another instance in this user session already exists, so this one ends before
            // touching settings, the registry or files.
            if (HasSameProcess())
                Environment.Exit(0);

            // Moves data out of the old program folder under AppData into the data folder the
            // program reads (UpdaterSettings.AppDataDirectory). Any failure is swallowed, so
            // startup goes on with whatever was moved.
            RenameAppDataDirectory();

            // Перенос реестра
            RegistryMoveHelper.Move();

            // CancellationTokenSource for http requests
            UpdaterHelpers.CancellationTokenSource = new CancellationTokenSource();

            #region Проверка локализации

            // Every later localized message uses Language.GetItem, so localization has to be ready
            // before them; on failure the application shuts down and the rest of OnStartup is
            // skipped.
            if (!Language.Initialize())
            {
                Current.Shutdown();
                return;
            }

            Language.SetLanguageProviderForWindow(Current.Resources);

            #endregion

            // Если не хватает прав на запись в каталог со сборками - ошибка и выход
            if (CheckWritePermissionsForPluginFolder() == false)
            {
                // The text is built from three localized items plus the folder path; after it is
                // closed the process exits.
                MessageBox.Show(
                    Language.GetItem(LangItem, "msg27") + " \"" + UpdaterSettings.CurDir + "\"" + Environment.NewLine +
                    Language.GetItem(LangItem, "msg28") + Environment.NewLine +
                    Language.GetItem(LangItem, "msg29"),
                    "ModPlus",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                Environment.Exit(0);
            }

            // Load assemblies
            var jsonDll = Path.Combine(UpdaterSettings.CurDir, "ModPlus.Newtonsoft.Json.dll");
            // Loaded explicitly from the program folder by full path.
            System.Reflection.Assembly.LoadFrom(jsonDll);
            var taskbarNotificationDll = Path.Combine(UpdaterSettings.CurDir, "Hardcodet.Wpf.TaskbarNotification.dll");
            // The file is removed from the program folder if present; a failed delete is ignored
            // and startup goes on.
            if (File.Exists(taskbarNotificationDll))
            {
                try
                {
                    File.Delete(taskbarNotificationDll);
                }
                catch
                {
                    // ignore
                }
            }

            // Преоброзование Config-файла в реестр (данные программы)
            ConfigFileToRegistry();

            // Перемещение каталога DwgBase
            MoveDwgBase();

            // Разместить mpCleaner в папке расширений
            ExtractCleaner();

            // Перемещение записи удаления из локального компьютера в текущего пользователя
            MoveUninstallRecordInRegistry();

            // Called only after the migrations above, so the settings loaded next see the data
            // they moved.
            base.OnStartup(e);

            // Загрузка настроек
            UpdaterSettings.LoadSettings();

            UpdaterHelpers.RegisterInStartup(true);

            // Создание стандартных каталогов
            foreach (var folder in _standardFolders)
            {
                Directory.CreateDirectory(Path.Combine(UpdaterSettings.CurDir, folder));
            }

            // FindResource throws if the "NotifyIcon" resource is missing. IconViewModel has to
            // exist before the balloon tip below, and OnExit disposes it through a null check
            // because startup can fail before this point.
            var notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            IconViewModel = new NotifyIconViewModel(notifyIcon);
            notifyIcon.DataContext = IconViewModel;

            // kill updHelper
            foreach (var process in Process.GetProcessesByName("updHelper"))
            {
                // The helper processes are ended before their files are deleted below, since
                // Windows does not allow deleting the file of a running process.
                process.Kill();
            }

            var updHelperFileName = Path.Combine(UpdaterSettings.CurDir, "updHelper.exe");
            var updHelperConfigFileName = Path.Combine(UpdaterSettings.CurDir, "updHelper.exe.config");
            var updHelperMessageFileName = Path.Combine(UpdaterSettings.CurDir, "updMsg.txt");

            // Phantom tray icons are cleared only when at least one helper file is left over; a
            // failure there is ignored.
            if (File.Exists(updHelperFileName) ||
                File.Exists(updHelperConfigFileName) ||
                File.Exists(updHelperMessageFileName))
            {
                try
                {
                    TrayIconBuster.TrayIconBuster.RemovePhantomIcons();
                }
                catch
                {
                    // ignore
                }
            }

            if (File.Exists(updHelperFileName))
            {
                // Not wrapped in its own try, so a failed delete reaches the outer catch and the
                // rest of startup is skipped.
                File.Delete(updHelperFileName);
            }

            if (File.Exists(updHelperConfigFileName))
            {
                File.Delete(updHelperConfigFileName);
            }

            // If file messages exist
            if (File.Exists(updHelperMessageFileName))
            {
                // The message file is deleted right after the balloon tip, so the tip appears once
                // per file.
                IconViewModel.ShowBalloonTip(
                    "ModPlus",
                    Language.GetItem(LangItem, "msg2"),
                    BalloonIcon.Info);
                File.Delete(updHelperMessageFileName);
            }

            // Exceptions reported through SupportProductInteraction go to
            // UpdaterHelpers.ProcessException; the action for exceptions without logging does
            // nothing.
            SupportProductInteraction.ExtensionsDirectory = UpdaterSettings.ExtensionsDirectory;
            SupportProductInteraction.ShowExceptionAction = exception => { UpdaterHelpers.ProcessException(exception); };
            SupportProductInteraction.ShowExceptionActionWithoutLog = _ => { };
            SupportProductInteraction.MessageForRengaNoPermissionException = string.Empty;

            // Loop: Running dependent applications
            new RunningDependentAppsChecker().StartLoop();

            // Big data checking loop
            CheckUpdatesOnStartup();
            // Each checker runs its own loop. The StartLoopAsync calls are not awaited, so
            // OnStartup reaches the statistics call while they run.
            new ByTimeUpdatesChecker().StartLoop();
            new NewsChecker().StartLoopAsync();
            new ExtFilesChecker().StartLoopAsync();
            new NewProductsChecker().StartLoopAsync();
            new SubscribeChecker().StartLoopAsync();
            new SettingsChecker().StartLoopAsync();

            // After closing program
            new UpdateAfterClosingChecker().StartLoop();

            // Watcher current product general version
            CurrentGeneralVersionWatcher.StartWatch();

            Statistic.SendUpdaterStarting();
        }
        catch (Exception exception)
        {
            MessageBox.Show("Error loading AutoUpdate Module: " + Environment.NewLine +
                            exception.Message + Environment.NewLine +
                            exception.StackTrace);

            ErrorsLogger.AddExceptionToLog(exception);
        }
    }

    /// <inheritdoc />
    protected override void OnExit(ExitEventArgs e)
    {
        // Cancels pending requests that use the shared token source; false means every registered
        // callback runs even if one throws.
        UpdaterHelpers.CancellationTokenSource.Cancel(false);

        // Сохранить настройки
        UpdaterSettings.SaveSettings();

        // Рудаление иконки из системного трея
        IconViewModel?.Dispose();

        base.OnExit(e);
    }

    /// <summary>
    /// Сохраняем в подпапку расширений cleaner
    /// </summary>
    public static void ExtractCleaner()
    {
        // Only the first running mpCleaner is looked at; it is written and started again once it
        // has exited.
        var cleaner = Process.GetProcessesByName("mpCleaner");
        // GetProcessesByName returns an empty array when no cleaner is running, and then the file
        // is written and started at once.
        if (cleaner.Any())
        {
            // Without EnableRaisingEvents the Exited event is never raised, and the cleaner would
            // not be restarted.
            cleaner[0].EnableRaisingEvents = true;
            cleaner[0].Exited += Cleaner_Exited;
        }
        else
            DoExtractCleaner();
    }

    private bool HasSameProcess()
    {
        // The session id keeps instances run by other logged-on users from counting. The check
        // uses > 1 because the current process is itself in the list.
        var currSessionId = Process.GetCurrentProcess().SessionId;
        return Process.GetProcessesByName("rensaRen").Count(p => p.SessionId == currSessionId) > 1;
    }

    private static async void CheckUpdatesOnStartup()
    {
        await Task.Run(async () =>
        {
            try
            {
                // Normally the first check waits 60 seconds. If the registry value
                // ImmediatelyRunCheck parses as true, it is reset to "False" and the wait is
                // skipped, so one request causes one immediate check.
                bool callFirstCheck = true;

                using (var settingsSubKey = Registry.CurrentUser.CreateSubKey(@"Software\ModPlus\AutoUpdater"))
                {
                    // GetValue returns an object; if the stored value is not a string, "as string"
                    // gives null, TryParse fails and the flag stays true.
                    if (bool.TryParse(settingsSubKey?.GetValue("ImmediatelyRunCheck", "False") as string,
                            out var immediatelyRunCheck)
                        && immediatelyRunCheck)
                    {
                        settingsSubKey?.SetValue("ImmediatelyRunCheck", "False");
                        callFirstCheck = false;
                    }
                }

                if (callFirstCheck)
                    await Task.Delay(60 * 1000);

                // CheckAndUpdateAll is queued on the UI thread through the dispatcher, and
                // awaiting the operation waits until it has run.
                if (Application.Current.Dispatcher != null)
                    await Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => { new Updater().CheckAndUpdateAll(false); }));
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        });
    }

    private static void Cleaner_Exited(object sender, EventArgs e)
    {
        DoExtractCleaner();
    }

    /// <summary>
    /// Any existing copy is replaced with the bytes embedded in the resources and then started; any
    /// failure in deleting, writing or starting is ignored.
    /// </summary>
    private static void DoExtractCleaner()
    {
        try
        {
            var path = Path.Combine(UpdaterSettings.ExtensionsDirectory, "mpCleaner.exe");
            if (File.Exists(path))
                File.Delete(path);
            File.WriteAllBytes(path, rensaRen.Properties.Resources.mpCleaner);
            Process.Start(path);
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Перенос в реестр информацию из конфиг-файла
    /// </summary>
    private static void ConfigFileToRegistry()
    {
        try
        {
            // The whole file is loaded and its stream closed before it is rewritten with
            // FileMode.Create, which truncates it. Only the elements that
            // TransferDataFromFileToRegistry did not remove are saved back.
            var configFile = Path.Combine(UpdaterSettings.UserDataDirectory, "mpConfig.mpcf");
            if (File.Exists(configFile))
            {
                XElement fileXel;
                using (var fs = new FileStream(configFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fileXel = XElement.Load(fs);
                }

                // Запись в реестр
                TransferDataFromFileToRegistry(ref fileXel);

                // сохранение config файла - удаление отслеживаемых данных
                using (var fs = new FileStream(configFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    fileXel.Save(fs);
                }
            }
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// ref is used because sections are removed from the same tree the caller saves. Each section
    /// is removed only after its values are written. If an exception stops the transfer, the
    /// message box shows it and the method returns normally, so the caller still saves the file.
    /// Sections already moved are then gone from the file, and the failing one stays.
    /// </summary>
    private static void TransferDataFromFileToRegistry(ref XElement configFileXel)
    {
        try
        {
            // User
            var modPlusUserXel = configFileXel.Element("User");
            if (modPlusUserXel != null)
            {
                // These attributes are copied under the same names; Login is the only one renamed,
                // to UserLogin.
                foreach (var attr in new[] { "RegestryVariant", "HDserialNo", "HDmodel", "gSub", "gName" })
                {
                    var xAttribute = modPlusUserXel.Attribute(attr);
                    if (xAttribute != null)
                        RegistryUtils.SetValue(attr, xAttribute.Value);
                }

                var login = modPlusUserXel.Attribute("Login");
                if (login != null)
                    RegistryUtils.SetValue("UserLogin", login.Value);
                modPlusUserXel.Remove();
            }

            // Config
            var configXel = configFileXel.Element("Config");
            if (configXel != null)
            {
                // Functions
                var functionsXel = configXel.Element("Functions");
                if (functionsXel != null)
                {
                    // A missing attribute gives null through ?. and that null is passed on to
                    // SavePluginData.
                    foreach (var xel in functionsXel.Elements("function"))
                        RegistryData.SavePluginData(xel.Attribute("Name")?.Value,
                            xel.Attribute("AvailProductExternalVersion")?.Value,
                            xel.Attribute("OnOff")?.Value);
                }

                // CUI
                var cuiXel = configXel.Element("CUI");
                if (cuiXel != null)
                    RegistryData.SaveCuiFromXElement("AutoCAD", cuiXel);

                // CUIRevit
                var cuiRevitXel = configXel.Element("CUIRevit");
                if (cuiRevitXel != null)
                    RegistryData.SaveCuiFromXElement("Revit", cuiRevitXel);

                configXel.Remove();
            }

            // Settings
            var mainSetXel = configFileXel.Element("Settings")?.Element("MainSet");
            if (mainSetXel != null)
            {
                foreach (var attr in new[]
                         {
                             "Ribbon", "FloatMenu", "ChkDrwsOnMnu", "Separator", "FloatMenuCollapseTo",
                             "DrawingsAlone", "DrawingsCollapseTo", "CurrentLanguage", "Palette", "PaletteFunctions",
                             "PaletteDrawings", "ChkQuietLoading"
                         })
                {
                    var xAttribute = mainSetXel.Attribute(attr);
                    if (xAttribute != null)
                        RegistryUtils.SetValue(attr, xAttribute.Value);
                }

                mainSetXel.Remove();
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show("Error Transfer Data From File To Registry: " + Environment.NewLine +
                            exception.Message + Environment.NewLine +
                            exception.StackTrace);
        }
    }

    private static void MoveDwgBase()
    {
        var srcPath = Path.Combine(UpdaterSettings.CurDir, "Data", "DwgBase");
        if (Directory.Exists(srcPath))
        {
            try
            {
                var destPath = UpdaterSettings.DwgBaseDirectory;
                // The old destination is deleted completely first, so the moved folder replaces it
                // instead of being merged with old files.
                if (Directory.Exists(destPath))
                    Directory.Delete(destPath, true);
                Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(srcPath, destPath);
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }
    }

    private static void MoveUninstallRecordInRegistry()
    {
        try
        {
            // Values are copied only when the current-user key lacks them, so values already there
            // win. Each value is then deleted from the machine-wide key, and failures to delete
            // values or the key are ignored.
            var localKey = Registry.LocalMachine.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ModPlus for AutoCAD and Revit");
            var currUserKey = Registry.CurrentUser.CreateSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ModPlus");

            if (localKey != null &&
                currUserKey != null)
            {
                using (localKey)
                {
                    using (currUserKey)
                    {
                        foreach (var valueName in localKey.GetValueNames())
                        {
                            if (currUserKey.GetValue(valueName) == null)
                                currUserKey.SetValue(valueName, localKey.GetValue(valueName));
                            try
                            {
                                localKey.DeleteValue(valueName);
                            }
                            catch
                            {
                                // ignore
                            }
                        }

                        try
                        {
                            Registry.LocalMachine.DeleteSubKey(
                                @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ModPlus for AutoCAD and Revit",
                                false);
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.ToString(), "ModPlus Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    private static bool CheckWritePermissionsForPluginFolder()
    {
        var currUser = new CurrentUserSecurity();
        // Checks Write access on UpdaterSettings.CurDir for the current user.
        return currUser.HasAccess(new DirectoryInfo(UpdaterSettings.CurDir), FileSystemRights.Write);
    }

    /// <summary>
    /// Переносит данные из старой папки в AppData в папку данных программы (UpdaterSettings.AppDataDirectory)
    /// </summary>
    private void RenameAppDataDirectory()
    {
        try
        {
            var appDataDirName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var oldDir = Path.Combine(appDataDirName, "ModPlus");
            var newDir = UpdaterSettings.AppDataDirectory;
            if (!Directory.Exists(oldDir))
                return;

            // Migration happens only when the old folder holds the icon file or a UserData folder;
            // otherwise it is left alone.
            if (!File.Exists(Path.Combine(oldDir, "ModPlus.ico")) &&
                !Directory.Exists(Path.Combine(oldDir, "UserData")))
                return;

            Directory.CreateDirectory(newDir);
            // The folder tree is recreated first, so every File.Move target folder exists.
            CreateSubDirectories(oldDir, newDir);
            foreach (var file in Directory.GetFiles(oldDir, "*", SearchOption.AllDirectories))
            {
                // Example: oldDir "...\Roaming\ModPlus" and file
                // "...\Roaming\ModPlus\UserData\a.txt" map to newDir + "\UserData\a.txt".
                // File.Move throws if the target already exists, and the outer catch then stops
                // the rest of the move.
                var fileToPath = file.Replace(oldDir, newDir);
                // Normal attributes clear read-only and similar flags before the file is moved.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Move(file, fileToPath);
            }

            var newPathToIcon = Path.Combine(newDir, "ModPlus.ico");
            if (File.Exists(newPathToIcon))
            {
                using (var uninstallSubKey =
                       Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\ModPlus"))
                {
                    // The uninstall entry's icon is pointed at the moved icon file.
                    uninstallSubKey?.SetValue("DisplayIcon", newPathToIcon);
                }
            }

            // Only the subfolders of the old folder are deleted; the old folder itself is kept,
            // and a folder that fails to delete is skipped.
            foreach (var dir in Directory.GetDirectories(oldDir, "*", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch
                {
                    // ignore
                }
            }
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Mirrors only the folder structure, depth first; no files are copied.
    /// </summary>
    private void CreateSubDirectories(string fromDirectory, string destDirectory)
    {
        foreach (var subDirectoryPath in
                 Directory.GetDirectories(fromDirectory, "*", SearchOption.TopDirectoryOnly))
        {
            var directoryName = Path.GetFileName(subDirectoryPath);
            var destSubDirectoryPath = Path.Combine(destDirectory, directoryName);
            Directory.CreateDirectory(destSubDirectoryPath);
            CreateSubDirectories(subDirectoryPath, destSubDirectoryPath);
        }
    }
}
