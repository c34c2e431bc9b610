using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using rensaRen.Models;
using rensaRen.Updaters;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using SupportedProducts;
using SupportedProducts.Products;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Installed versions of the components and plugins beside the versions on the server
    /// </summary>
    public partial class ComponentsInfo
    {
        private List<ComponentInfoItem> _items = new List<ComponentInfoItem>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentsInfo()
        {
            InitializeComponent();
            Loaded += async (_, _) =>
            {
                try
                {
                    using (var client = await UpdateApiClient.CreateClientAsync())
                    {
                        var components = await client.GetAllComponents();
                        _items = GetComponents(components).Concat(GetPlugins(await client.GetAllFunctions())).ToList();
                    }
                }
                catch (Exception exception)
                {
                    UpdaterHelpers.ProcessException(exception);
                }

                LvComponents.ItemsSource = _items;
            };
        }

        private static IEnumerable<ComponentInfoItem> GetComponents(List<ComponentDto> components)
        {
            var extensions = UpdaterSettings.ExtensionsDirectory;
            var dwgBase = Path.Combine(UpdaterSettings.DwgBaseDirectory, "mpDwgBase.xml");
            var local = new List<(ComponentType Type, string Name, string LocalName, Version Version)>
            {
                (ComponentType.AutoUpdater, "AutoUpdater", rensaRen.Language.GetPluginLocalName("AutoUpdater"), typeof(ComponentsInfo).Assembly.GetName().Version),
                (ComponentType.Configurator, "Configurator", rensaRen.Language.GetPluginLocalName("Configurator"), FileVersion(Path.Combine(UpdaterSettings.CurDir, "mpConfig.exe"))),
                (ComponentType.Data, "Data", rensaRen.Language.GetItem("AutoUpdater", "h34"), FileVersion(Path.Combine(UpdaterSettings.CurDir, "Data", "mpBaseInt.dll"))),
                (ComponentType.DwgBase, "DwgBase", rensaRen.Language.GetItem("AutoUpdater", "h35"),
                    File.Exists(dwgBase) && Version.TryParse(XElement.Load(dwgBase).Attribute("version")?.Value, out var v) ? v : null),
                (ComponentType.ExtAutocadDlls, "ExtDlls", rensaRen.Language.GetPluginLocalName("AutocadDlls"),
                    ProductHelpers.SupportedAutocadExternalVersions.Select(p => FileVersion(Path.Combine(extensions, $"LanleTro_{p}.dll"))).Max()),
                (ComponentType.ExtRevitDlls, "ExtRevitDlls", rensaRen.Language.GetPluginLocalName("RevitDlls"),
                    ProductHelpers.SupportedRevitVersions.Select(p => FileVersion(Path.Combine(extensions, $"RenbeRia_{p}.dll"))).Max()),
                (ComponentType.ExtRengaDlls, "ExtRengaDlls", rensaRen.Language.GetPluginLocalName("RengaDlls"), FileVersion(Path.Combine(extensions, "LanleTro_Renga.dll"))),
                (ComponentType.ExtGeneralFiles, "ExtGeneralFiles", "ExtGeneralFiles", VersionUtils.GetExtGeneralFilesVersion())
            };
            return local.Select(c => new ComponentInfoItem(c.Name, c.LocalName, c.Version)
            {
                RemoteVersion = components.FirstOrDefault(r => r.ComponentType == c.Type)?.Version
            });
        }

        private static IEnumerable<ComponentInfoItem> GetPlugins(List<PluginDto> plugins)
        {
            foreach (var plugin in plugins.Where(p => p.IsPublished))
            {
                var installed = UpdaterHelpers.PluginVersions(plugin)
                    .Select(v => (ProductVersion: v, File: UpdatesInstaller.GetPluginFile(plugin.Name, v, plugin.ProductFor.ToString())))
                    .Where(f => !string.IsNullOrEmpty(f.File))
                    .ToList();
                var item = new ComponentInfoItem(
                    plugin.Name, rensaRen.Language.GetPluginLocalName(plugin.Name), installed.Select(f => FileVersion(f.File)).Max(), plugin.ProductFor)
                {
                    RemoteVersion = plugin.Version
                };
                item.ProductVersions.AddRange(installed.Select(f => f.ProductVersion).Where(p => !string.IsNullOrEmpty(p)));
                yield return item;
            }
        }

        private static Version FileVersion(string file)
        {
            return File.Exists(file) && Version.TryParse(FileVersionInfo.GetVersionInfo(file).FileVersion, out var version) ? version : null;
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            foreach (var item in _items)
                item.IsVisible = item.Title?.IndexOf(TbSearch.Text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
