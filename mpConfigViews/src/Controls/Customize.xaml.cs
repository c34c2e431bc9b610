namespace mpConfig.Views.Controls
{
    /// <summary>
    /// Customisation of the menu: the product whose menu is customised
    /// </summary>
    public partial class Customize
    {
        /// <inheritdoc />
        public Customize()
        {
            InitializeComponent();
        }
    }
}
