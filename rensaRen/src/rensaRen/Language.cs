/*
 * Keeps the localization XML files in a "Languages" folder under the application directory up to
 * date, and serves strings from the chosen one. Initialize creates the folder and reads the name
 * and version of each local file. It then fetches a remote list and downloads every language that
 * is missing locally or has a higher remote version. Finally it picks a language name and loads
 * that file into the static CurrentLanguageName and CurrentLanguageDocument. GetItem and the
 * plugin lookups read that shared document, so SetCurrentLanguage must run before them. The window
 * helpers point XmlDataProvider resources at the same file by URI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;
using rensaRen.Utils;
using rensaRen.Web;
using rensaRen.Xaml;

namespace rensaRen
{
    /// <summary>
    /// Interaction with language files
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Directory of the localization files
        /// </summary>
        private static readonly string LangDir = Path.Combine(UpdaterSettings.CurDir, "Languages");

        /// <summary>
        /// Languages for the Russian version of the web
        /// </summary>
        public static readonly string[] RusWebLanguages = { "ru-RU", "be-BY", "kk-KZ", "ky-KZ", "tt-RU", "uk-UA", "Cy-uz-UZ", "Lt-uz-UZ" };

        /// <summary>
        /// Current language name
        /// </summary>
        public static string CurrentLanguageName;

        /// <summary>
        /// Current language document
        /// </summary>
        public static XDocument CurrentLanguageDocument;

        /// <summary>
        /// Initialize language provider
        /// </summary>
        /// <returns>True if language provider successfully initialize or set local in request, otherwise - false</returns>
        public static bool Initialize()
        {
            // CreateDirectory does nothing if the folder already exists. The folder must exist
            // before DownloadLanguages lists it and before downloads are copied into it.
            Directory.CreateDirectory(LangDir);

            // The language step goes ahead when a download succeeded or a usable local file
            // exists. For example, offline with a valid ru-RU.xml present, result is false but
            // anyLangFileExists is true.
            var result = DownloadLanguages(out var anyLangFileExists);
            if (result || anyLangFileExists)
            {
                // SetCurrentLanguage loads the chosen file, or ru-RU.xml when that file is absent.
                SetCurrentLanguage(GetLangNameFromConfigFile());
                return true;
            }

            // With neither a download nor a usable local file, a modal dialog is shown and the
            // caller gets false.
            ShowLocalizationProblemMessage();
            return false;
        }

        private static void ShowLocalizationProblemMessage()
        {
            LocalizationProblemMessage lpm = new LocalizationProblemMessage();

            lpm.ShowDialog();
        }

        /// <summary>
        /// Download languages
        /// </summary>
        /// <param name="hasAnyLocalFiles">For return: have local files of languages</param>
        /// <returns>True - successfully, otherwise - false</returns>
        public static bool DownloadLanguages(out bool hasAnyLocalFiles)
        {
            // Set to true only for a local file that parses and carries a Name and a parsable
            // Version attribute, or after at least one successful download.
            hasAnyLocalFiles = false;
            try
            {
                List<LocalLang> localTemp = new List<LocalLang>();
                // This is the same folder as LangDir. Only *.xml files are considered.
                var localFiles = Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Languages"), "*.xml");
                foreach (var localFile in localFiles)
                {
                    XElement localLoc;
                    try
                    {
                        using (var fs = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            localLoc = XElement.Load(fs);
                        }
                    }
                    catch
                    {
                        // A file that cannot be opened or is not well-formed XML is skipped, so
                        // one bad file does not stop the rest.
                        continue;
                    }

                    var name = localLoc.Attribute("Name");
                    var ver = localLoc.Attribute("Version");
                    // A file whose Version attribute is not a version is skipped like a malformed
                    // file, so the other files and the remote step still run.
                    if (name != null && ver != null && Version.TryParse(ver.Value, out var localVersion))
                    {
                        localTemp.Add(new LocalLang { Name = name.Value, File = localFile, Version = localVersion });
                        hasAnyLocalFiles = true;
                    }
                }

                // When the remote list cannot be fetched or is empty, the method returns false.
                // hasAnyLocalFiles still reports what the local scan found.
                var remoteEl = GetLanguagesListFile();
                if (remoteEl == null)
                    return false;

                var anyUpdate = false;
                try
                {
                    // Each run downloads into a new GUID-named folder under the system temp path,
                    // so leftovers from earlier runs do not mix in.
                    var tempDirectory = Path.Combine(Path.GetTempPath(), "ModPlus", Guid.NewGuid().ToString());
                    Directory.CreateDirectory(tempDirectory);

                    foreach (var xElement in remoteEl.Elements("lang"))
                    {
                        var nameAttr = xElement.Attribute("Name");
                        var verAttr = xElement.Attribute("Version");
                        if (nameAttr != null && verAttr != null)
                        {
                            // Names are matched with string.Equals, which is ordinal and
                            // case-sensitive. "ru-RU" and "RU-ru" count as different languages.
                            var temp = localTemp.FirstOrDefault(x => x.Name.Equals(nameAttr.Value));
                            if (temp != null)
                            {
                                // A remote version that does not parse updates nothing, and the
                                // loop goes on with the other languages.
                                if (Version.TryParse(verAttr.Value, out var remoteVersion) && remoteVersion > temp.Version)
                                {
                                    if (DownLoadLanguageFile(temp.Name, tempDirectory))
                                        anyUpdate = true;
                                }
                            }
                            else
                            {
                                // A language listed remotely but absent from the valid local files
                                // is always fetched.
                                if (DownLoadLanguageFile(nameAttr.Value, tempDirectory))
                                    anyUpdate = true;
                            }
                        }
                    }

                    if (anyUpdate)
                        hasAnyLocalFiles = true;

                    // Directory.Delete without the recursive flag only removes an empty folder.
                    // Any exception here lands in the catch below, and anyUpdate keeps its value.
                    Directory.Delete(tempDirectory);
                }
                catch
                {
                    // ignore
                }

                // Returns true only if at least one language file was added or replaced in this
                // run.
                return anyUpdate;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads the remote language list through the WebUtils client, with the address passed
        /// through ApplyServerUrl. Returns the root element, or null when the content is empty, the
        /// download fails or the text does not parse.
        /// </summary>
        private static XElement GetLanguagesListFile()
        {
            try
            {
                string content;
                using (var wc = WebUtils.GetWebClient())
                {
                    content = wc.DownloadString(WebUtils.ApplyServerUrl("https://storage.updates.example/Languages/Langs.xml"));
                }

                return !string.IsNullOrEmpty(content) ? XElement.Parse(content) : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads one language into the temporary folder and replaces the file in LangDir only
        /// when the download is non-empty. The name comes from the remote list, so both target
        /// paths are checked first. A name like "..\x" resolves outside the folders and returns
        /// false before any request is made.
        /// </summary>
        private static bool DownLoadLanguageFile(string langName, string temporaryDirectory)
        {
            try
            {
                using (var wc = WebUtils.GetWebClient())
                {
                    var tempFile = Path.Combine(temporaryDirectory, $"{langName}.xml");
                    var loadFile = Path.Combine(LangDir, $"{langName}.xml");
                    if (!IsInsideDirectory(tempFile, temporaryDirectory) || !IsInsideDirectory(loadFile, LangDir))
                        return false;
                    wc.DownloadFile(WebUtils.ApplyServerUrl($"https://storage.updates.example/Languages/{langName}.xml"), tempFile);
                    if (File.Exists(tempFile))
                    {
                        if (new FileInfo(tempFile).Length > 0)
                        {
                            // File.Delete does not throw when the file is missing. The copy then
                            // overwrites or creates the final file, and the temp copy is removed.
                            File.Delete(loadFile);
                            File.Copy(tempFile, loadFile, true);
                            File.Delete(tempFile);
                            return true;
                        }
                    }

                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The directory is normalized to end in exactly one separator, so "Languages" cannot
        /// prefix-match "LanguagesOld". The second test requires the file to sit directly in the
        /// folder. For example, "Languages\sub\a.xml" has parent "Languages\sub\" and is rejected.
        /// </summary>
        private static bool IsInsideDirectory(string path, string directory)
        {
            var fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase) &&
                   Path.GetDirectoryName(fullPath) + Path.DirectorySeparatorChar == fullDirectory;
        }

        /// <summary>
        /// The registry value "CurrentLanguage" takes priority when it is non-empty, and falls back
        /// to "ru-RU" if its file is missing. Otherwise the installed UI culture is used, such as
        /// "en-US" when en-US.xml exists, else "ru-RU".
        /// </summary>
        private static string GetLangNameFromConfigFile()
        {
            var loadLanguageName = RegistryUtils.GetValue("CurrentLanguage");
            if (!string.IsNullOrEmpty(loadLanguageName))
            {
                var fileOfLanguage = Path.Combine(UpdaterSettings.CurDir, "Languages", loadLanguageName + ".xml");
                return !File.Exists(fileOfLanguage) ? "ru-RU" : loadLanguageName;
            }

            var uiLang = CultureInfo.InstalledUICulture.Name;
            var uiLangFile = Path.Combine(UpdaterSettings.CurDir, "Languages", uiLang + ".xml");
            return !File.Exists(uiLangFile) ? "ru-RU" : uiLang;
        }

        /// <summary>
        /// Set current language in assembly
        /// </summary>
        /// <param name="name">Language name</param>
        public static void SetCurrentLanguage(string name)
        {
            // A name without a matching file is replaced by ru-RU. FileShare.ReadWrite lets other
            // readers and writers keep the file open during the load.
            var langFile = Path.Combine(LangDir, name + ".xml");
            if (File.Exists(langFile))
            {
                CurrentLanguageName = name;
                using (var fs = new FileStream(langFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    CurrentLanguageDocument = XDocument.Load(fs);
                }
            }
            else
            {
                langFile = Path.Combine(LangDir, "ru-RU.xml");
                CurrentLanguageName = "ru-RU";
                using (var fs = new FileStream(langFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    CurrentLanguageDocument = XDocument.Load(fs);
                }
            }
        }

        /// <summary>
        /// Get item from current language
        /// </summary>
        /// <param name="name">Item name</param>
        /// <param name="id">Key</param>
        public static string GetItem(string name, string id)
        {
            // The lookup path is ModPlus/name/id. A missing section yields an empty string, while
            // a missing key inside an existing section yields null.
            var item = CurrentLanguageDocument.Element("ModPlus")?.Element(name);
            if (item != null)
            {
                var key = item.Element(id);
                return key?.Value.ReplaceSymbols();
            }

            return string.Empty;
        }

        /// <summary>
        /// Get local name for plugin
        /// </summary>
        public static string GetPluginLocalName(string funcName)
        {
            // A missing element returns funcName unchanged, but an element without a LocalName
            // attribute returns null.
            var item = CurrentLanguageDocument.Element("ModPlus")?.Element(funcName);
            if (item != null)
            {
                var localName = item.Attribute("LocalName");
                return localName?.Value.ReplaceSymbols();
            }

            return funcName;
        }

        /// <summary>
        /// Get short description for plugin
        /// </summary>
        public static string GetPluginShortDescription(string funcName)
        {
            var item = CurrentLanguageDocument.Element("ModPlus")?.Element(funcName);
            if (item != null)
            {
                var description = item.Attribute("Description");
                // An element without a Description attribute returns null; a missing element
                // returns funcName.
                return description?.Value.ReplaceSymbols();
            }

            return funcName;
        }

        /// <summary>
        /// Turns the escape text stored in language values into real line breaks and double quotes.
        /// The "&amp;qout;" spelling is matched exactly as written.
        /// </summary>
        private static string ReplaceSymbols(this string item)
        {
            return item
                .Replace("\\n", Environment.NewLine)
                .Replace("&qout;", "\"")
                .Replace("&#x0a;", Environment.NewLine);
        }

        /// <summary>
        /// Set language provider for window
        /// </summary>
        public static void SetLanguageProviderForWindow(Window window)
        {
            // TryFindResource returns null when there is no "Lang" resource, so the cast yields
            // null and nothing is changed.
            var langProvider = (XmlDataProvider)window.TryFindResource("Lang");
            if (langProvider != null)
            {
                langProvider.Source = GetCurrentLangUri();
            }
        }

        /// <summary>
        /// Set language provider for window resources
        /// </summary>
        public static void SetLanguageProviderForWindow(ResourceDictionary dictionary)
        {
            // The ResourceDictionary indexer returns null for a missing key. Both "Lang" and
            // "LangCommon" are pointed at the same current language file.
            var langProvider = (XmlDataProvider)dictionary["Lang"];
            if (langProvider != null)
            {
                langProvider.Source = GetCurrentLangUri();
            }

            langProvider = (XmlDataProvider)dictionary["LangCommon"];
            if (langProvider != null)
            {
                langProvider.Source = GetCurrentLangUri();
            }
        }

        /// <summary>
        /// Get current language uri
        /// </summary>
        public static Uri GetCurrentLangUri()
        {
            // Builds an absolute file path from CurrentLanguageName, so the result only names a
            // real file after SetCurrentLanguage has run.
            return new Uri(
                Path.Combine(UpdaterSettings.CurDir, "Languages", $"{CurrentLanguageName}.xml"),
                UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Local language file
        /// </summary>
        private class LocalLang
        {
            /// <summary>
            /// Language name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Language version
            /// </summary>
            public Version Version { get; set; }

            /// <summary>
            /// Language file path
            /// </summary>
            public string File { get; set; }
        }
    }
}
