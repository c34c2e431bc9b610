using rensaRen.Utils;

namespace rensaRen.Xaml
{
    /// <summary>
    /// History of the changes of the components and plugins, with which versions are installed
    /// </summary>
    public partial class ChangeStory
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeStory()
        {
            InitializeComponent();
            Loaded += async (_, _) => LbItems.ItemsSource = await ChangeStoryItem.LoadAllAsync();
        }
    }
}
