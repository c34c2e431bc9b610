using System.Threading.Tasks;
using System.Windows;

namespace LanleTroAPI.Windows
{
    /// <summary>
    /// Window with the user's sign-in state and licences
    /// </summary>
    public partial class UserInfoWindow
    {
        /// <summary>
        /// Create the window
        /// </summary>
        public UserInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Show a running progress bar while the task runs
        /// </summary>
        public async Task InvokeWithIndeterminateProgress(Task task)
        {
            Progress.Visibility = Visibility.Visible;
            try
            {
                await task;
            }
            finally
            {
                Progress.Visibility = Visibility.Collapsed;
            }
        }
    }
}
