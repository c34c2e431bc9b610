namespace rensaRen.Xaml
{
    /// <summary>
    /// Progress of the downloads and installs of an update
    /// </summary>
    public partial class ProgressWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
