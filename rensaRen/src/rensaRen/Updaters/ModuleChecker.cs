/*
 * Offers an update of the assembly containing this code when the server lists a newer AutoUpdater
 * component than the executing assembly's version. A timestamp in the current user's registry
 * limits the check to once every four hours, and it is written only when an update item is
 * produced. If a package with the expected name already exists in the Temp folder under CurDir,
 * the item records it in DownloadedInstallationFile. When the remote version is not newer, that
 * Temp folder is deleted instead.
 */
namespace rensaRen.Updaters;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using UpdateItems;
using Web.Dto;
using Web.Dto.Enums;

/// <summary>Обновление ядра модуля MultiUpdater</summary>
public class ModuleChecker : IUpdateChecker
{
    /// <summary>
    /// Registry value holding the time of the last check that produced an item, stored as text in
    /// the current culture.
    /// </summary>
    private const string RegName = "LastReceivedUpdateData";
    private readonly List<ComponentDto> _components;

    /// <summary>Initializes a new instance of the <see cref="ModuleChecker"/> class.</summary>
    /// <param name="components">Объекты серверных компонентов</param>
    public ModuleChecker(List<ComponentDto> components)
    {
        _components = components;
    }

    /// <inheritdoc/>
    public List<BaseUpdateItem> CheckForUpdates()
    {
        List<BaseUpdateItem> retVal = new List<BaseUpdateItem>();
        string tempDir = Path.Combine(UpdaterSettings.CurDir, "Temp");
        var remoteModuleUpd = _components.FirstOrDefault(c => c.ComponentType == ComponentType.AutoUpdater);
        // No AutoUpdater entry on the server means no item and no change to either the registry or
        // the Temp folder.
        if (remoteModuleUpd is not null)
        {
            // Не проверять, если проверка была менее 4-х часов назад
            using (var regKey = Registry.CurrentUser.CreateSubKey("Software\\LanleTro\\AutoUpdater"))
            {
                // A missing or unparseable value fails TryParse, and the check goes ahead.
                // Example: a stored time of 10:00 checked at 13:30 gives 3.5 hours, which is under
                // 4, so an empty list is returned.
                if (DateTime.TryParse(regKey?.GetValue(RegName)?.ToString() ?? string.Empty, out DateTime lastCheck))
                {
                    if ((DateTime.Now - lastCheck).TotalHours < 4)
                    {
                        return retVal;
                    }
                }
            }

            var currentModuleVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (remoteModuleUpd.Version > currentModuleVersion)
            {
                var moduleUpdater = new UpdaterUpdateItem
                {
                    Name = "AutoUpdater",
                    LocalName = Language.GetPluginLocalName("AutoUpdater"),
                    Version = remoteModuleUpd.Version.ToString(),
                    Url = $"https://downloads.example/Downloads/AutoUpdater/AutoUpdater_{remoteModuleUpd.Version}.mpif",
                    InstallationFileName = $"AutoUpdater_{remoteModuleUpd.Version}.mpif"
                };
                var moduleInstallationFileName = Path.Combine(tempDir, moduleUpdater.InstallationFileName);
                if (File.Exists(moduleInstallationFileName))
                {
                    moduleUpdater.DownloadedInstallationFile = moduleInstallationFileName;
                }

                retVal.Add(moduleUpdater);

                // сохранение данных о проверке в реестре
                using (var regKey = Registry.CurrentUser.CreateSubKey("Software\\LanleTro\\AutoUpdater"))
                {
                    // Written with the current culture so that the culture-dependent
                    // DateTime.TryParse above reads it back under the same settings.
                    regKey?.SetValue(RegName, DateTime.Now.ToString(CultureInfo.CurrentCulture));
                }
            }
            else
            {
                // Удалить каталог с файлами, если он есть
                try
                {
                    // Deletes Temp recursively; a missing folder or a locked file makes Delete
                    // throw, and the exception is ignored.
                    Directory.Delete(tempDir, true);
                }
                catch
                {
                    // ignore
                }
            }
        }

        return retVal;
    }
}
