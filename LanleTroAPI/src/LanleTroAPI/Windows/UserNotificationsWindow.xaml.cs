namespace LanleTroAPI.Windows
{
    /// <summary>
    /// Window of the news notification settings
    /// </summary>
    public partial class UserNotificationsWindow
    {
        /// <summary>
        /// Create the window
        /// </summary>
        public UserNotificationsWindow()
        {
            InitializeComponent();
        }
    }
}
