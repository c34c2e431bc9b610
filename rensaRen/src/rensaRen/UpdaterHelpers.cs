using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Hardcodet.Wpf.TaskbarNotification;
using LanleTroAPI.Windows;
using Microsoft.Win32;
using rensaRen.Updaters;
using rensaRen.Updaters.UpdateItems;
using rensaRen.Utils;
using rensaRen.Web.Dto;

namespace rensaRen
{
    /// <summary>
    /// State shared by the tray program's parts, and the helpers they use
    /// </summary>
    public static class UpdaterHelpers
    {
        private const string StartupKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string StartupValue = "LanleTroAutoUpdater";
        private static Exception _balloonException;
        private static bool _isSubscribedOnBalloonClick;

        /// <summary>
        /// Cancelled when the program ends or its update helper takes over
        /// </summary>
        public static CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// Updates are downloaded but wait for the host programs to close
        /// </summary>
        public static bool HasNotInstalledDownloadedInstallFiles { get; set; }

        /// <summary>
        /// The new plugins window is open
        /// </summary>
        public static bool IsAskingUserForInstallNewFunctions { get; set; }

        /// <summary>
        /// The html error page was shown
        /// </summary>
        public static bool IsShowedHtmlExceptionMessage { get; set; }

        /// <summary>
        /// The subscription ending notice was shown
        /// </summary>
        public static bool IsShowedSubscribeEndingMessage { get; set; }

        /// <summary>
        /// An update check is running
        /// </summary>
        public static bool IsUpdatingProcess { get; set; }

        /// <summary>
        /// Check and install updates when the host programs are closed
        /// </summary>
        public static bool UpdateAfterClosing { get; set; }

        /// <summary>
        /// Records plugins that weren't installed as switched off
        /// </summary>
        public static void AddToRegistry(List<PluginInstallItem> pluginInstallItems)
        {
            foreach (var item in pluginInstallItems)
            {
                try
                {
                    RegistryData.SavePluginData(item.Name, item.AvailProductExternalVersion, bool.FalseString);
                }
                catch (Exception exception)
                {
                    ProcessException(exception);
                }
            }
        }

        /// <summary>
        /// Stores the standard menu of a product (CurDir\Data\Cui\{product}.xml, shipped with the data) as the
        /// product's menu in the registry
        /// </summary>
        /// <param name="product">AutoCAD or Revit</param>
        /// <param name="errors">Errors of the update</param>
        public static void FillStandardCui(string product, List<KeyError> errors)
        {
            try
            {
                var file = Path.Combine(UpdaterSettings.CurDir, "Data", "Cui", product + ".xml");
                if (File.Exists(file))
                    RegistryData.SaveCuiFromXElement(product, XElement.Load(file));
            }
            catch (Exception exception)
            {
                errors.Add(KeyError.ErrorUpdatePluginDataInRegistry);
                ProcessException(exception);
            }
        }

        /// <summary>
        /// Published remote plugins of which no version is installed
        /// </summary>
        public static IEnumerable<PluginDto> GetMissedPlugins(List<PluginDto> remotePlugins)
        {
            return remotePlugins.Where(p => p.IsPublished && !PluginVersions(p).Any(v =>
                !string.IsNullOrEmpty(UpdatesInstaller.GetPluginFile(p.Name, v, p.ProductFor.ToString()))));
        }

        /// <summary>
        /// Extracts the installation files (.mpif are zip archives) into the installation folder; a file that is
        /// there with a higher version is kept
        /// </summary>
        /// <param name="mpifFiles">Installation files</param>
        /// <param name="skipExceptionsWhenUnpack">A file that can't be written doesn't stop the others</param>
        /// <param name="destinationDirectory">Folder to extract to; null: <see cref="UpdaterSettings.CurDir"/></param>
        /// <returns>True when every file was extracted</returns>
        public static async Task<bool> InstallMpif(
            IEnumerable<string> mpifFiles, bool skipExceptionsWhenUnpack = false, string destinationDirectory = null)
        {
            try
            {
                foreach (var mpifFile in mpifFiles)
                {
                    using (var archive = ZipFile.OpenRead(mpifFile))
                        await archive.ExtractToDirectory(destinationDirectory ?? UpdaterSettings.CurDir, skipExceptionsWhenUnpack);
                }

                return true;
            }
            catch (Exception exception)
            {
                ProcessException(exception);
                return false;
            }
        }

        /// <summary>
        /// A window of the program is open
        /// </summary>
        public static bool IsAnyWindowOpen()
        {
            var application = Application.Current;
            return application != null && application.Dispatcher.Invoke(() => application.Windows.Count > 0);
        }

        /// <summary>
        /// An update is important when its major or minor version is ahead
        /// </summary>
        public static bool IsImportantUpdate(Version remote, Version local)
        {
            return remote.Major > local.Major || (remote.Major == local.Major && remote.Minor > local.Minor);
        }

        /// <summary>
        /// Logs an exception for the error report
        /// </summary>
        public static void ProcessException(Exception exception, string additionalMessage = null)
        {
            ErrorsLogger.AddExceptionToLog(exception, additionalMessage);
        }

        /// <summary>
        /// Starts the program at sign-in (or not)
        /// </summary>
        public static void RegisterInStartup(bool register)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(StartupKey))
                {
                    if (register)
                        key?.SetValue(StartupValue, $"\"{Path.Combine(UpdaterSettings.CurDir, "rensaRen.exe")}\"");
                    else
                        key?.DeleteValue(StartupValue, false);
                }
            }
            catch (Exception exception)
            {
                ProcessException(exception);
            }
        }

        /// <summary>
        /// Shows a balloon tip of the tray icon; with an exception, a click on the balloon shows it
        /// </summary>
        public static void ShowBalloonTip(string title, string message, BalloonIcon icon, Exception exception)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                _balloonException = exception;
                if (!_isSubscribedOnBalloonClick)
                {
                    _isSubscribedOnBalloonClick = true;
                    App.IconViewModel.SubscribeOnTrayBalloonTipClicked(() =>
                    {
                        if (_balloonException != null)
                            ExceptionBox.Show(_balloonException);
                    });
                }

                App.IconViewModel.ShowBalloonTip(title, message, icon);
            });
        }

        /// <summary>
        /// Shows an element as a balloon of the tray icon
        /// </summary>
        /// <param name="balloon">Element</param>
        /// <param name="animation">Animation</param>
        /// <param name="timeout">Milliseconds until it closes; null: it stays until closed</param>
        public static void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout = null)
        {
            App.IconViewModel.ShowCustomBalloon(balloon, animation, timeout);
        }

        /// <summary>
        /// Removes the "downloaded from the internet" mark (Zone.Identifier stream) of the files in a folder
        /// </summary>
        public static void UnblockPath(string path)
        {
            try
            {
                foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                    DeleteFile(file + ":Zone.Identifier");
            }
            catch (Exception exception)
            {
                ProcessException(exception);
            }
        }

        /// <summary>
        /// External versions of a remote plugin; one empty version for a plugin without them (Renga)
        /// </summary>
        internal static IEnumerable<string> PluginVersions(PluginDto plugin) =>
            plugin.AvailProductExternalVersion?.Any() == true ? plugin.AvailProductExternalVersion : new List<string> { string.Empty };

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeleteFile(string path);
    }
}
