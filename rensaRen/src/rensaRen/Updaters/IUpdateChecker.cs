/*
 * Source that checks for updates and returns the update items it found.
 */
using System.Collections.Generic;
using rensaRen.Updaters.UpdateItems;

namespace rensaRen.Updaters
{
    public interface IUpdateChecker
    {
        List<BaseUpdateItem> CheckForUpdates();
    }
}
