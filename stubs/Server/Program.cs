// Stand-in for the vendor's web services (and local licence server), not the real service.
using System;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Command line: <c>Server.exe PORT DATA [--license LPORT]</c>; serves until killed
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Entry point
        /// </summary>
        /// <param name="args">PORT DATA [--license LPORT]</param>
        /// <returns>Exit code</returns>
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var port)
                || (args.Length > 2 && (args.Length != 4 || args[2] != "--license" || !int.TryParse(args[3], out _))))
            {
                Console.Error.WriteLine("Usage: Server.exe PORT DATA [--license LPORT]");
                return 2;
            }

            var web = new WebStandIn(port, args[1]);
            web.Start();
            Console.WriteLine($"Web stand-in on http://127.0.0.1:{port}/ serving {args[1]}");
            if (args.Length == 4)
            {
                var license = new LicenseStandIn(int.Parse(args[3]));
                license.Start();
                Console.WriteLine($"Licence server stand-in on 127.0.0.1:{args[3]}");
            }

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
