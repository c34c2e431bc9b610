/*
 * Window that plays one demonstration video. The URL given at construction is kept until the
 * content has rendered. It is then loaded into the embedded browser and set as the hyperlink
 * target, and a click on the hyperlink opens it through the shell. Closing disposes the browser so
 * playback stops.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace mpConfig.Views
{
    /// <summary>
    /// Логика взаимодействия для OpenVideo.xaml
    /// </summary>
    public partial class OpenVideo
    {
        private readonly string _url;

        /// <inheritdoc />
        /// <param name="url">URL-адрес видеодемонстрации</param>
        public OpenVideo(string url)
        {
            InitializeComponent();
            Title = LanleTroAPI.Language.GetItem("Configurator", "header37");
            Hyperlink.Inlines.Add(LanleTroAPI.Language.GetItem("AutoUpdater", "open"));
            _url = url;
        }

        private void OpenVideo_OnLoaded(object sender, RoutedEventArgs e)
        {
            // After the first layout has sized the window to its content, Manual stops the size
            // following the content, so the user can resize it.
            SizeToContent = SizeToContent.Manual;
        }

        private void OpenVideo_OnClosing(object sender, CancelEventArgs e)
        {
            // Any error from disposing the browser is swallowed, so the window still closes.
            try
            {
                // уничтожаем чтобы звук не играл
                WebBrowser.Dispose();
            }
            catch
            {
                // ignore
            }
        }

        private void OpenVideo_OnContentRendered(object sender, EventArgs e)
        {
            UpdateLayout();
            // new Uri throws UriFormatException for a relative or malformed string.
            WebBrowser.Navigate(new Uri(_url));

            // Add event to hyperlink
            Hyperlink.NavigateUri = new Uri(_url);
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(((System.Windows.Documents.Hyperlink)sender).NavigateUri.ToString());
        }
    }
}
