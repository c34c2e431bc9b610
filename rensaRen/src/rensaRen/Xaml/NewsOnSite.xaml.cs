using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Balloon of a news item of the site; the item is recorded as shown (HKCU\Software\LanleTro\News\{id})
    /// </summary>
    public partial class NewsOnSite
    {
        private readonly string _url;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Title of the news item</param>
        /// <param name="id">Id of the news item</param>
        /// <param name="url">Page of the news item</param>
        public NewsOnSite(string name, string id, string url)
        {
            InitializeComponent();
            TbName.Text = name;
            _url = url;
            Registry.CurrentUser.CreateSubKey($@"Software\LanleTro\News\{id}")?.Dispose();
        }

        private void Open_OnClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_url))
                Process.Start(_url);
            Close_OnClick(sender, e);
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            if (Parent is Popup popup)
                popup.IsOpen = false;
        }
    }
}
