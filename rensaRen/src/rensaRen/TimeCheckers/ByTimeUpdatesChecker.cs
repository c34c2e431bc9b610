/*
 * Runs a background loop that, while no window is open and no update is in progress, waits a
 * user-chosen interval and then runs a full update check on the UI thread. Cancelling the shared
 * token from UpdaterHelpers ends the loop, and every failure, including that cancellation thrown
 * by the wait, goes to UpdaterHelpers.ProcessException.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using rensaRen.Web;

namespace rensaRen.TimeCheckers
{
    public class ByTimeUpdatesChecker
    {
        /// <summary>
        /// Wait lengths in milliseconds, indexed by UpdaterSettings.UpdateCheckTime, so the setting
        /// must be 0 to 4; for example 2 gives 2 * 60 * 60 * 1000 = 7,200,000 ms, two hours.
        /// </summary>
        private static readonly List<int> Intervals = new List<int>
            {
                30 * 60 * 1000,
                60 * 60 * 1000,
                2 * 60 * 60 * 1000,
                4 * 60 * 60 * 1000,
                8 * 60 * 60 * 1000,
            };

        public System.Threading.Tasks.Task StartLoop()
        {
            return System.Threading.Tasks.Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Polls every 10 seconds while busy, so the long wait starts only once the
                        // app is idle.
                        if (UpdaterHelpers.IsAnyWindowOpen() || UpdaterHelpers.IsUpdatingProcess)
                        {
                            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(10), token);
                            continue;
                        }

                        await System.Threading.Tasks.Task.Delay(Intervals[UpdaterSettings.UpdateCheckTime], token);

                        // Если обновления не установлены при закрытии программы - проверяем и устанавливаем
                        if (!UpdaterHelpers.UpdateAfterClosing)
                        {
                            if (Application.Current.Dispatcher != null)
                                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // Проверяем все
                                    var updater = new Updater();
                                    updater.CheckAndUpdateAll(false);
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
