/*
 * A user control that only loads its XAML, applies the shared style to its resources and attaches
 * language providers for the default and "LangCommon" dictionaries.
 */
using System.Windows.Controls;
using LanleTroAPI.Windows.Helpers;

namespace LanleTroAPI.Windows.Controls
{
    /// <summary>
    /// Логика взаимодействия для OrgSettingsInfoCard.xaml
    /// </summary>
    public partial class OrgSettingsInfoCard : UserControl
    {
        public OrgSettingsInfoCard()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
