/*
 * Compares six server-side components against what is installed locally and turns each one that is
 * newer or missing into an update item. CheckForUpdates picks each component from the shared
 * remote list by its ComponentType and passes it to its own check, in a fixed order, then
 * concatenates the results. Each check reads a local version, either the file version of an
 * executable or library or an attribute in an XML file. It compares that version with the remote
 * one and yields at most one AppUpdateItem. All checks share the caller's error list, to which
 * they add a read error when their component is absent. They also share the caller's
 * UpdateMessage, on which they can only raise HasImportantUpdates, never clear it.
 */
namespace rensaRen.Updaters;

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UpdateItems;
using Web.Dto;
using Web.Dto.Enums;

/// <summary>Проверка апдейтов ядра платформы</summary>
public class CoreUpdateChecker : IUpdateChecker
{
    /// <summary>
    /// Section key passed to Language.GetItem for the localized names of the data and drawing-base
    /// items.
    /// </summary>
    private const string LangItem = "AutoUpdater";
    /// <summary>
    /// Caller-owned list; each check appends KeyError.ErrorReadingFileOnSite when its component is
    /// missing from the remote list, so several missing components add the same key several times.
    /// </summary>
    private readonly List<KeyError> _errors;
    /// <summary>
    /// Only read, through FirstOrDefault by ComponentType, so a second entry of the same type is
    /// never looked at.
    /// </summary>
    private readonly List<ComponentDto> _components;
    /// <summary>
    /// Caller-owned and possibly shared with other checkers; the checks here only ever set
    /// HasImportantUpdates to true and consult IgnoreMessageForProduct to hold that flag back per
    /// product.
    /// </summary>
    private readonly UpdateMessage _updateMessage;

    /// <summary>Initializes a new instance of the <see cref="CoreUpdateChecker"/> class.</summary>
    /// <param name="errors">Error container</param>
    /// <param name="components">Remote components</param>
    /// <param name="updateMessage">Update message container</param>
    public CoreUpdateChecker(List<KeyError> errors, List<ComponentDto> components, UpdateMessage updateMessage)
    {
        // The references themselves are kept, so errors and flags set later are visible through
        // the caller's own objects.
        _errors = errors;
        _components = components;
        _updateMessage = updateMessage;
    }

    /// <inheritdoc />
    public List<BaseUpdateItem> CheckForUpdates()
    {
        List<BaseUpdateItem> retVal = new List<BaseUpdateItem>();
        try
        {
            // Each check catches its own exceptions and returns an empty sequence on failure, so
            // one failing component does not stop the rest; the order of these calls is the order
            // of items in the result.
            retVal.AddRange(CheckConfiguratorVersion(_components.FirstOrDefault(c => c.ComponentType == ComponentType.Configurator)));
            retVal.AddRange(CheckExtAutocadDllsVersion(_components.FirstOrDefault(c => c.ComponentType == ComponentType.ExtAutocadDlls)));
            retVal.AddRange(CheckExtRevitDllsVersion(_components.FirstOrDefault(c => c.ComponentType == ComponentType.ExtRevitDlls)));
            retVal.AddRange(CheckExtRengaDllsVersion(_components.FirstOrDefault(c => c.ComponentType == ComponentType.ExtRengaDlls)));
            retVal.AddRange(CheckDataVersion(_components.FirstOrDefault(c => c.ComponentType == ComponentType.Data)));
            retVal.AddRange(CheckDwgBaseVersion(_components.FirstOrDefault(c => c.ComponentType == ComponentType.DwgBase)));
        }
        catch (System.Exception exception)
        {
            // Reached only when something outside the individual checks throws, for example
            // FirstOrDefault on a null component list; items added before that point are still
            // returned.
            UpdaterHelpers.ProcessException(exception);
        }

        return retVal;
    }

