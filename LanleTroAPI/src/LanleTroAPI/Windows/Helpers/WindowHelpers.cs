using System.Windows;
using LanleTroStyle;

namespace LanleTroAPI.Windows.Helpers
{
    /// <summary>
    /// Helpers for windows and controls
    /// </summary>
    public static class WindowHelpers
    {
        /// <summary>
        /// Give the resources the theme chosen in the settings
        /// </summary>
        public static void ChangeStyleForResourceDictionary(ResourceDictionary resources)
        {
            ThemeManager.ChangeTheme(resources, ThemeManager.GetTheme(Variables.ConfiguratorStyle));
        }
    }
}
