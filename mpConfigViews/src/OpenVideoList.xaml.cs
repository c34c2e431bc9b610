/*
 * Window that lets the user choose among several demonstration videos. When the content renders,
 * the combo box gets one numbered item per URL and the first item is selected. Each selection
 * change sends that item's URL to the embedded browser and to the hyperlink, so "open" and the
 * video shown stay matched. Closing disposes the browser so playback stops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Hyperlink = System.Windows.Documents.Hyperlink;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace mpConfig.Views
{
    /// <summary>
    /// Логика взаимодействия для OpenVideoList.xaml
    /// </summary>
    public partial class OpenVideoList
    {
        private readonly List<string> _urls;

        /// <inheritdoc />
        /// <param name="urls">Коллекция URL-адресов видеодемонстраций</param>
        public OpenVideoList(List<string> urls)
        {
            InitializeComponent();
            Title = LanleTroAPI.Language.GetItem("Configurator", "header37");
            Hyperlink.Inlines.Add(LanleTroAPI.Language.GetItem("AutoUpdater", "open"));
            _urls = urls;
        }

        private void OpenVideo_OnLoaded(object sender, RoutedEventArgs e)
        {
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
            var videoText = LanleTroAPI.Language.GetItem(App.LangItem, "header37");
            // number
            for (int i = 0; i < _urls.Count; i++)
            {
                // Items are numbered from 1. With three URLs the labels end in №1, №2 and №3, and
                // each Tag holds its own URL.
                CbCurrentVideo.Items.Add(new ComboBoxItem
                {
                    Content = $"{videoText} №{i + 1}",
                    Tag = _urls[i]
                });
            }

            // Selecting index 0 raises SelectionChanged, which navigates to the first video.
            CbCurrentVideo.SelectedIndex = 0;
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(((Hyperlink)sender).NavigateUri.ToString());
        }

        private void CbCurrentVideo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, and no navigation is made.
            if (sender is ComboBox cb && cb.SelectedIndex != -1)
            {
                SwitchVideo(((ComboBoxItem)cb.SelectedItem).Tag.ToString());
            }
        }

        private void SwitchVideo(string url)
        {
            UpdateLayout();
            // The browser and the hyperlink are updated together, so opening the link externally
            // shows the video that is playing.
            WebBrowser.Navigate(new Uri(url));

            // Add event to hyperlink
            Hyperlink.NavigateUri = new Uri(url);
        }
    }
}
