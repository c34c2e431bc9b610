/*
 * Warning window that closes from its OK button. Its resource dictionary is given the language
 * provider so localized strings in the XAML resolve.
 */
using System.Windows;

namespace mpConfig.Views
{
    /// <summary>
    /// Логика взаимодействия для NotSignedWarning.xaml
    /// </summary>
    public partial class NotSignedWarning
    {
        /// <inheritdoc />
        public NotSignedWarning()
        {
            InitializeComponent();
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
