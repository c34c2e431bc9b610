namespace LanleTroAPI.Windows
{
    /// <summary>
    /// Window that mails the user's feedback
    /// </summary>
    public partial class FeedbackWindow
    {
        /// <summary>
        /// Create the window
        /// </summary>
        public FeedbackWindow()
        {
            InitializeComponent();
        }
    }
}
