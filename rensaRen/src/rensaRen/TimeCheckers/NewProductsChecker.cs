/*
 * Every 15 minutes, compares the products found by ProductStorage with version lists stored as
 * comma-separated registry values and attaches the add-in to any version not yet listed. The first
 * run for a product kind only records what is already present, so later runs act only on versions
 * that appear afterwards. Each registry access goes through WorkWithRegistry, which opens or
 * creates the updater's branch under HKEY_CURRENT_USER. The 15-minute wait sits outside the try
 * block, so cancelling the shared token ends the task as cancelled without reporting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using SupportedProducts.Products;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.TimeCheckers
{
    public class NewProductsChecker
    {
        public Task StartLoopAsync()
        {
            return Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromMinutes(15), token);

                    try
                    {
                        // Built anew each cycle; all three sections below read from this one
                        // instance.
                        ProductStorage productStorage = new ProductStorage();

                        // Value present, so the lists are merged. For example, with "A,B" stored
                        // and A, B, C installed, only C is tried; it is appended only if attaching
                        // succeeds, giving "A,B,C", while a failed attempt leaves "A,B" so C is
                        // retried next cycle.
                        if(HasRegistryKey(ProductFor.AutoCAD))
                        {
                            WorkWithRegistry(key =>
                            {
                                var subVersions = key.GetValue(ProductFor.AutoCAD.ToString(), string.Empty)
                                    .ToString()
                                    .Split(',')
                                    .ToList();

                                foreach (var autocadProduct in productStorage.Autocad)
                                {
                                    if (!subVersions.Contains(autocadProduct.SubVersion) &&
                                        ProductHelpers.TryAttachLanleTroToAutoCAD(autocadProduct.SubVersion,
                                        UpdaterSettings.ExtensionsDirectory))
                                    {
                                        subVersions.Add(autocadProduct.SubVersion);
                                    }
                                }

                                // The whole list is written back even when nothing changed.
                                key.SetValue(ProductFor.AutoCAD.ToString(), string.Join(",", subVersions), RegistryValueKind.String);
                                return true;
                            });
                        }
                        else
                        {
                            // No value yet: every installed sub-version is recorded without
                            // attaching, which becomes the baseline for later comparisons.
                            WorkWithRegistry(key =>
                            {
                                List<string> subVersions = new List<string>();
                                foreach (var autocadProduct in productStorage.Autocad)
                                {
                                    subVersions.Add(autocadProduct.SubVersion);
                                }
                                key.SetValue(ProductFor.AutoCAD.ToString(), string.Join(",", subVersions), RegistryValueKind.String);
                                return true;
                            });
                        }

                        // Same merge as above, keyed on external versions, with the add-in
                        // attached through the add-in folder found for each version.
                        if (HasRegistryKey(ProductFor.Revit))
                        {
                            WorkWithRegistry(key =>
                            {
                                List<string> externalVersions = key.GetValue(ProductFor.Revit.ToString(), string.Empty)
                                    .ToString()
                                    .Split(',')
                                    .ToList();

                                foreach (var revitProduct in productStorage.Revit)
                                {
                                    if (!externalVersions.Contains(revitProduct.ExternalVersion) &&
                                        ProductHelpers.TryAttachLanleTroToRevit(
                                            RevitAddinsLocation.GetAddinFolder(revitProduct.ExternalVersion, false),
                                            $"{revitProduct.ExternalVersion}"))
                                    {
                                        externalVersions.Add(revitProduct.ExternalVersion);
                                    }
                                }

                                key.SetValue(
                                    ProductFor.Revit.ToString(), 
                                    string.Join(",", externalVersions),
                                    RegistryValueKind.String);

                                return true;
                            });
                        }
                        else
                        {
                            // Baseline for the second kind, recorded without attaching.
                            WorkWithRegistry(key =>
                            {
                                List<string> externalVersions = new List<string>();
                                foreach (var revitProduct in productStorage.Revit)
                                {
                                    externalVersions.Add(revitProduct.ExternalVersion);
                                }

                                key.SetValue(
                                    ProductFor.Revit.ToString(),
                                    string.Join(",", externalVersions),
                                    RegistryValueKind.String);

                                return true;
                            });
                        }

                        // The third kind keeps no version list: the value name alone marks that it
                        // has been handled once.
                        if (!HasRegistryKey(ProductFor.Renga))
                        {
                            WorkWithRegistry(key =>
                            {
                                if (productStorage.Renga.Any())
                                {
                                    // Only the first product found is considered, and it is
                                    // attached only if it is not connected yet.
                                    if (!productStorage.Renga.First().IsConnected)
                                    {
                                        ProductHelpers.TryAttachLanleTroToRenga(productStorage.Renga.First().Location, false);
                                    }

                                    // The marker is written whatever attaching returned, so the
                                    // attempt happens once; with no product found no marker is
                                    // written and the check repeats next cycle.
                                    key.SetValue(
                                        ProductFor.Renga.ToString(),
                                        string.Empty,
                                        RegistryValueKind.String);
                                }

                                return true;
                            });
                        }
                    }
                    catch (Exception exception)
                    {
                        UpdaterHelpers.ProcessException(exception);
                    }
                }
            });
        }

        /// <summary>
        /// Tests for a value, not a subkey, named after the product kind; returns false also when
        /// the branch cannot be opened.
        /// </summary>
        private bool HasRegistryKey(ProductFor product)
        {
            return WorkWithRegistry(key =>
            {
                return key.GetValueNames().Contains(product.ToString());
            });
        }

        /// <summary>
        /// Opens or creates the two nested keys, runs the action on the inner one and disposes both
        /// afterwards. Returns the action's result, or false without running it when the inner key
        /// is null; the mKey?. guard covers a null outer key.
        /// </summary>
        private bool WorkWithRegistry(Func<RegistryKey, bool> action)
        {
            using (var mKey = Registry.CurrentUser.CreateSubKey("Software\\LanleTro"))
            {
                using (var key = mKey?.CreateSubKey("AutoUpdater"))
                {
                    if (key == null)
                        return false;

                    return action.Invoke(key);
                }
            }
        }
    }
}