    private IEnumerable<AppUpdateItem> CheckConfiguratorVersion(ComponentDto? configuratorComponent)
    {
        List<AppUpdateItem> retval = new List<AppUpdateItem>();
        try
        {
            // A missing remote entry is reported as a read error rather than as an update, and
            // yields nothing.
            if (configuratorComponent is null)
            {
                _errors.Add(KeyError.ErrorReadingFileOnSite);
                return retval;
            }

            bool needToUpdate = false;
            System.Version? remoteConfiguratorVersion = configuratorComponent.Version;
            var configuratorFileName = Path.Combine(UpdaterSettings.CurDir, "mpConfig.exe");
            // Only a FileVersion that parses as System.Version takes part in the comparison; an
            // executable whose version string does not parse yields no item and no flag.
            if (File.Exists(configuratorFileName))
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(configuratorFileName);
                ErrorsLogger.AddVariableToLog($"FileVersion {configuratorFileName}", fileVersion.FileVersion);
                ErrorsLogger.AddVariableToLog($"CheckConfiguratorVersion remote version", remoteConfiguratorVersion);
                if (System.Version.TryParse(fileVersion.FileVersion, out System.Version configuratorFileVersion))
                {
                    if (remoteConfiguratorVersion > configuratorFileVersion)
                    {
                        needToUpdate = true;
                    }

                    if (UpdaterHelpers.IsImportantUpdate(remoteConfiguratorVersion, configuratorFileVersion))
                    {
                        _updateMessage.HasImportantUpdates = true;
                    }
                }
            }
            else
            {
                // A missing executable counts as an important update with no product-level
                // suppression, unlike the other checks.
                needToUpdate = true;
                _updateMessage.HasImportantUpdates = true;
            }

            if (needToUpdate)
            {
                var conf = new AppUpdateItem
                {
                    Name = "Configurator",
                    LocalName = Language.GetPluginLocalName("Configurator"),
                    Version = remoteConfiguratorVersion.ToString(),
                    InstallationFileName = $"Configurator_{remoteConfiguratorVersion}.mpif"
                };
                retval.Add(conf);
            }
        }
        catch (System.Exception exception)
        {
            UpdaterHelpers.ProcessException(exception);
        }

