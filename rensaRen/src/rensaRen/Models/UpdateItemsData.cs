/*
 * Holds the update items from one check, with a flag for important updates; it reports whether any
 * item is marked for install and deletes each item's downloaded folder under the installation
 * directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using rensaRen.Updaters.UpdateItems;

namespace rensaRen.Models
{
    public class UpdateItemsData
    {
        public List<BaseUpdateItem> UpdateItems { get; set; } = new List<BaseUpdateItem>();

        public bool HasImportantUpdates { get; set; }

        public bool HasUpdatesToInstall() => UpdateItems.Any(i => i.Install);

        public void DeleteDownloadedUpdates()
        {
            var installDirectory = UpdaterSettings.InstallationDirectory;
            foreach (var updateItem in UpdateItems)
            {
                var directory = Path.Combine(installDirectory, updateItem.UpdatesFolder);
                // A folder that can't be deleted is skipped silently, so the remaining items are
                // still cleaned.
                try
                {
                    if (Directory.Exists(directory))
                        Directory.Delete(directory, true);
                }
                catch
                {
                    // do nothing
                }
            }
        }
    }
}
