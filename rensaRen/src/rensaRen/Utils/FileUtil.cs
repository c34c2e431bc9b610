using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace rensaRen.Utils
{
    /// <summary>
    /// Files: icons from bytes, processes that hold a file
    /// </summary>
    public static class FileUtil
    {
        private const int ErrorMoreData = 234;

        /// <summary>
        /// Icon from the bytes of an .ico file
        /// </summary>
        public static System.Drawing.Icon BytesToIcon(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
                return new System.Drawing.Icon(stream);
        }

        /// <summary>
        /// Processes that hold the file open (asked of the Windows Restart Manager); none for a file that isn't there
        /// </summary>
        public static List<Process> WhoIsLocking(string path)
        {
            var processes = new List<Process>();
            if (!File.Exists(path))
                return processes;
            if (RmStartSession(out var session, 0, Guid.NewGuid().ToString()) != 0)
                throw new InvalidOperationException("Could not begin a Restart Manager session");
            try
            {
                if (RmRegisterResources(session, 1, new[] { path }, 0, null, 0, null) != 0)
                    throw new InvalidOperationException("Could not register the file with the Restart Manager");
                uint count = 0;
                var result = RmGetList(session, out var needed, ref count, null, out _);
                if (result == ErrorMoreData)
                {
                    var infos = new RmProcessInfo[needed];
                    count = needed;
                    result = RmGetList(session, out needed, ref count, infos, out _);
                    for (var i = 0; result == 0 && i < count; i++)
                    {
                        try
                        {
                            processes.Add(Process.GetProcessById(infos[i].Process.ProcessId));
                        }
                        catch (ArgumentException)
                        {
                            // the process has ended
                        }
                    }
                }

                if (result != 0 && result != ErrorMoreData)
                    throw new InvalidOperationException("Could not list the processes holding the file");
            }
            finally
            {
                RmEndSession(session);
            }

            return processes;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RmUniqueProcess
        {
            public int ProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RmProcessInfo
        {
            public RmUniqueProcess Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string AppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TsSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool Restartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint session, int flags, string sessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint session);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(
            uint session, uint files, string[] fileNames, uint applications, RmUniqueProcess[] processes, uint services, string[] serviceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(
            uint session, out uint needed, ref uint count, [In, Out] RmProcessInfo[] infos, out uint rebootReasons);
    }
}
