using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using rensaRen.Utils;
using rensaRen.Web;

namespace rensaRen.Xaml
{
    /// <summary>
    /// History of the changes of the components and plugins, with which versions are installed
    /// </summary>
    public partial class ChangeStory
    {
        private const string ChangeStoryUrl = "https://storage.cadtools.example/ChangeStory/ChangeStory.xml";

        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeStory()
        {
            InitializeComponent();
            Loaded += async (_, _) =>
            {
                var file = Path.Combine(UpdaterSettings.TemporaryDirectory, "ChangeStory.xml");
                var items = new List<ChangeStoryItem>();
                try
                {
                    using (var client = WebUtils.GetWebClient())
                        await client.DownloadRetryingAsync(WebUtils.ApplyServerUrl(ChangeStoryUrl), file);
                    foreach (var element in XElement.Load(file).Elements())
                    {
                        try
                        {
                            items.Add(new ChangeStoryItem(element));
                        }
                        catch (Exception exception)
                        {
                            UpdaterHelpers.ProcessException(exception);
                        }
                    }
                }
                catch (Exception exception)
                {
                    UpdaterHelpers.ProcessException(exception);
                }

                LbItems.ItemsSource = items;
            };
        }
    }
}
