/*
 * Every 30 minutes of idle time, refreshes the shared external files on the UI thread through
 * ExtFilesUpdate, using a newly created storage client and update API client that are disposed
 * after each run. The loop uses the same busy polling, shared cancellation token and error
 * reporting as the other timed checkers.
 */
using System;
using System.Windows;
using rensaRen.Updaters;
using rensaRen.Web;

namespace rensaRen.TimeCheckers
{
    public class ExtFilesChecker
    {
        public System.Threading.Tasks.Task StartLoopAsync()
        {
            return System.Threading.Tasks.Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // While a window is open or an update runs, this rechecks every 10 seconds
                        // instead of starting the 30-minute wait.
                        if (UpdaterHelpers.IsAnyWindowOpen() || UpdaterHelpers.IsUpdatingProcess)
                        {
                            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(10), token);
                            continue;
                        }

                        await System.Threading.Tasks.Task.Delay(TimeSpan.FromMinutes(30), token);

                        // Если обновления не установлены при закрытии программы - проверяем и устанавливаем
                        if (!UpdaterHelpers.UpdateAfterClosing)
                        {
                            if (Application.Current.Dispatcher != null)
                                await Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                                {
                                    // The action runs on the dispatcher after this loop's catch has
                                    // been left, so its failures are handled here.
                                    try
                                    {
                                        // The action is an async lambda, so awaiting the
                                        // dispatcher operation returns once the action reaches its
                                        // first await; the update may still be running when the
                                        // next wait begins.
                                        using (var storageClient = StorageApiClient.CreateClient())
                                        using (var apiClient = await UpdateApiClient.CreateClientAsync())
                                        {
                                            var extFilesUpdater = new ExtFilesUpdate();

                                            // Both clients stay open until this await finishes,
                                            // because the using blocks are left only afterwards.
                                            await extFilesUpdater.UpdateExtGeneralFiles(apiClient, storageClient, null);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        UpdaterHelpers.ProcessException(e);
                                    }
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
