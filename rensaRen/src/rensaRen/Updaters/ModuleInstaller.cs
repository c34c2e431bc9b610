/*
 * Installs an updater update by reusing a downloaded installation file, or by downloading it into
 * a Temp folder under UpdaterSettings.CurDir. If an installation file then exists, it writes the
 * helper executable and its config from embedded resources, signals the shared UpdaterHelpers
 * cancellation source, sets a per-user registry flag to "True" and starts the helper. These launch
 * steps run only after the file and the helper both exist. Errors go to
 * UpdaterHelpers.ProcessException and are not rethrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using rensaRen.Web;

namespace rensaRen.Updaters
{
    public class ModuleInstaller
    {
        /// <summary> Путь к последней версии утилиты обновления </summary>
        public static readonly string UpdateHelper = Path.Combine(UpdaterSettings.CurDir, "updHelper.exe");

        public async Task Install(StorageApiClient storageClient, UpdateItems.UpdaterUpdateItem updaterUpdateItem)
        {
            // A null item means nothing to install, and the method returns before the Temp folder
            // is created.
            if (updaterUpdateItem == null)
                return;

            try
            {
                var tempDir = Path.Combine(UpdaterSettings.CurDir, "Temp");
                Directory.CreateDirectory(tempDir);

                // A previously downloaded file is reused when it exists; otherwise the target is
                // Temp plus InstallationFileName, which is downloaded only if that file is absent
                // too.
                var installFilePath = File.Exists(updaterUpdateItem.DownloadedInstallationFile)
                    ? updaterUpdateItem.DownloadedInstallationFile
                    : Path.Combine(tempDir, updaterUpdateItem.InstallationFileName);

                if (!File.Exists(installFilePath))
                {
                    try
                    {
                        using var stream = await storageClient.DownloadAutoUpdaterMpif(updaterUpdateItem.InstallationFileName);
                        if (stream is null || stream.Length == 0)
                        {
                            // error
                        }
                        else
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            // FileMode.Create overwrites any file already at that path.
                            using (var fileStream = new FileStream(
                                       installFilePath, FileMode.Create))
                            {
                                stream.Position = 0;
                                await stream.CopyToAsync(fileStream);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Download failures are reported but not rethrown; the File.Exists check
                        // below then skips installation when nothing was written.
                        UpdaterHelpers.ProcessException(exception);
                    }
                }

                if (File.Exists(installFilePath))
                {
                    // The helper is rewritten from resources on every install; if that write fails
                    // and no earlier copy exists, nothing is started.
                    ExtractUpdater();
                    if (File.Exists(UpdateHelper))
                    {
                        UpdaterHelpers.CancellationTokenSource.Cancel();

                        using (var dataKey = Registry.CurrentUser.CreateSubKey(
                                   "Software\\ModPlus\\AutoUpdater"))
                        {
                            // The null-conditional skips the write if CreateSubKey returns null.
                            dataKey?.SetValue("ImmediatelyRunCheck", "True");
                        }

                        System.Diagnostics.Process.Start(UpdateHelper);
                    }
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);

                // After any other failure the whole Temp folder is removed, so a file left in it
                // is not reused on the next run.
                if (Directory.Exists(Path.Combine(UpdaterSettings.CurDir, "Temp")))
                    Directory.Delete(Path.Combine(UpdaterSettings.CurDir, "Temp"), true);
            }
        }

        public static void ExtractUpdater()
        {
            // Access and security errors are swallowed silently, leaving any existing helper files
            // in place; only other errors are reported.
            try
            {
                File.WriteAllBytes(UpdateHelper, Properties.Resources.updHelper);
                File.WriteAllText(Path.Combine(UpdaterSettings.CurDir, "updHelper.exe.config"), Properties.Resources.updHelper_exe);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }
    }
}
