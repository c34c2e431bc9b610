/*
 * Lists published plugins that could be installed but are not yet present locally, one item per
 * missing plugin and product version. Connected AutoCAD and Revit external versions are first
 * gathered into sets. Each published remote plugin is then checked against those sets and the
 * local plugin list, and a PluginInstallItem is built for every gap. The passed-in UpdateMessage
 * gets HasImportantUpdates as a side effect, so its flag can change even when the caller only uses
 * the returned list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SupportedProducts.Products;
using rensaRen.Updaters.UpdateItems;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Updaters
{
    /// <summary>
    /// Finds published plugins that are not installed locally for connected AutoCAD, Revit or Renga
    /// products.
    /// </summary>
    public class NewPluginsChecker : IUpdateChecker
    {
        /// <summary>
        /// Remote catalogue supplied by the caller; a null list makes the Where call throw, which
        /// the catch turns into a logged error and an empty result.
        /// </summary>
        private readonly List<PluginDto> _remoteFunctions;
        private readonly ProductStorage _productStorage;
        /// <summary>
        /// Passed in by the caller; this class only ever sets HasImportantUpdates to true and never
        /// clears it, so a flag raised earlier stays raised.
        /// </summary>
        private readonly UpdateMessage _updateMessage;

        /// <summary>
        /// Stores the references without checks; a missing argument only surfaces when
        /// CheckForUpdates runs.
        /// </summary>
        public NewPluginsChecker(
            List<PluginDto> remoteFunctions, ProductStorage productStorage, UpdateMessage updateMessage)
        {
            _remoteFunctions = remoteFunctions;
            _productStorage = productStorage;
            _updateMessage = updateMessage;
        }
        
        public List<BaseUpdateItem> CheckForUpdates()
        {
            var result = new List<BaseUpdateItem>();
            try
            {
                // Local entries are matched as "Name$ExternalVersion" for AutoCAD and Revit, and
                // as the bare name for Renga.
                var localPlugins = RegistryData.GetLocalPlugins();

                // Only connected products count, so plugins for installed but unconnected versions
                // are not offered.
                var acadExternalVersions = new HashSet<string>();
                // The HashSet folds duplicates, so two connected AutoCAD products with the same
                // external version still produce a single offer per plugin.
                foreach (var autocadProduct in _productStorage.Autocad.Where(p => p.IsConnected))
                {
                    acadExternalVersions.Add(autocadProduct.ExternalVersion);
                }

                var revitExternalVersions = new HashSet<string>();
                foreach (var revitProduct in _productStorage.Revit.Where(p => p.IsConnected))
                {
                    revitExternalVersions.Add(revitProduct.ExternalVersion);
                }

                // Unpublished plugins are never offered, whatever versions they list.
                foreach (var remoteFunction in _remoteFunctions.Where(f => f.IsPublished))
                {
                    // The three product branches are independent ifs; a plugin whose ProductFor
                    // matches none of them yields no item.
                    if (remoteFunction.ProductFor == ProductFor.AutoCAD)
                    {
                        foreach (var externalVersion in remoteFunction.AvailProductExternalVersion)
                        {
                            // One item is produced per external version that is both supported by
                            // the plugin and connected but missing locally.
                            if (acadExternalVersions.Contains(externalVersion) &&
                                !localPlugins.Contains($"{remoteFunction.Name}${externalVersion}"))
                            {
                                var item = new PluginInstallItem
                                {
                                    ProductFor = "AutoCAD",
                                    Name = remoteFunction.Name,
                                    AvailProductExternalVersion = externalVersion,
                                    LocalName = Language.GetPluginLocalName(remoteFunction.Name),
                                    Version = remoteFunction.Version.ToString(),
                                    InstallationFileName = 
                                        $"{remoteFunction.Name}_{externalVersion}_{remoteFunction.Version}.mpif",
                                    Price = remoteFunction.Price,
                                    Description = Language.GetPluginShortDescription(remoteFunction.Name)
                                };

                                // The same plugin can appear several times in the result, once for
                                // each missing external version.
                                result.Add(item);
                                
                                // A new plugin is flagged important unless messages for that
                                // product are ignored.
                                if (!_updateMessage.IgnoreMessageForProduct("AutoCAD"))
                                {
                                    // Only ever set to true here; when every missing plugin
                                    // belongs to an ignored product, the flag keeps whatever value
                                    // it already had.
                                    _updateMessage.HasImportantUpdates = true;
                                }
                            }
                        }
                    }

                    // Mirrors the AutoCAD branch against the connected Revit versions, with the
                    // same Name$ExternalVersion local key.
                    if (remoteFunction.ProductFor == ProductFor.Revit)
                    {
                        foreach (var externalVersion in remoteFunction.AvailProductExternalVersion)
                        {
                            if (revitExternalVersions.Contains(externalVersion) &&
                                !localPlugins.Contains($"{remoteFunction.Name}${externalVersion}"))
                            {
                                var item = new PluginInstallItem
                                {
                                    ProductFor = "Revit",
                                    Name = remoteFunction.Name,
                                    AvailProductExternalVersion = externalVersion,
                                    LocalName = Language.GetPluginLocalName(remoteFunction.Name),
                                    Version = remoteFunction.Version.ToString(),
                                    InstallationFileName = 
                                        $"{remoteFunction.Name}_{externalVersion}_{remoteFunction.Version}.mpif",
                                    Price = remoteFunction.Price,
                                    Description = Language.GetPluginShortDescription(remoteFunction.Name)
                                };

                                result.Add(item);

                                if (!_updateMessage.IgnoreMessageForProduct("Revit"))
                                {
                                    _updateMessage.HasImportantUpdates = true;
                                }
                            }
                        }
                    }

                    if (remoteFunction.ProductFor == ProductFor.Renga)
                    {
                        // Renga has no per-version check; any Renga entry in storage is enough,
                        // whether connected or not.
                        if (_productStorage.Renga.Count == 0)
                            continue;

                        // The local key is the bare name, so an installed Renga plugin blocks the
                        // offer whatever its version; the continue above sits in the last branch
                        // of the loop body, so it only skips this plugin.
                        if (!localPlugins.Contains($"{remoteFunction.Name}"))
                        {
                            var item = new PluginInstallItem
                            {
                                ProductFor = "Renga",
                                Name = remoteFunction.Name,
                                AvailProductExternalVersion = string.Empty,
                                LocalName = Language.GetPluginLocalName(remoteFunction.Name),
                                Version = remoteFunction.Version.ToString(),
                                InstallationFileName = $"{remoteFunction.Name}_{remoteFunction.Version}.mpif",
                                Price = remoteFunction.Price,
                                Description = Language.GetPluginShortDescription(remoteFunction.Name)
                            };

                            result.Add(item);

                            if (!_updateMessage.IgnoreMessageForProduct("Renga"))
                            {
                                _updateMessage.HasImportantUpdates = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and the items found so far are still returned.
                UpdaterHelpers.ProcessException(exception);
            }

            // An empty list means either nothing is missing or an error stopped the scan before
            // anything was found.
            return result;
        }
    }
}
