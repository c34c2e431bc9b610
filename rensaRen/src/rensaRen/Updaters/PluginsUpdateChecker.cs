/*
 * Finds installed plugins that have a newer published version. For each published remote plugin,
 * one PluginUpdateItem is built per nonblank supported external version, or a single version-less
 * item when there is none. The DLLs found under Functions are then searched for the matching file.
 * The local version comes from product metadata when the product name is ModPlus, otherwise from
 * NeedUpdateByFileCheck, and the item is added when the remote version is newer. Important updates
 * are signalled through the passed-in UpdateMessage rather than through the returned list.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using rensaRen.Updaters.UpdateItems;
using rensaRen.Web.Dto;

namespace rensaRen.Updaters
{
    /// <summary>
    /// Compares published remote plugins with DLLs found under the Functions folder and reports
    /// those with a newer remote version.
    /// </summary>
    public class PluginsUpdateChecker : IUpdateChecker
    {
        private readonly List<PluginDto> _remotePlugins;
        /// <summary>
        /// Only ever receives HasImportantUpdates = true from this class; it is never reset here.
        /// </summary>
        private readonly UpdateMessage _updateMessage;

        public PluginsUpdateChecker(List<PluginDto> remotePlugins, UpdateMessage updateMessage)
        {
            _remotePlugins = remotePlugins;
            _updateMessage = updateMessage;
        }

        /// <summary>
        /// Returns at most one item per remote plugin and external version, in remote-list order;
        /// errors are logged and the items found so far are kept.
        /// </summary>
        public List<BaseUpdateItem> CheckForUpdates()
        {
            // Проверка наличия обновлений плагинов
            var result = new List<BaseUpdateItem>();
            try
            {
                // A null catalogue returns an empty list before the Functions folder is created or
                // scanned.
                if (_remotePlugins == null)
                    return result;

                var functionsDir = Path.Combine(UpdaterSettings.CurDir, "Functions");
                // Creates the folder so the file search below does not throw on a first run.
                Directory.CreateDirectory(functionsDir);

                // The recursive file list is read once and reused for every remote plugin, so DLLs
                // in any subfolder of Functions can match.
                var localPluginFiles = Directory.GetFiles(functionsDir, "*.dll", SearchOption.AllDirectories);

                foreach (var remotePlugin in _remotePlugins.Where(f => f.IsPublished))
                {
                    // Plugins whose version list is missing or holds only blank entries take the
                    // version-less branch below.
                    if (remotePlugin.AvailProductExternalVersion?.Any(v => !string.IsNullOrWhiteSpace(v)) == true)
                    {
                        // Blank entries are skipped, so a list such as 2020, a blank and 2021
                        // checks only the 2020 and 2021 files.
                        foreach (var supportedExternalVersion in remotePlugin.AvailProductExternalVersion
                                     .Where(v => !string.IsNullOrWhiteSpace(v)))
                        {
                            // A fresh item is built per external version, so each added entry is a
                            // separate object with its own package name.
                            var pluginToCheck = new PluginUpdateItem
                            {
                                ProductFor = remotePlugin.ProductFor.ToString(),
                                Name = remotePlugin.Name,
                                AvailProductExternalVersion = supportedExternalVersion,
                                LocalName = Language.GetPluginLocalName(remotePlugin.Name),
                                Version = remotePlugin.Version.ToString()
                            };

                            pluginToCheck.InstallationFileName =
                                $"{pluginToCheck.Name}_{supportedExternalVersion}_{pluginToCheck.Version}.mpif";

                            // Every matching file is examined until one is found older; a current
                            // matching file does not stop the search, so a second copy in another
                            // subfolder can still trigger the update.
                            foreach (var localPluginFile in localPluginFiles)
                            {
                                // The file is the plugin's own "Name_ExternalVersion.dll"; the first
                                // newer one adds the item, once.
                                if (Path.GetFileName(localPluginFile).Equals(
                                        $"{pluginToCheck.Name}_{supportedExternalVersion}.dll", StringComparison.OrdinalIgnoreCase))
                                {
                                    var localPluginVersionInfo = FileVersionInfo.GetVersionInfo(localPluginFile);

                                    // Product metadata is trusted only when the product name is
                                    // exactly "ModPlus" and its version parses; otherwise file and
                                    // assembly versions are tried instead.
                                    if (!string.IsNullOrEmpty(localPluginVersionInfo.ProductName) &&
                                        localPluginVersionInfo.ProductName.Equals("ModPlus") &&
                                        Version.TryParse(localPluginVersionInfo.ProductVersion, out var localVersion) &&
                                        Version.Parse(pluginToCheck.Version) > localVersion)
                                    {
                                        result.Add(pluginToCheck);

                                        // The important flag depends on how far the remote version
                                        // is ahead, and is skipped for products whose messages are
                                        // ignored.
                                        if (UpdaterHelpers.IsImportantUpdate(
                                                Version.Parse(pluginToCheck.Version), localVersion)
                                         && !_updateMessage.IgnoreMessageForProduct(pluginToCheck.ProductFor))
                                        {
                                            _updateMessage.HasImportantUpdates = true;
                                        }

                                        break;
                                    }
                                    else if (NeedUpdateByFileCheck(localPluginFile, Version.Parse(pluginToCheck.Version), out localVersion))
                                    {
                                        // Reached whenever the ModPlus check fails, including when
                                        // the product version parsed but was not older. The file
                                        // or assembly version then decides, and localVersion is
                                        // overwritten with that value before the importance check.
                                        result.Add(pluginToCheck);

                                        if (UpdaterHelpers.IsImportantUpdate(
                                                Version.Parse(pluginToCheck.Version), localVersion)
                                            && !_updateMessage.IgnoreMessageForProduct(pluginToCheck.ProductFor))
                                        {
                                            _updateMessage.HasImportantUpdates = true;
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Если не указан например ProductExternalVersion
                        var pluginToCheck = new PluginUpdateItem
                        {
                            ProductFor = remotePlugin.ProductFor.ToString(),
                            Name = remotePlugin.Name,
                            AvailProductExternalVersion = string.Empty,
                            LocalName = Language.GetPluginLocalName(remotePlugin.Name),
                            Version = remotePlugin.Version.ToString()
                        };

                        // Without an external version the package name is Name_Version.mpif.
                        pluginToCheck.InstallationFileName = $"{pluginToCheck.Name}_{pluginToCheck.Version}.mpif";

                        // As in the versioned branch, the first older match adds the single item
                        // and breaks out of the loop.
                        foreach (var localPluginFile in localPluginFiles)
                        {
                            // The plugin's own file, "Name.dll" or "Name_ExternalVersion.dll" of any
                            // product version, can trigger the update.
                            var localPluginName = Path.GetFileNameWithoutExtension(localPluginFile);
                            // Matching ignores case and uses a prefix, e.g. for P the files P.dll,
                            // p_2021.dll and P_Extra.dll all match while PX.dll does not.
                            if (localPluginName.Equals(pluginToCheck.Name, StringComparison.OrdinalIgnoreCase) ||
                                localPluginName.StartsWith(pluginToCheck.Name + "_", StringComparison.OrdinalIgnoreCase))
                            {
                                var pluginLocalVersionInfo = FileVersionInfo.GetVersionInfo(localPluginFile);
                                if (!string.IsNullOrEmpty(pluginLocalVersionInfo.ProductName) &&
                                    pluginLocalVersionInfo.ProductName.Equals("ModPlus") &&
                                    Version.TryParse(pluginLocalVersionInfo.ProductVersion, out var localVersion) &&
                                    Version.Parse(pluginToCheck.Version) > localVersion)
                                {
                                    result.Add(pluginToCheck);

                                    if (UpdaterHelpers.IsImportantUpdate(
                                            Version.Parse(pluginToCheck.Version), localVersion)
                                        && !_updateMessage.IgnoreMessageForProduct(pluginToCheck.ProductFor))
                                    {
                                        _updateMessage.HasImportantUpdates = true;
                                    }

                                    break;
                                }
                                else if (NeedUpdateByFileCheck(localPluginFile, Version.Parse(pluginToCheck.Version),out localVersion))
                                {
                                    // Same fallback as in the versioned branch: the file or
                                    // assembly version decides and supplies the local version for
                                    // the importance test.
                                    result.Add(pluginToCheck);

                                    if (UpdaterHelpers.IsImportantUpdate(
                                            Version.Parse(pluginToCheck.Version), localVersion)
                                        && !_updateMessage.IgnoreMessageForProduct(pluginToCheck.ProductFor))
                                    {
                                        _updateMessage.HasImportantUpdates = true;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, such as a failure to read the Functions folder, ends the whole
                // scan here.
                UpdaterHelpers.ProcessException(exception);
            }

            return result;
        }

        private bool NeedUpdateByFileCheck(string fileName, Version remoteVersion, out Version localVersion)
        {
            try
            {
                if (Version.TryParse(FileVersionInfo.GetVersionInfo(fileName).FileVersion, out localVersion))
                {
                    return localVersion != null && remoteVersion > localVersion;
                }

                // Reached when FileVersion is missing or unparsable; GetAssemblyName reads the
                // version from the assembly manifest and throws for a file that is not a .NET
                // assembly, which lands in the catch.
                localVersion = AssemblyName.GetAssemblyName(fileName).Version;
                return localVersion != null && remoteVersion > localVersion;
            }
            catch
            {
                localVersion = new Version(0, 0, 0, 1);
                return true;
            }
        }
    }
}
