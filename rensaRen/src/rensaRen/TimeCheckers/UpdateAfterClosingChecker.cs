/*
 * Polls every five seconds on a background task. Once UpdateAfterClosing is set while no window,
 * update run or dependency app is open, it clears the flag and starts a full update check on the
 * UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using rensaRen.Utils;

namespace rensaRen.TimeCheckers
{
    public class UpdateAfterClosingChecker
    {
        /// <summary>
        /// Cancellation makes Task.Delay throw; the catch passes that to ProcessException, and the
        /// while condition then ends the loop.
        /// </summary>
        public async void StartLoop()
        {
            await Task.Run(async () =>
            {
                var cancellationToken = UpdaterHelpers.CancellationTokenSource.Token;

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
                        if (UpdaterHelpers.IsAnyWindowOpen() || UpdaterHelpers.IsUpdatingProcess)
                            continue;
                        if (!UpdaterHelpers.UpdateAfterClosing)
                            continue;
                        // Check dependency apps
                        if (DependencyAppsWorkStatus.IsAnyOpen())
                            continue;

                        // The flag is cleared before dispatching, so the next pass five seconds
                        // later doesn't queue a second run.
                        UpdaterHelpers.UpdateAfterClosing = false;
                        if (Application.Current.Dispatcher != null)
                            await Application.Current.Dispatcher.BeginInvoke((Action)delegate
                            {
                                var updater = new Updater();
                                updater.CheckAndUpdateAll(false);
                            });
                    }
                    catch (Exception exception)
                    {
                        UpdaterHelpers.ProcessException(exception);
                    }
                }
            });
        }
    }
}
