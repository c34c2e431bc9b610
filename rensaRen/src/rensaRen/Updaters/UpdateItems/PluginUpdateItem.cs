/*
 * Selected-by-default update entry for an installed plugin; ProductFor and
 * AvailProductExternalVersion locate both the download and the local DLL.
 */
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Updaters.UpdateItems
{
    public class PluginUpdateItem : BaseUpdateItem, IPluginData
    {
        public PluginUpdateItem()
            : base(true)
        {
        }

        public string AvailProductExternalVersion { get; set; }

        public string ProductFor { get; set; }

    }
}
