namespace rensaRen.Xaml
{
    /// <summary>
    /// Shows an html error page of the server (once per run)
    /// </summary>
    public partial class HtmlException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="html">The page</param>
        public HtmlException(string html)
        {
            InitializeComponent();
            UpdaterHelpers.IsShowedHtmlExceptionMessage = true;
            Loaded += (_, _) => Browser.NavigateToString(html);
        }
    }
}
