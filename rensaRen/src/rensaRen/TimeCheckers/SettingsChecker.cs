/*
 * Reloads UpdaterSettings every 60 minutes, the first time 30 minutes after start, until the
 * shared token is cancelled, which ends the task through the pending wait.
 */
using System;
using System.Threading.Tasks;

namespace rensaRen.TimeCheckers
{
    internal class SettingsChecker
    {
        public Task StartLoopAsync()
        {
            return Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromMinutes(30), token);                 
                    UpdaterSettings.LoadSettings();
                    await Task.Delay(TimeSpan.FromMinutes(30), token);
                }
            });
        }
    }
}
