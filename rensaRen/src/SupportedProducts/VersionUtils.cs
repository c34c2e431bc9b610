using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanleTroAPI;
using rensaRen.Utils;
using rensaRen.Web.Dto;

namespace SupportedProducts
{
    /// <summary>
    /// Versions and size of the installation
    /// </summary>
    public static class VersionUtils
    {
        private const string ExtGeneralFilesVersionName = "ExtGeneralFilesVersion";

        /// <summary>
        /// Version of the installed shared libraries (ExtGeneralFiles); null when none was installed
        /// </summary>
        public static Version GetExtGeneralFilesVersion()
        {
            return Version.TryParse(RegistryUtils.GetValue(ExtGeneralFilesVersionName), out var version) ? version : null;
        }

        /// <summary>
        /// Records the version of the installed shared libraries (ExtGeneralFiles)
        /// </summary>
        public static void SetExtGeneralFilesVersion(Version version)
        {
            RegistryUtils.SetValue(ExtGeneralFilesVersionName, version.ToString());
        }

        /// <summary>
        /// General version of the installation: the versions of its plugins added part by part. An installed plugin
        /// (a folder Functions\{product}\{name}) counts with the highest file version of its libraries; a plugin the
        /// installation lacks counts with its remote version, so only outdated plugins make the sum fall behind the
        /// server's general version
        /// </summary>
        /// <param name="missedPlugins">Remote plugins that aren't installed</param>
        public static Version GetGeneralVersion(List<PluginDto> missedPlugins)
        {
            var versions = missedPlugins.Select(p => p.Version).ToList();
            var functions = Path.Combine(Constants.CurrentDirectory, "Functions");
            if (Directory.Exists(functions))
            {
                foreach (var plugin in Directory.GetDirectories(functions).SelectMany(Directory.GetDirectories))
                {
                    var fileVersions = Directory.GetFiles(plugin, "*.dll")
                        .Select(f => Version.TryParse(System.Diagnostics.FileVersionInfo.GetVersionInfo(f).FileVersion, out var v) ? v : null)
                        .Where(v => v != null)
                        .ToList();
                    if (fileVersions.Any())
                        versions.Add(fileVersions.Max());
                }
            }

            int Sum(Func<Version, int> part) => versions.Sum(v => Math.Max(0, part(v)));
            return new Version(Sum(v => v.Major), Sum(v => v.Minor), Sum(v => v.Build), Sum(v => v.Revision));
        }

        /// <summary>
        /// Size of the installation folder in kilobytes (the uninstall record's EstimatedSize)
        /// </summary>
        public static int GetSize()
        {
            var bytes = new DirectoryInfo(Constants.CurrentDirectory)
                .GetFiles("*", SearchOption.AllDirectories)
                .Sum(f => f.Length);
            return (int)(bytes / 1024);
        }
    }
}
