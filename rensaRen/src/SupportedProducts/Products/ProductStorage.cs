using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SupportedProducts.Products
{
    /// <summary>
    /// The host programs installed on this machine, found when the storage is made: AutoCAD from its product keys
    /// (HKLM\Software\Autodesk\AutoCAD), Revit and Renga from the uninstall records (HKLM and HKCU)
    /// </summary>
    public class ProductStorage
    {
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        private static readonly Regex RevitName = new Regex(@"^(Autodesk )?Revit (\d{4})$");

        /// <summary>
        /// Constructor
        /// </summary>
        public ProductStorage()
        {
            Autocad = FindAutocad().GroupBy(p => p.SubVersion).Select(g => g.First()).ToList();
            var records = UninstallRecords().ToList();
            Revit = records
                .Select(r => (r.Name, Match: RevitName.Match(r.Name)))
                .Where(r => r.Match.Success && ProductHelpers.SupportedRevitVersions.Contains(r.Match.Groups[2].Value))
                .GroupBy(r => r.Match.Groups[2].Value)
                .OrderBy(g => g.Key)
                .Select(g => new RevitProduct(g.First().Name, g.Key))
                .ToList();
            Renga = records
                .Where(r => r.Name.StartsWith("Renga") && !string.IsNullOrEmpty(r.Location) && Directory.Exists(r.Location))
                .GroupBy(r => r.Location.TrimEnd('\\', '/'))
                .Select(g => new RengaProduct(g.First().Name, g.First().Version, g.Key))
                .ToList();
        }

        /// <summary>
        /// Installed AutoCAD products of the supported releases
        /// </summary>
        public List<AutocadProduct> Autocad { get; }

        /// <summary>
        /// Installed Revit versions that are supported
        /// </summary>
        public List<RevitProduct> Revit { get; }

        /// <summary>
        /// Installed Renga
        /// </summary>
        public List<RengaProduct> Renga { get; }

        private static IEnumerable<AutocadProduct> FindAutocad()
        {
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var acad = baseKey.OpenSubKey(@"Software\Autodesk\AutoCAD"))
                {
                    if (acad == null)
                        continue;
                    foreach (var release in acad.GetSubKeyNames().Where(ProductHelpers.AutocadReleases.ContainsKey))
                    {
                        using (var releaseKey = acad.OpenSubKey(release))
                        {
                            foreach (var product in releaseKey?.GetSubKeyNames().Where(n => n.StartsWith("ACAD-")) ?? Enumerable.Empty<string>())
                            {
                                using (var productKey = releaseKey.OpenSubKey(product))
                                {
                                    var year = ProductHelpers.AutocadReleases[release];
                                    var name = productKey?.GetValue("ProductName") as string ?? "AutoCAD " + year;
                                    yield return new AutocadProduct(name, year, $@"{release}\{product}");
                                }
                            }
                        }
                    }
                }
            }
        }

        private static IEnumerable<(string Name, string Version, string Location)> UninstallRecords()
        {
            var roots = new[]
            {
                (RegistryHive.LocalMachine, RegistryView.Registry64),
                (RegistryHive.LocalMachine, RegistryView.Registry32),
                (RegistryHive.CurrentUser, RegistryView.Default)
            };
            foreach (var (hive, view) in roots)
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (var uninstall = baseKey.OpenSubKey(UninstallKey))
                {
                    if (uninstall == null)
                        continue;
                    foreach (var name in uninstall.GetSubKeyNames())
                    {
                        using (var record = uninstall.OpenSubKey(name))
                        {
                            if (record?.GetValue("DisplayName") is string displayName)
                            {
                                yield return (displayName,
                                    record.GetValue("DisplayVersion") as string ?? string.Empty,
                                    record.GetValue("InstallLocation") as string ?? string.Empty);
                            }
                        }
                    }
                }
            }
        }
    }
}
