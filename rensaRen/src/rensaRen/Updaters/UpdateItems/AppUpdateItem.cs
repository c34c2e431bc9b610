/*
 * Update entry for an application component; Install starts true, so it is selected by default.
 */
namespace rensaRen.Updaters.UpdateItems
{
    public class AppUpdateItem : BaseUpdateItem
    {
        public AppUpdateItem()
            : base(true)
        {
        }

        public string Url { get; set; }

        public string Product { get; set; }
    }
}
