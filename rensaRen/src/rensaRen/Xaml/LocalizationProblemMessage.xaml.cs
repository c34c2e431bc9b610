namespace rensaRen.Xaml
{
    /// <summary>
    /// Tells that no language file could be downloaded or found
    /// </summary>
    public partial class LocalizationProblemMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LocalizationProblemMessage()
        {
            InitializeComponent();
        }
    }
}
