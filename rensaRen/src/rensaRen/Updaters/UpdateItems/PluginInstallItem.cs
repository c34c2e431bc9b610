/*
 * Entry for a plugin not installed yet; Install starts false so it must be chosen. It also
 * supplies a category icon and a command that opens the plugin's web page.
 */
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace rensaRen.Updaters.UpdateItems
{
    public class PluginInstallItem : BaseUpdateItem, IPluginData
    {
        public PluginInstallItem()
            : base(false)
        {
        }

        public double Price { get; set; }

        public string Description { get; set; }

        public string AvailProductExternalVersion { get; set; }

        public string ProductFor { get; set; }

        /// <summary>
        /// A new image is built on each read from a pack URI made from ProductFor.
        /// </summary>
        public BitmapImage ProductImage => new BitmapImage(
            new System.Uri($"pack://application:,,,/rensaRen;component/Resources/{ProductFor}Category_32x32.png"));

        public ICommand GoToPluginPageCommand =>
            new NotifyIconViewModel.DelegateCommand(() =>
            {
                var link = "https://lanletro.org/";
                // The address gets a segment for each known ProductFor value, then the lower-cased
                // Name; an unknown kind adds no segment. Process.Start opens it with the system's
                // default handler.
                if (ProductFor == "AutoCAD")
                    link += "autocadplugins/";
                else if (ProductFor == "Revit")
                    link += "revitplugins/";
                else if (ProductFor == "Renga")
                    link += "rengaplugins/";

                link += Name.ToLower();

                Process.Start(link);
            });
    }
}
