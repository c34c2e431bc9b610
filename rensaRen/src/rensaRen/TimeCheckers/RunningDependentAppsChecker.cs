/*
 * Once a second, unless an update is running or downloaded install files are still waiting, asks
 * Updater on the UI thread to check the dependent applications and refresh the tray icon.
 * StartLoop is async void, so callers cannot await it; failures go to ProcessException, and
 * cancelling the shared token ends the loop.
 */
using System;
using System.Windows;

namespace rensaRen.TimeCheckers
{
    public class RunningDependentAppsChecker
    {
        public async void StartLoop()
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Ожидание не обязательно
                        await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(1), token);

                        // Не проверять запущенные приложения при процессе обновления
                        if (UpdaterHelpers.IsUpdatingProcess) 
                            continue;

                        // Не проверять запущенные приложения, если есть необновленные файлы
                        if (UpdaterHelpers.HasNotInstalledDownloadedInstallFiles)
                            continue;
                        
                        var dispatcher = Application.Current.Dispatcher;
                        if (dispatcher != null)
                        {
                            // Awaiting the operation keeps one check at a time; the next
                            // one-second wait starts only after the icon update has run.
                            await dispatcher.BeginInvoke(new Action(() =>
                            {
                                Updater.CheckDependAppsAndChangeTryIcon(false);
                            }));
                        }
                    }
                    catch (Exception e)
                    {
                        UpdaterHelpers.ProcessException(e);
                    }
                }
            });
        }
    }
}
