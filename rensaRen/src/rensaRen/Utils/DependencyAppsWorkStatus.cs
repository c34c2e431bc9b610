/*
 * Reports whether the host design programs or the configurator are running, looking only at
 * processes in the current user's session. Process names are lowercased and matched exactly,
 * except in IsRengaOpen, which matches by substring.
 */
using System.Diagnostics;
using System.Linq;

// ReSharper disable StringLiteralTypo

namespace rensaRen.Utils
{
    public static class DependencyAppsWorkStatus
    {
        /// <summary>
        /// Same checks as IsSaprOpen, plus the configurator.
        /// </summary>
        public static bool IsAnyOpen()
        {
            if (IsAcadOpen())
                return true;
            if (IsRevitOpen())
                return true;
            if (IsRengaOpen())
                return true;
            if (IsConfiguratorOpen())
                return true;
            return false;
        }

        public static bool IsSaprOpen()
        {
            if (IsAcadOpen())
                return true;
            if (IsRevitOpen())
                return true;
            return IsRengaOpen();
        }

        public static bool IsAcadOpen()
        {
            return Check_IsOpen("acad");
        }

        public static bool IsRevitOpen()
        {
            return Check_IsOpen("revit") || Check_IsOpen("revitworker");
        }

        public static bool IsConfiguratorOpen()
        {
            return Check_IsOpen("mpconfig");
        }

        public static bool IsRengaOpen()
        {
            var userSession = Process.GetCurrentProcess().SessionId;
            // Substring match: any process whose lowercased name contains the text counts.
            return Process.GetProcesses()
                .Where(p => p.SessionId == userSession)
                .Any(t => t.ProcessName.ToLower().Contains("renga"));
        }

        private static bool Check_IsOpen(string name)
        {
            var userSession = Process.GetCurrentProcess().SessionId;
            // Exact match on the lowercased process name; ProcessName never includes the ".exe"
            // extension.
            return Process.GetProcesses()
                .Where(p => p.SessionId == userSession)
                .Any(t => t.ProcessName.ToLower() == name);
        }
    }
}
