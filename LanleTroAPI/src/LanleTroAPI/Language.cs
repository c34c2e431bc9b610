using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;
using rensaRen.Utils;

namespace LanleTroAPI
{
    /// <summary>
    /// Localized texts, read from the language files that the tray program downloads into the
    /// Languages folder of the installation (the same files and format as the tray program's)
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Languages of the Russian version of the web site
        /// </summary>
        private static readonly string[] CisLanguages = { "ru-RU", "be-BY", "kk-KZ", "ky-KZ", "tt-RU", "uk-UA", "Cy-uz-UZ", "Lt-uz-UZ" };

        private static XDocument _document;

        /// <summary>
        /// Name of the current language, e.g. "ru-RU"
        /// </summary>
        public static string CurrentLanguageName { get; private set; }

        private static string LanguagesDirectory => Path.Combine(Constants.CurrentDirectory, "Languages");

        private static XElement Root
        {
            get
            {
                if (_document == null)
                    Load();
                return _document.Root;
            }
        }

        /// <summary>
        /// Read the current language again: the one chosen in the settings if its file exists,
        /// otherwise the system's, otherwise ru-RU
        /// </summary>
        public static void Load()
        {
            var name = RegistryUtils.GetValue("CurrentLanguage");
            if (string.IsNullOrEmpty(name) || !File.Exists(GetFile(name)))
                name = File.Exists(GetFile(CultureInfo.InstalledUICulture.Name)) ? CultureInfo.InstalledUICulture.Name : "ru-RU";
            CurrentLanguageName = name;
            var file = GetFile(name);
            _document = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("ModPlus"));
        }

        /// <summary>
        /// Text of the item of a section; empty when the section or the item is missing
        /// </summary>
        /// <param name="name">Section name (plugin or program)</param>
        /// <param name="id">Item key</param>
        public static string GetItem(string name, string id)
        {
            return Root.Element(name)?.Element(id)?.Value.ReplaceSymbols() ?? string.Empty;
        }

        /// <summary>
        /// Text of an item of the common section
        /// </summary>
        public static string GetCommonItem(string id) => GetItem("Common", id);

        /// <summary>
        /// Local name of a plugin; the plugin name when the language has none
        /// </summary>
        public static string GetPluginLocalName(string pluginName)
        {
            return Root.Element(pluginName)?.Attribute("LocalName")?.Value.ReplaceSymbols() ?? pluginName;
        }

        /// <summary>
        /// The current language is one of the Russian version of the web site
        /// </summary>
        public static bool IsCIS()
        {
            if (_document == null)
                Load();
            return CisLanguages.Contains(CurrentLanguageName);
        }

        /// <summary>
        /// Point the language data provider of the resources at the current language file
        /// </summary>
        /// <param name="resources">Resources holding an <see cref="XmlDataProvider"/></param>
        /// <param name="key">Key of the provider</param>
        public static void SetLanguageProviderForResourceDictionary(ResourceDictionary resources, string key = "Lang")
        {
            if (resources.Contains(key) && resources[key] is XmlDataProvider provider)
            {
                if (_document == null)
                    Load();
                provider.Source = new Uri(GetFile(CurrentLanguageName), UriKind.Absolute);
            }
        }

        private static string GetFile(string name) => Path.Combine(LanguagesDirectory, name + ".xml");

        private static string ReplaceSymbols(this string item)
        {
            return item
                .Replace("\\n", Environment.NewLine)
                .Replace("&qout;", "\"")
                .Replace("&#x0a;", Environment.NewLine);
        }
    }
}
