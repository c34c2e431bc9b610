/*
 * Collects what an update run installed (components with versions, plugin updates and new plugins)
 * and builds one localized summary text from them. Each Add method first asks
 * IgnoreMessageForProduct whether the target product family has no connected installation in
 * ProductStorage, and drops the entry if so. Plugin entries are merged by name and product,
 * gathering the distinct product versions they apply to. GetResultMessage returns an empty string
 * when nothing was collected; otherwise it lists the three groups and appends a note for each
 * dependent application that is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using rensaRen.Updaters.UpdateItems;
using rensaRen.Utils;
using SupportedProducts.Products;

namespace rensaRen.Updaters
{
    public class UpdateMessage
    {
        /// <summary>
        /// Supplies the per-family installation lists whose IsConnected flags decide which messages
        /// are kept.
        /// </summary>
        private readonly ProductStorage _productStorage;

        /// <summary>
        /// Keyed by local component name, with the installed version as value.
        /// </summary>
        private readonly Dictionary<string, string> _installedComponents = new Dictionary<string, string>();
        /// <summary>
        /// One entry per plugin name and product pair, for updated plugins.
        /// </summary>
        private readonly List<Function> _installedFunctionsUpdates = new List<Function>();
        private readonly List<Function> _installedNewFunctions = new List<Function>();

        /// <summary>
        /// Display record for one plugin; Version comes from the first item added, while
        /// ProductVersions grows as further items with the same name and product arrive.
        /// </summary>
        private class Function
        {
            public Function(IPluginData pluginData)
            {
                Name = pluginData.Name;
                Version = pluginData.Version;
                Product = pluginData.ProductFor;
                ProductVersions = new List<string> { pluginData.AvailProductExternalVersion };
            }

            public string Name { get; }

            public string Version { get; }

            public string Product { get; }

            public List<string> ProductVersions { get; }

            /// <summary>
            /// Joins with a comma and space; for example, versions "2022" and "" give "2022, ",
            /// because empty entries still contribute their separator.
            /// </summary>
            public string GetProductVersionsString()
            {
                return string.Join(", ", ProductVersions);
            }
        }

        public UpdateMessage(ProductStorage productStorage)
        {
            _productStorage = productStorage;
        }

        
        public bool HasImportantUpdates { get; set; }

        public void AddMessageAboutInstalledComponent(AppUpdateItem appUpdateItem)
        {
            if (IgnoreMessageForProduct(appUpdateItem.Product))
                return;

            // Dictionary.Add throws ArgumentException if the same LocalName arrives twice, because
            // components are not merged the way plugin messages are.
            _installedComponents.Add(appUpdateItem.LocalName, appUpdateItem.Version);
        }

        public void AddMessageAboutInstalledPluginUpdate(PluginUpdateItem updateItem)
        {
            if (IgnoreMessageForProduct(updateItem.ProductFor))
                return;

            // Matches on name and product only; for example, one plugin updated for product
            // versions 2022 and 2023 yields a single entry listing "2022, 2023", and a repeated
            // version is not added again.
            var function = _installedFunctionsUpdates.FirstOrDefault(f => f.Name == updateItem.Name && f.Product == updateItem.ProductFor);
            if (function == null)
            {
                _installedFunctionsUpdates.Add(new Function(updateItem));
            }
            else
            {
                if (!function.ProductVersions.Contains(updateItem.AvailProductExternalVersion))
                {
                    function.ProductVersions.Add(updateItem.AvailProductExternalVersion);
                }
            }
        }

        public void AddMessageAboutInstalledNewPlugin(PluginInstallItem updateItem)
        {
            if (IgnoreMessageForProduct(updateItem.ProductFor))
                return;

            // Uses the same merging as for updates, but keeps a separate list so the two groups
            // print under different headings.
            var function = _installedNewFunctions.FirstOrDefault(f => f.Name == updateItem.Name && f.Product == updateItem.ProductFor);
            if (function == null)
            {
                _installedNewFunctions.Add(new Function(updateItem));
            }
            else
            {
                if (!function.ProductVersions.Contains(updateItem.AvailProductExternalVersion))
                {
                    function.ProductVersions.Add(updateItem.AvailProductExternalVersion);
                }
            }
        }

        public string GetResultMessage()
        {
            var resultMessage = new StringBuilder();
            // Each group is printed only when it has entries, under its own localized heading,
            // with every item indented by four spaces.
            if (_installedComponents.Any())
            {
                resultMessage.AppendLine(Language.GetItem("AutoUpdater", "msg13"));
                foreach (var comp in _installedComponents)
                {
                    resultMessage.AppendLine("    " + comp.Key + " " + Language.GetItem("AutoUpdater", "version") + ": " + comp.Value);
                }
            }

            if (_installedFunctionsUpdates.Any())
            {
                resultMessage.AppendLine(Language.GetItem("AutoUpdater", "msg18"));
                foreach (var function in _installedFunctionsUpdates)
                {
                    resultMessage.AppendLine(GetDisplayMessageAboutFunction(function));
                }
            }

            if (_installedNewFunctions.Any())
            {
                resultMessage.AppendLine(Language.GetItem("AutoUpdater", "msg23"));
                foreach (var function in _installedNewFunctions)
                {
                    resultMessage.AppendLine(GetDisplayMessageAboutFunction(function));
                }
            }

            // Checked before the open-application notes, so those notes never appear without any
            // installed items.
            if (resultMessage.Length == 0)
                return string.Empty;

            // A blank line separates the lists from the notes; each open application adds its own
            // note, so several notes may appear.
            if (DependencyAppsWorkStatus.IsAnyOpen())
                resultMessage.AppendLine();

            if (DependencyAppsWorkStatus.IsAcadOpen())
                resultMessage.AppendLine(Language.GetItem("AutoUpdater", "msg10"));

            if (DependencyAppsWorkStatus.IsConfiguratorOpen())
                resultMessage.AppendLine(Language.GetItem("AutoUpdater", "msg11"));

            if (DependencyAppsWorkStatus.IsRevitOpen())
                resultMessage.AppendLine(Language.GetItem("AutoUpdater", "msg24"));

            if (DependencyAppsWorkStatus.IsRengaOpen())
                resultMessage.AppendLine(Language.GetItem("AutoUpdater", "msg25"));

            return resultMessage.ToString();
        }

        private static string GetDisplayMessageAboutFunction(Function function)
        {
            // The parenthesized version list is shown only if at least one version is non-empty;
            // versions "" and "2023" print "(, 2023)", while "" alone uses the shorter form
            // without parentheses.
            if (function.ProductVersions.Any(v => !string.IsNullOrEmpty(v)))
            {
                return "    " +
                       Language.GetItem("AutoUpdater", "product") + ": " + function.Product +
                       " (" + function.GetProductVersionsString() + "): " +
                       Language.GetItem("AutoUpdater", "function") + ": " + Language.GetPluginLocalName(function.Name) +
                       ". " +
                       Language.GetItem("AutoUpdater", "functionVersion") +
                       ": " + function.Version;
            }

            return "    " +
                   Language.GetItem("AutoUpdater", "product") + ": " + function.Product +
                   ": " +
                   Language.GetItem("AutoUpdater", "function") + ": " + Language.GetPluginLocalName(function.Name) +
                   ". " +
                   Language.GetItem("AutoUpdater", "functionVersion") +
                   ": " + function.Version;
        }
        
        /// <summary>
        /// Проверка статуса работы приложения
        /// Нужно для корректного вывода сообщения пользователю
        /// </summary>
        /// <param name="product">Название приложения</param>
        public bool IgnoreMessageForProduct(string product)
        {
            // A null or empty product name is never ignored.
            if (string.IsNullOrEmpty(product)) 
                return false;

            // Matching is by lowercase substring, so any name containing one of the three checked
            // family names selects that family's list; names matching none of them are never
            // ignored.
            product = product.ToLower();
            if (product.Contains("autocad"))
            {
                // The message is ignored when no installation of the family is known or none is
                // connected; one connected installation is enough to keep it.
                if (_productStorage.Autocad.Count == 0 ||
                    _productStorage.Autocad.All(p => !p.IsConnected))
                    return true;
            }
            else if (product.Contains("revit"))
            {
                if (_productStorage.Revit.Count == 0 ||
                    _productStorage.Revit.All(p => !p.IsConnected))
                    return true;
            }
            else if (product.Contains("renga"))
            {
                if (_productStorage.Renga.Count == 0 ||
                    _productStorage.Renga.All(p => !p.IsConnected))
                    return true;
            }

            return false;
        }
    }
}
