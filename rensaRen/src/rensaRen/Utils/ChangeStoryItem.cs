/*
 * Turns a downloaded change-story XML document into view-model items, one for each child of the
 * root element. Each item carries a display header, a list of change lines, a help link, a news
 * link and an installed flag. LoadAllAsync downloads the file into the temporary directory with
 * retries, loads it, and builds one item per child, logging and skipping any item that throws. The
 * constructor reads the header first, because GetChangeStoryItemHeader also sets
 * ComponentDisplayName and the help URL. It then collects the Change children and finally compares
 * the element's Version with what is on disk. The two command properties open those URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using rensaRen.Web;

namespace rensaRen.Utils
{
    public class ChangeStoryItem
    {
        /// <summary>
        /// The change-story address; it goes through WebUtils.ApplyServerUrl before each download.
        /// </summary>
        private const string ChangeStoryUrl = "https://storage.cadtools.example/ChangeStory/ChangeStory.xml";
        /// <summary>
        /// News link, set at most once in the constructor from the first Change child that has a
        /// Link attribute. It stays null when no Change child has one, which collapses the news
        /// link.
        /// </summary>
        private readonly string _newsUrl;
        /// <summary>
        /// Help-page address. It keeps this default unless the item element has a Link attribute,
        /// in which case GetChangeStoryItemHeader replaces it.
        /// </summary>
        private string _url = "https://product-site.example/";

        public ChangeStoryItem(XElement item)
        {
            Header = GetChangeStoryItemHeader(item);
            Changes = new List<ChangeStorySubItem>();
            // Each Change child becomes one sub-item, in document order, with the element's text
            // as its content.
            foreach (var sub in item.Elements("Change"))
            {
                var type = string.Empty;
                var typeVis = Visibility.Collapsed;
                var typeAttr = sub.Attribute("Type");
                // A Type attribute both supplies the label and makes it visible. Without one, the
                // label stays empty and collapsed.
                if (typeAttr != null)
                {
                    typeVis = Visibility.Visible;
                    type = typeAttr.Value;
                }

                // Only the first Link found is used, because once the field is set later Link
                // attributes are skipped.
                if (string.IsNullOrEmpty(_newsUrl))
                {
                    var linkAttr = sub.Attribute("Link");
                    if (linkAttr != null)
                    {
                        _newsUrl = "http://product-site.example/" + linkAttr.Value;
                    }
                }

                Changes.Add(new ChangeStorySubItem(sub.Value, typeVis, type));
            }

            LinkToNewsVisibility = string.IsNullOrEmpty(_newsUrl) ? Visibility.Collapsed : Visibility.Visible;
            // Runs last and reads the file system. An exception here leaves the constructor, and
            // LoadAllAsync then drops the whole item.
            IsInstalled = CheckIsInstalled(item);
        }

        /// <summary>
        /// Download the change story and read its items; a failed download or item is logged and left out
        /// </summary>
        public static async Task<List<ChangeStoryItem>> LoadAllAsync()
        {
            // The file name is fixed, so each load replaces the previous download.
            // DownloadRetryingAsync deletes any existing file before each attempt.
            var file = System.IO.Path.Combine(UpdaterSettings.TemporaryDirectory, "ChangeStory.xml");
            var items = new List<ChangeStoryItem>();
            try
            {
                using (var client = WebUtils.GetWebClient())
                    await client.DownloadRetryingAsync(WebUtils.ApplyServerUrl(ChangeStoryUrl), file);
                // Only direct children of the root are read, and each is treated as one item
                // element.
                foreach (var element in XElement.Load(file).Elements())
                {
                    // A malformed item is logged and skipped so the remaining items still load.
                    try
                    {
                        items.Add(new ChangeStoryItem(element));
                    }
                    catch (Exception exception)
                    {
                        UpdaterHelpers.ProcessException(exception);
                    }
                }
            }
            catch (Exception exception)
            {
                // A failed download or unreadable file is logged and yields an empty list instead
                // of an exception.
                UpdaterHelpers.ProcessException(exception);
            }

            return items;
        }

        public string ComponentDisplayName { get; private set; }
        public string Header { get; }
        public List<ChangeStorySubItem> Changes { get; }

        public Visibility LinkToNewsVisibility { get; }

        public bool IsInstalled { get; }

        public string IsInstalledHeader => IsInstalled ? Language.GetItem("AutoUpdater", "h52") : Language.GetItem("AutoUpdater", "h54");
        public string IsInstalledToolTip => IsInstalled ? Language.GetItem("AutoUpdater", "h53") : Language.GetItem("AutoUpdater", "h55");

        /// <summary>
        /// Перейти на страницу справки по продукту
        /// </summary>
        public ICommand GoToHelpPage
        {
            get
            {
                // A new command object is created on every read of the property.
                return new NotifyIconViewModel.DelegateCommand(() =>
                {
                    System.Diagnostics.Process.Start(_url);
                });
            }
        }

        /// <summary>
        /// Перейти к новости о выходе новой версии
        /// </summary>
        public ICommand GoToNewsPage
        {
            get
            {
                return new NotifyIconViewModel.DelegateCommand(() =>
                {
                    System.Diagnostics.Process.Start(_newsUrl);
                });
            }
        }

        /// <summary>
        /// Builds "Product: DisplayName Version (Date)" and leaves out any part whose attribute is
        /// missing. For example, Product "X", DisplayName "Tool", Version "1.2" and no Date gives
        /// "X: Tool 1.2 ". With no DisplayName, the name part is empty but its trailing space is
        /// still added.
        /// </summary>
        private string GetChangeStoryItemHeader(XElement item)
        {
            var result = string.Empty;
            string prod = string.Empty;

            var attribute = item.Attribute("Product");
            if (attribute != null)
            {
                prod = attribute.Value;
                result += $"{prod}: ";
            }

            var name = item.Attribute("DisplayName")?.Value;
            result += $"{name} ";

            // Items without a Product attribute are labelled as core components, e.g. "Core:
            // Tool".
            ComponentDisplayName = string.IsNullOrEmpty(prod) ? $"Core: {name}" : $"{prod}: {name}";

            attribute = item.Attribute("Version");
            if (attribute != null)
            {
                result += $"{attribute.Value} ";
            }

            attribute = item.Attribute("Date");
            if (attribute != null)
            {
                result += $"({attribute.Value})";
            }

            attribute = item.Attribute("Link");
            if (attribute != null)
            {
                // The Link value is appended as-is to the site root.
                _url = "https://product-site.example" + attribute.Value;
            }

            return result;
        }

        /// <summary>
        /// Compares the item's Version with the locally installed version. It returns false when
        /// Name is empty, Version doesn't parse, no file is found, or the file's FileVersion
        /// doesn't parse. The path is chosen in stages: a fixed root file for a few names, the
        /// database XML for DwgBase, and an extension DLL chosen by display name for ExtDlls. Last,
        /// for a known Product, the first DLL in that product's function folder replaces any path
        /// chosen earlier.
        /// </summary>
        private bool CheckIsInstalled(XElement item)
        {
            var fileName = item.Attribute("Name")?.Value;
            if (string.IsNullOrEmpty(fileName))
                return false;
            // Version.TryParse needs at least major and minor parts, so a Version of "2" alone
            // counts as not installed.
            if (!Version.TryParse(item.Attribute("Version")?.Value ?? string.Empty, out var itemVersion))
                return false;
            var filePath = string.Empty;
            // 1) проверяем на ексешники или библиотеки, находящиеся в корне папки
            if (fileName == "Configurator")
                filePath = System.IO.Path.Combine(UpdaterSettings.CurDir, "mpConfig.exe");
            if (fileName == "AutoUpdater")
                filePath = System.IO.Path.Combine(UpdaterSettings.CurDir, "rensaRen.exe");
            if (fileName == "DataBase")
                filePath = System.IO.Path.Combine(UpdaterSettings.CurDir, "Data", "mpBaseInt.dll");
            // For DwgBase, the version comes from the root "version" attribute of its XML file and
            // returns at once when it parses. Otherwise execution falls through with filePath
            // pointing at the XML file.
            if (fileName == "DwgBase")
            {
                filePath = System.IO.Path.Combine(UpdaterSettings.DwgBaseDirectory, "mpDwgBase.xml");
                if (System.IO.File.Exists(filePath))
                {
                    var dwgBase = System.Xml.Linq.XDocument.Load(filePath);
                    if (Version.TryParse(dwgBase.Root?.Attribute("version")?.Value ?? string.Empty, out var curVersion))
                    {
                        return curVersion >= itemVersion;
                    }
                }
            }

            // Picks the extension DLL by a substring of DisplayName, and a name matching none of
            // the three keeps an empty path. The first two paths append the first entry of the
            // supported-version list to the prefix, then ".dll".
            if (fileName == "ExtDlls")
            {
                var name = item.Attribute("DisplayName")?.Value ?? string.Empty;
                if (name.Contains("AutoCAD"))
                {
                    filePath = System.IO.Path.Combine(UpdaterSettings.ExtensionsDirectory, "LanleTro_" + SupportedProducts.Products.ProductHelpers.SupportedAutocadExternalVersions.First() + ".dll");
                }
                else if (name.Contains("Revit"))
                {
                    filePath = System.IO.Path.Combine(UpdaterSettings.ExtensionsDirectory, "RenbeRia_" + SupportedProducts.Products.ProductHelpers.SupportedRevitVersions.First() + ".dll");
                }
                else if (name.Contains("Renga"))
                {
                    filePath = System.IO.Path.Combine(UpdaterSettings.ExtensionsDirectory, "LanleTro_Renga.dll");
                }
            }

            var directoryPath = string.Empty;
            var product = item.Attribute("Product")?.Value ?? string.Empty;
            // The product folder is CurDir\Functions\<Product>\<Name>. Only the first top-level
            // DLL returned by GetFiles is checked. An empty folder sets filePath to null, which
            // the final check treats as not installed.
            if (product == "AutoCAD")
                directoryPath = System.IO.Path.Combine(UpdaterSettings.CurDir, "Functions", "AutoCAD", fileName);
            else if (product == "Revit")
                directoryPath = System.IO.Path.Combine(UpdaterSettings.CurDir, "Functions", "Revit", fileName);
            else if (product == "Renga")
                directoryPath = System.IO.Path.Combine(UpdaterSettings.CurDir, "Functions", "Renga", fileName);
            if (!string.IsNullOrEmpty(directoryPath) && System.IO.Directory.Exists(directoryPath))
                filePath = System.IO.Directory.GetFiles(directoryPath, "*.dll", System.IO.SearchOption.TopDirectoryOnly).FirstOrDefault();
            // A file with no parsable FileVersion counts as not installed.
            return !string.IsNullOrEmpty(filePath) &&
                   System.IO.File.Exists(filePath) &&
                   Version.TryParse(System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath).FileVersion, out var fileVersion) &&
                   fileVersion >= itemVersion;
        }
    }

    /// <summary>
    /// Read-only row for one Change line: its text, plus a type label whose visibility the
    /// constructor decided.
    /// </summary>
    public class ChangeStorySubItem
    {
        public ChangeStorySubItem(
            string change,
            Visibility typeVisibility,
            string type)
        {
            Change = change;
            TypeVisibility = typeVisibility;
            Type = type;
        }

        public string Change { get; }

        public Visibility TypeVisibility { get; }

        public string Type { get; }
    }
}
