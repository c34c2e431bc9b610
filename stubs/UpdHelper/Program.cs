// Stand-in for the update helper (updHelper.exe) that the tray program carries and starts to update itself, not the real helper.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UpdHelper
{
    /// <summary>
    /// Written into the program folder and started there with no arguments (rensaRen's ModuleInstaller): ends the
    /// tray program of this session, extracts the downloaded Temp\AutoUpdater_*.mpif into the program folder, leaves
    /// updMsg.txt for the start-up's balloon and starts rensaRen.exe again
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                // a process that ends while the processes are listed throws here; the update is installed all the same
                var sessionId = Process.GetCurrentProcess().SessionId;
                foreach (var process in Process.GetProcessesByName("rensaRen").Where(p => p.SessionId == sessionId))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }

            try
            {
                // the newest download; as the installer extracts an .mpif: each entry at its path under the folder,
                // its folders created, an existing file replaced, an entry leaving the folder not written
                var mpif = Directory.GetFiles(Path.Combine(folder, "Temp"), "AutoUpdater_*.mpif").OrderBy(File.GetLastWriteTimeUtc).Last();
                using (var archive = ZipFile.OpenRead(mpif))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var path = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                        if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                            continue;
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        if (entry.Name != string.Empty)
                            entry.ExtractToFile(path, true);
                    }
                }

                File.WriteAllText(Path.Combine(folder, "updMsg.txt"), string.Empty);
            }
            catch (Exception exception)
            {
                // the tray program is started again all the same
                Console.Error.WriteLine(exception);
            }

            Process.Start(Path.Combine(folder, "rensaRen.exe"));
        }
    }
}