        return retval;
    }

    /// <summary>
    /// Scans the libraries of every supported external version and stops at the first one that is
    /// missing or older than the remote version; one such finding is enough for a single item
    /// covering all of them. Example: with three supported versions where the first library is
    /// current and the second is absent, the loop sets needToUpdate on the second and breaks
    /// without looking at the third.
    /// </summary>
    private IEnumerable<AppUpdateItem> CheckExtAutocadDllsVersion(ComponentDto? extAutocadComponent)
    {
        List<AppUpdateItem> retval = new List<AppUpdateItem>();
        try
        {
            if (extAutocadComponent is null)
            {
                _errors.Add(KeyError.ErrorReadingFileOnSite);
                return retval;
            }

            bool needToUpdate = false;
            foreach (var productVersion in SupportedProducts.Products.ProductHelpers.SupportedAutocadExternalVersions)
            {
                string extDllFileName = Path.Combine(UpdaterSettings.ExtensionsDirectory, $"LanleTro_{productVersion}.dll");
                // A missing library always needs an update; whether it is also important depends
                // only on IgnoreMessageForProduct, and the loop breaks either way.
                if (!File.Exists(extDllFileName))
                {
                    needToUpdate = true;
                    if (_updateMessage.IgnoreMessageForProduct("AutoCAD"))
                    {
                        break;
                    }

                    _updateMessage.HasImportantUpdates = true;
                    break;
                }

                // A library whose FileVersion does not parse, or is not older than the remote
                // version, does not count, and the loop moves on to the next supported version.
                if (System.Version.TryParse(FileVersionInfo.GetVersionInfo(extDllFileName).FileVersion, out System.Version version)
                    && extAutocadComponent.Version > version)
                {
                    needToUpdate = true;
                    // Both outcomes break the loop; the condition only decides whether
                    // HasImportantUpdates is raised, which needs an important update and a product
                    // that is not ignored.
                    if (!UpdaterHelpers.IsImportantUpdate(extAutocadComponent.Version, version) || _updateMessage.IgnoreMessageForProduct("AutoCAD"))
                    {
                        break;
                    }

                    _updateMessage.HasImportantUpdates = true;
                    break;
                }
            }

            if (needToUpdate)
            {
                // Name differs from the key used for LocalName; Product carries the same key that
                // was passed to IgnoreMessageForProduct above.
                var ext = new AppUpdateItem
                {
                    Name = "ExtDlls",
                    LocalName = Language.GetPluginLocalName("AutocadDlls"),
                    Version = extAutocadComponent.Version.ToString(),
                    InstallationFileName = $"ExtDlls_{extAutocadComponent.Version}.mpif",
                    Product = "AutoCAD"
                };
                retval.Add(ext);
            }
        }
        catch (System.Exception exception)
        {
            UpdaterHelpers.ProcessException(exception);
        }

        return retval;
    }

    /// <summary>
    /// Same first-hit loop as CheckExtAutocadDllsVersion, run over SupportedRevitVersions with its
    /// own library name pattern, product key and item name.
    /// </summary>
    private IEnumerable<AppUpdateItem> CheckExtRevitDllsVersion(ComponentDto? revitComponent)
    {
        var retval = new List<AppUpdateItem>();
        try
        {
            if (revitComponent is null)
            {
                _errors.Add(KeyError.ErrorReadingFileOnSite);
                return retval;
            }

            bool needToUpdate = false;
            foreach (var productVersion in SupportedProducts.Products.ProductHelpers.SupportedRevitVersions)
            {
                string extDllFileName = Path.Combine(UpdaterSettings.ExtensionsDirectory, $"RenbeRia_{productVersion}.dll");
                if (!File.Exists(extDllFileName))
                {
                    needToUpdate = true;
                    if (_updateMessage.IgnoreMessageForProduct("Revit"))
                    {
                        break;
                    }

                    _updateMessage.HasImportantUpdates = true;
                    break;
                }

                if (System.Version.TryParse(FileVersionInfo.GetVersionInfo(extDllFileName).FileVersion, out System.Version version)
                    && revitComponent.Version > version)
                {
                    needToUpdate = true;
                    if (!UpdaterHelpers.IsImportantUpdate(revitComponent.Version, version) || _updateMessage.IgnoreMessageForProduct("Revit"))
                    {
                        break;
                    }

                    _updateMessage.HasImportantUpdates = true;
                    break;
                }
            }

            if (needToUpdate)
            {
                var ext = new AppUpdateItem
                {
                    Name = "ExtRevitDlls",
                    LocalName = Language.GetPluginLocalName("RevitDlls"),
                    Version = revitComponent.Version.ToString(),
                    InstallationFileName = $"ExtRevitDlls_{revitComponent.Version}.mpif",
                    Product = "Revit"
                };
                retval.Add(ext);
            }
        }
        catch (System.Exception exception)
        {
            UpdaterHelpers.ProcessException(exception);
        }

        return retval;
    }

    /// <summary>
    /// A single library decides the result because there is no per-version loop. A missing file
    /// needs an update and is important unless the product is ignored. An existing file needs an
    /// update only when its parsed FileVersion is older, and is important only when
    /// IsImportantUpdate agrees and the product is not ignored.
    /// </summary>
    private IEnumerable<AppUpdateItem> CheckExtRengaDllsVersion(ComponentDto? rengaComponent)
    {
        var retval = new List<AppUpdateItem>();
        try
        {
            if (rengaComponent is null)
            {
                _errors.Add(KeyError.ErrorReadingFileOnSite);
                return retval;
            }

            bool needToUpdate = false;
            string extDllFileName = Path.Combine(UpdaterSettings.ExtensionsDirectory, "LanleTro_Renga.dll");
            if (!File.Exists(extDllFileName))
            {
                needToUpdate = true;
                if (!_updateMessage.IgnoreMessageForProduct("Renga"))
                {
                    _updateMessage.HasImportantUpdates = true;
                }
            }
            else
            {
                // An unparseable FileVersion leaves needToUpdate false, so such a file never
                // triggers an update here.
                if (System.Version.TryParse(FileVersionInfo.GetVersionInfo(extDllFileName).FileVersion, out System.Version version)
                    && rengaComponent.Version > version)
                {
                    needToUpdate = true;
                    if (UpdaterHelpers.IsImportantUpdate(rengaComponent.Version, version) && !_updateMessage.IgnoreMessageForProduct("Renga"))
                    {
                        _updateMessage.HasImportantUpdates = true;
                    }
                }
            }

            if (needToUpdate)
            {
                var ext = new AppUpdateItem
                {
                    Name = "ExtRengaDlls",
                    LocalName = Language.GetPluginLocalName("RengaDlls"),
                    Version = rengaComponent.Version.ToString(),
                    InstallationFileName = $"ExtRengaDlls_{rengaComponent.Version}.mpif",
                    Product = "Renga"
                };
                retval.Add(ext);
            }
        }
        catch (System.Exception exception)
        {
            UpdaterHelpers.ProcessException(exception);
        }

        return retval;
    }

    /// <summary>
    /// Takes the file version of a library under CurDir\Data as the installed data version and uses
    /// the same product key as CheckExtAutocadDllsVersion. Ignoring that product therefore keeps
    /// data updates from being flagged important, but the item itself is still produced.
    /// </summary>
    private IEnumerable<AppUpdateItem> CheckDataVersion(ComponentDto? dataComponent)
    {
        List<AppUpdateItem> retval = new List<AppUpdateItem>();
        try
        {
            if (dataComponent is null)
            {
                _errors.Add(KeyError.ErrorReadingFileOnSite);
                return retval;
            }

            bool needToUpdate = false;
            var remoteDataVersion = dataComponent.Version;

            string mpBaseFileName = Path.Combine(UpdaterSettings.CurDir, "Data", "mpBaseInt.dll");
            // Missing file: an update is needed, and it is important unless the product is
            // ignored. Present file with an unparseable version: no update and no flag.
            if (File.Exists(mpBaseFileName))
            {
                if (System.Version.TryParse(FileVersionInfo.GetVersionInfo(mpBaseFileName).FileVersion, out System.Version mpBaseVer))
                {
                    if (remoteDataVersion > mpBaseVer)
                    {
                        needToUpdate = true;
                        if (UpdaterHelpers.IsImportantUpdate(remoteDataVersion, mpBaseVer) && !_updateMessage.IgnoreMessageForProduct("AutoCAD"))
                        {
                            _updateMessage.HasImportantUpdates = true;
                        }
                    }
                }
            }
            else
            {
                needToUpdate = true;
                if (!_updateMessage.IgnoreMessageForProduct("AutoCAD"))
                {
                    _updateMessage.HasImportantUpdates = true;
                }
            }

            if (needToUpdate)
            {
                var upd = new AppUpdateItem
                {
                    Name = "Data",
                    LocalName = Language.GetItem(LangItem, "h34"),
                    Version = remoteDataVersion.ToString(),
                    InstallationFileName = $"Data_{remoteDataVersion}.mpif",
                    Product = "AutoCAD"
                };
                retval.Add(upd);
            }
        }
        catch (System.Exception exception)
        {
            UpdaterHelpers.ProcessException(exception);
        }

        return retval;
    }

    /// <summary>
    /// Takes the installed drawing-base version from the version attribute on the root element of
    /// an XML file rather than from a file version.
    /// </summary>
    private IEnumerable<AppUpdateItem> CheckDwgBaseVersion(ComponentDto? dwgBaseComponent)
    {
        List<AppUpdateItem> retval = new List<AppUpdateItem>();
        try
        {
            if (dwgBaseComponent is null)
            {
                _errors.Add(KeyError.ErrorReadingFileOnSite);
                return retval;
            }

            bool needToUpdate = false;
            System.Version remoteDwgBase = dwgBaseComponent.Version;

            var dwgBaseFileName = Path.Combine(UpdaterSettings.DwgBaseDirectory, "mpDwgBase.xml");
            if (File.Exists(dwgBaseFileName))
            {
                // The null-conditional chain yields null when the root element or the attribute is
                // absent, and that case goes to the same branch as an empty attribute.
                string dwgBaseVer = XDocument.Load(dwgBaseFileName).Root?.Attribute("version")?.Value;
                if (!string.IsNullOrEmpty(dwgBaseVer))
                {
                    System.Version currentDwgBaseVersion = System.Version.Parse(dwgBaseVer);
                    if (remoteDwgBase > currentDwgBaseVersion)
                    {
                        needToUpdate = true;
                        if (UpdaterHelpers.IsImportantUpdate(remoteDwgBase, currentDwgBaseVersion) && !_updateMessage.IgnoreMessageForProduct("AutoCAD"))
                        {
                            _updateMessage.HasImportantUpdates = true;
                        }
                    }
                }
                else
                {
                    // A file without a usable version attribute is treated as outdated, and the
                    // update is important unless the product is ignored.
                    needToUpdate = true;
                    if (!_updateMessage.IgnoreMessageForProduct("AutoCAD"))
                    {
                        _updateMessage.HasImportantUpdates = true;
                    }
                }
            }
            else
            {
                // A missing file needs an update but, unlike the missing-attribute case, leaves
                // HasImportantUpdates untouched.
                needToUpdate = true;
            }

            if (needToUpdate)
            {
                var upd = new AppUpdateItem
                {
                    Name = "DwgBase",
                    LocalName = Language.GetItem(LangItem, "h35"),
                    Version = remoteDwgBase.ToString(),
                    InstallationFileName = $"DwgBase_{remoteDwgBase}.mpif",
                    Product = "AutoCAD"
                };
                retval.Add(upd);
            }
        }
        catch (System.Exception exception)
        {
            UpdaterHelpers.ProcessException(exception);
        }

        return retval;
    }
}
