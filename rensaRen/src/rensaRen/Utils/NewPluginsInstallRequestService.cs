/*
 * Asks the user which newly available plugins to install, or marks all of them for installation
 * when automatic install is on. One window is shared through a static field. A request made while
 * it is open only brings it to the front, and every caller waits until it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using rensaRen.Updaters.UpdateItems;
using rensaRen.Xaml;

namespace rensaRen.Utils
{
    internal class NewPluginsInstallRequestService
    {
        private static NewPlugins _win;

        /// <summary>
        /// An empty list returns at once. When the window is already open, the new request's items
        /// are not passed to it.
        /// </summary>
        public static async Task Request(List<PluginInstallItem> installItems)
        {
            if (!installItems.Any())
                return;

            if (UpdaterSettings.AutoInstallNewPlugins)
            {
                foreach (var item in installItems)
                {
                    item.Install = true;
                }

                return;
            }

            if (_win == null)
            {
                UpdaterHelpers.IsAskingUserForInstallNewFunctions = true;
                _win = new NewPlugins(installItems);
                _win.Closed += WinOnClosed;
                _win.Show();
            }
            else
            {
                _win.Activate();
            }

            // Polls every 100 ms until the Closed handler clears the field.
            while (_win != null)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Clears the shared window and the asking flag, which releases every waiting caller.
        /// </summary>
        private static void WinOnClosed(object sender, EventArgs e)
        {
            _win = null;
            UpdaterHelpers.IsAskingUserForInstallNewFunctions = false;
        }
    }
}
