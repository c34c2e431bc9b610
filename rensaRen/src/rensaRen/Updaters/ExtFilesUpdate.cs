/*
 * Downloads and installs the package of shared extension libraries when the installed copy is
 * absent, incomplete or older than the server's. UpdateExtGeneralFiles first gives up if any
 * dependent application is open. It then gathers the locally recorded version, the remote
 * component and the remote list of library files, and uses HasMissedLibraries to find libraries
 * absent from disk. When an update is needed, it writes the downloaded package into an
 * installation directory and installs it through UpdaterHelpers.InstallMpif. Only after that
 * succeeds does it store the new version locally.
 */
namespace rensaRen.Updaters;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Utils;
using Web;
using Web.Dto;
using Web.Dto.Enums;

/// <summary>
/// Обновление файлов общих подгружаемых библиотек
/// </summary>
public class ExtFilesUpdate
{
    private const string ExtGeneralFilesMpif = "ExtGeneralFiles.mpif";

    /// <summary>
    /// Обновление файлов
    /// </summary>
    /// <param name="apiClient">Клиент API обновлений</param>
    /// <param name="storageClient">Клиент файлового хранилища</param>
    /// <param name="remoteComponents">Объекты компонентов на сервере</param>
    /// <returns>True - если выполнено обновление</returns>
    public async Task<bool> UpdateExtGeneralFiles(UpdateApiClient apiClient, StorageApiClient storageClient, List<ComponentDto>? remoteComponents = null)
    {
        try
        {
            // Returns false before any network call when DependencyAppsWorkStatus reports an open
            // application.
            if (DependencyAppsWorkStatus.IsAnyOpen())
            {
                return false;
            }

            Version? currentVersion = SupportedProducts.VersionUtils.GetExtGeneralFilesVersion();

            // The caller's list is reused when given; only a null argument triggers a
            // GetAllComponents request.
            remoteComponents ??= await apiClient.GetAllComponents();
            var remoteComponent = remoteComponents.FirstOrDefault(c => c.ComponentType == ComponentType.ExtGeneralFiles);
            // Only entries whose Extension is exactly ".dll" are checked for presence on disk;
            // other remote files play no part in the decision.
            IEnumerable<RemoteFileInfoDto> remoteFileInfos = (await apiClient.GetExtGeneralFileInfos()).Where(f => f.Extension == ".dll");
            // Проверка версии
            bool needToUpdate;
            // Checked in order: no recorded local version, no remote component, or any missing
            // library each force an update; only when all three pass does the version comparison
            // decide.
            if (currentVersion is null)
            {
                needToUpdate = true;
            }
            else if (remoteComponent is null)
            {
                needToUpdate = true;
            }
            else if (HasMissedLibraries(remoteFileInfos))
            {
                needToUpdate = true;
            }
            else
            {
                needToUpdate = remoteComponent.Version > currentVersion;
            }

            if (needToUpdate)
            {
                string mpifFileName = Path.Combine(UpdaterSettings.GetRandomInstallationDirectory(), ExtGeneralFilesMpif);
                using var stream = await storageClient.DownloadExtGeneralFilesMpif();
                // A null or empty download writes nothing, so the File.Exists test below fails and
                // the method returns false.
                if (stream is not null && stream.Length > 0)
                {
                    using (var fileStream = new FileStream(mpifFileName, FileMode.Create))
                    {
                        // CopyToAsync copies from the current position, so the stream is rewound
                        // first.
                        stream.Position = 0;
                        await stream.CopyToAsync(fileStream);
                    }
                }

                if (File.Exists(mpifFileName))
                {
                    if (await UpdaterHelpers.InstallMpif(new[] { mpifFileName }, false))
                    {
                        SupportedProducts.VersionUtils.SetExtGeneralFilesVersion(remoteComponent is null ? new Version(1, 0, 0, 0) : remoteComponent.Version);
                        return true;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            UpdaterHelpers.ProcessException(exception);
        }

        return false;
    }

    /// <summary>
    /// Проверка наличия на диске файлов библиотек
    /// </summary>
    /// <param name="remoteFileInfos">Объекты файлов на хранилище для проверки наличия на диске</param>
    /// <returns>True - если хотя бы одного файла нет на диске</returns>
    private bool HasMissedLibraries(IEnumerable<RemoteFileInfoDto> remoteFileInfos)
    {
        // Returns true at the first remote file name not found in ExtensionsDirectory, and false
        // for an empty list; any exception also yields true, which makes the caller update.
        try
        {
            foreach (var remoteFileInfo in remoteFileInfos)
            {
                if (!File.Exists(Path.Combine(UpdaterSettings.ExtensionsDirectory, remoteFileInfo.FileName)))
                {
                    return true;
                }
            }

            return false;
        }
        catch
        {
            return true;
        }
    }
}
