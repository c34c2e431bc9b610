using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LanleTroStyle
{
    /// <summary>
    /// A colour theme: a named resource dictionary of the system brushes that the plain controls use
    /// </summary>
    public class Theme
    {
        /// <summary>
        /// Create a theme
        /// </summary>
        public Theme(string name, Color background, Color foreground)
        {
            Name = name;
            Resources = new ResourceDictionary
            {
                [SystemColors.WindowBrushKey] = new SolidColorBrush(background),
                [SystemColors.ControlBrushKey] = new SolidColorBrush(background),
                [SystemColors.WindowTextBrushKey] = new SolidColorBrush(foreground),
                [SystemColors.ControlTextBrushKey] = new SolidColorBrush(foreground)
            };
        }

        /// <summary>
        /// Theme name, as stored in the settings
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Theme resources
        /// </summary>
        public ResourceDictionary Resources { get; }
    }

    /// <summary>
    /// Arguments of <see cref="ThemeManager.IsThemeChanged"/>
    /// </summary>
    public class ThemeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Create the arguments
        /// </summary>
        public ThemeChangedEventArgs(Theme theme) => Theme = theme;

        /// <summary>
        /// The new theme
        /// </summary>
        public Theme Theme { get; }
    }

    /// <summary>
    /// Changes the theme of resource dictionaries
    /// </summary>
    public static class ThemeManager
    {
        private static readonly List<Theme> Themes = new List<Theme>
        {
            new Theme("Light", Colors.White, Colors.Black),
            new Theme("Dark", Color.FromRgb(0x25, 0x25, 0x25), Colors.WhiteSmoke)
        };

        /// <summary>
        /// Raised when a dictionary gets another theme
        /// </summary>
        public static event EventHandler<ThemeChangedEventArgs> IsThemeChanged;

        /// <summary>
        /// The theme of the name; the first theme for an unknown name
        /// </summary>
        public static Theme GetTheme(string name)
        {
            return Themes.FirstOrDefault(t => t.Name == name) ?? Themes[0];
        }

        /// <summary>
        /// Replace the theme in the resource dictionary
        /// </summary>
        public static void ChangeTheme(ResourceDictionary resources, Theme theme)
        {
            if (resources == null || theme == null || resources.MergedDictionaries.Contains(theme.Resources))
                return;

            foreach (var old in Themes.Select(t => t.Resources))
                resources.MergedDictionaries.Remove(old);
            resources.MergedDictionaries.Add(theme.Resources);
            IsThemeChanged?.Invoke(null, new ThemeChangedEventArgs(theme));
        }
    }
}
