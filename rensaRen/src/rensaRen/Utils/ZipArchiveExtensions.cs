/*
 * Unpacks zip archives onto disk without downgrading files or rewriting identical ones. Each entry
 * is first extracted into a staging directory from UpdaterSettings. It is copied over the
 * destination only when the existing file has neither a higher file version nor the same MD5 hash.
 * Copies are retried up to three times, and CheckWhoIsLocked turns a file held by other processes
 * into an exception that triggers the retry. ExtractToDirectory keeps the archive's folder
 * structure and refuses entries that resolve outside the target, while ExtractToDirectoryOnlyFiles
 * drops folders and puts every file directly in the target.
 */
namespace rensaRen.Utils;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;

/// <summary>Расширение для архива</summary>
public static class ZipArchiveExtensions
{
    private static readonly char Separator = Path.DirectorySeparatorChar;

    /// <summary>
    /// Распаковывает архив в заданный каталог, 
    /// перезаписывает существующие файлы только если он не занят и имеет более низкую версию по сравнению с распаковываемым.
    /// </summary>
    /// <param name="archive">Текущий архив</param>
    /// <param name="destinationDirectoryName">Каталог назначения для распаковки архива</param>
    /// <param name="skipExceptionsWhenUnpack">Не вызывать исключений при ошибке распаковки (распаковка каждого файла будет производиться в независимый блок try-catch)</param>
    /// <exception cref="Exception">Вызывается, если распаковка файла закончилась неудачно</exception>>
    public static async Task ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool skipExceptionsWhenUnpack)
    {
        string temporaryDirectory = UpdaterSettings.GetRandomInstallationDirectory();
        foreach (var entry in archive.Entries)
        {
            // Entry names use '/' as the separator; they are turned into paths of the system under both
            // the destination and the staging directory so the two copies line up one to one.
            string destinationFileName = $"{destinationDirectoryName.TrimEnd(Separator)}{Separator}{entry.FullName.Replace('/', Separator)}";
            string temporaryFileName = $"{temporaryDirectory.TrimEnd(Separator)}{Separator}{entry.FullName.Replace('/', Separator)}";

            // Catches entry names that climb out of a directory. Example: destination C:\App and
            // entry "../a.dll" resolve to C:\a.dll, which does not start with C:\App\, so the
            // entry is skipped when skipping is allowed; otherwise extraction stops with an
            // IOException.
            if (!IsInsideDirectory(destinationDirectoryName, destinationFileName) || !IsInsideDirectory(temporaryDirectory, temporaryFileName))
            {
                if (skipExceptionsWhenUnpack)
                {
                    continue;
                }

                throw new IOException($"Entry \"{entry.FullName}\" is outside of the destination directory");
            }

            // An empty Name marks a folder entry whose FullName ends with '/'. For "lib/sub/",
            // GetDirectoryName of the built path is ...\lib\sub, and that folder is created in
            // both trees.
            if (entry.Name == string.Empty)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFileName) ?? throw new InvalidOperationException());
                Directory.CreateDirectory(Path.GetDirectoryName(temporaryFileName) ?? throw new InvalidOperationException());
            }
            else
            {
                string curDir = destinationDirectoryName;
                // Creates each parent folder of the entry in turn; for "a/b/c.dll" the split gives
                // three parts, and the loop creates a and then a\b, leaving the last part as the
                // file name.
                for (int i = 0; i < entry.FullName.Replace('/', Separator).Split(Separator).Length - 1; i++)
                {
                    string dirName = entry.FullName.Replace('/', Separator).Split(Separator)[i];
                    curDir = curDir + Separator + dirName;
                    Directory.CreateDirectory(curDir);
                }

                curDir = temporaryDirectory;
                for (int i = 0; i < entry.FullName.Replace('/', Separator).Split(Separator).Length - 1; i++)
                {
                    string dirName = entry.FullName.Replace('/', Separator).Split(Separator)[i];
                    curDir = curDir + Separator + dirName;
                    Directory.CreateDirectory(curDir);
                }

                // ExtractToFile without an overwrite flag throws if the file exists, so a stale
                // staging copy is removed first.
                if (File.Exists(temporaryFileName))
                {
                    File.Delete(temporaryFileName);
                }

                entry.ExtractToFile(temporaryFileName);

                bool needToCopy = true;
                // Skips the copy when the installed file has a higher file version or, failing
                // that, when both files have the same MD5 hash; a file not yet present at the
                // destination is always copied.
                if (File.Exists(destinationFileName))
                {
                    if (IsExistVersionHigher(destinationFileName, temporaryFileName))
                    {
                        needToCopy = false;
                    }
                    else if (CalculateMD5(destinationFileName) == CalculateMD5(temporaryFileName))
                    {
                        needToCopy = false;
                    }
                }

                if (needToCopy)
                {
                    // Up to three attempts, with a one-second wait after a failed first or second
                    // attempt. A failure on the third attempt is rethrown unless skipping is
                    // requested or the destination name ends with ".xml"; in those cases the
                    // destination is left as it was and extraction goes on.
                    int tryCount = 0;
                    while (tryCount < 3)
                    {
                        try
                        {
                            tryCount++;

                            // Check who is locking
                            CheckWhoIsLocked(destinationFileName);

                            // Перезапись файла
                            FileSystem.CopyFile(temporaryFileName, destinationFileName, overwrite: true);

                            // Атрибуты файла
                            SetFileAttributes(destinationFileName);
                            break;
                        }
                        catch (Exception)
                        {
                            if (tryCount < 3)
                            {
                                await Task.Delay(1_000);
                            }
                            else if (!skipExceptionsWhenUnpack && !destinationFileName.EndsWith(".xml"))
                            {
                                throw;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Распаковывает только файлы архива в заданный каталог, 
    /// перезаписывает существующие файлы только если он не занят и имеет более низкую версию по сравнению с распаковываемым.
    /// </summary>
    /// <param name="archive">Текущий архив</param>
    /// <param name="destinationDirectoryName">Каталог назначения для распаковки архива</param>
    /// <param name="skipExceptionsWhenUnpack">Не вызывать исключений при ошибке распаковки (распаковка каждого файла будет производиться в независимый блок try-catch)</param>
    /// <exception cref="Exception">Вызывается, если распаковка файла закончилась неудачно</exception>>
    public static async Task ExtractToDirectoryOnlyFiles(this ZipArchive archive, string destinationDirectoryName, bool skipExceptionsWhenUnpack)
    {
        string temporaryDirectory = UpdaterSettings.GetRandomInstallationDirectory();
        foreach (var entry in archive.Entries)
        {
            // Folder entries have an empty Name and are skipped. Files keep only their Name, so
            // "a/x.dll" and "b/x.dll" both target the same destination path, and the one that
            // comes later in Entries is processed last.
            if (!string.IsNullOrEmpty(entry.Name))
            {
                string destinationFileName = Path.Combine(destinationDirectoryName, entry.Name);
                string temporaryFileName = Path.Combine(temporaryDirectory, entry.Name);

                if (File.Exists(temporaryFileName))
                {
                    File.Delete(temporaryFileName);
                }

                entry.ExtractToFile(temporaryFileName);

                bool needToCopy = true;
                if (File.Exists(destinationFileName))
                {
                    if (IsExistVersionHigher(destinationFileName, temporaryFileName))
                    {
                        needToCopy = false;
                    }
                    else if (CalculateMD5(destinationFileName) == CalculateMD5(temporaryFileName))
                    {
                        needToCopy = false;
                    }
                }

                if (needToCopy)
                {
                    // Same three-attempt scheme as in ExtractToDirectory, but the wait between
                    // attempts is three seconds.
                    int tryCount = 0;
                    while (tryCount < 3)
                    {
                        try
                        {
                            tryCount++;

                            // Check who is locking
                            CheckWhoIsLocked(destinationFileName);

                            // Перезапись файла
                            FileSystem.CopyFile(temporaryFileName, destinationFileName, overwrite: true);

                            // Атрибуты файла
                            SetFileAttributes(destinationFileName);
                            break;
                        }
                        catch (Exception)
                        {
                            if (tryCount < 3)
                            {
                                await Task.Delay(3_000);
                            }
                            else if (!skipExceptionsWhenUnpack && !destinationFileName.EndsWith(".xml"))
                            {
                                throw;
                            }
                        }
                    }
                }
            }
        }
    }

    private static bool IsInsideDirectory(string directory, string path)
    {
        // Appending the separator before GetFullPath stops a sibling with a longer name from
        // matching: with base C:\App\, the path C:\AppData\x fails the test. Case is ignored in
        // the comparison.
        string basePath = Path.GetFullPath(directory.TrimEnd(Separator) + Separator);
        return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    private static void CheckWhoIsLocked(string destinationFileName)
    {
        List<Process> lockingProcesses;
        try
        {
            // If the lock query itself fails, the file is treated as not locked, so the copy is
            // still attempted.
            lockingProcesses = FileUtil.WhoIsLocking(destinationFileName);
        }
        catch
        {
            lockingProcesses = new List<Process>();
        }

        if (lockingProcesses.Any())
        {
            // The IOException lists the locking process names and is caught by the caller's retry
            // loop like any other copy failure.
            throw new IOException($"File \"{destinationFileName}\" locked by: {string.Join(", ", lockingProcesses.Select(p => p.ProcessName))}");
        }
    }

    private static bool IsExistVersionHigher(string existFile, string newFile)
    {
        return Version.TryParse(FileVersionInfo.GetVersionInfo(existFile).FileVersion, out Version existFileVersion)
               && Version.TryParse(FileVersionInfo.GetVersionInfo(newFile).FileVersion, out Version newFileVersion)
               && existFileVersion > newFileVersion;
    }

    private static void SetFileAttributes(string fileName)
    {
        if (File.Exists(fileName))
        {
            try
            {
                // Resets the copied file to Normal, clearing attributes such as ReadOnly; a lack
                // of permission is ignored.
                File.SetAttributes(fileName, FileAttributes.Normal);
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    private static string CalculateMD5(string filename)
    {
        using var md5 = System.Security.Cryptography.MD5.Create();
        using var stream = File.OpenRead(filename);
        var hash = md5.ComputeHash(stream);
        // Produces lowercase hex without dashes, 32 characters for the 16-byte hash, so two files
        // compare as equal strings exactly when their hashes match.
        return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
    }
}
