/*
 * Selected-by-default entry carrying a Url and the path of a downloaded installation file.
 */
namespace rensaRen.Updaters.UpdateItems
{
    public class UpdaterUpdateItem : BaseUpdateItem
    {
        public UpdaterUpdateItem()
            : base(true)
        {
        }

        public string Url { get; set; }

        public string DownloadedInstallationFile { get; set; }
    }
}
