using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using rensaRen.Utils;
using Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stand-in web services on a free loopback port with a data folder of their own, and the
    /// ServerUrl setting pointing the code at them. Shared by every test class that reaches the web
    /// services: the API client keeps the base address it reads for the whole process.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Host named by the API url file of the data (the code's own fallback host differs)
        /// </summary>
        public const string ApiHost = "api2.service.example";

        private readonly WebStandIn _server;

        public StandIn()
        {
            Data = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Write("service.example/ApiUrls/api.txt", $"https://{ApiHost}/");
            Write("cadtools.example/checkProxy.txt", "00702ce2-6084-46b6-acd8-2f4e7c2cfd5a");
            Directory.CreateDirectory(Path.Combine(Data, ApiHost));
            Port = FreePort();
            _server = new WebStandIn(Port, Data);
            _server.Start();
            RegistryUtils.SetValue("ServerUrl", $"http://127.0.0.1:{Port}");
        }

        public string Data { get; }

        public int Port { get; }

        /// <summary>
        /// A port nothing listens on
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Write a file of the data folder, e.g. "HOST/PATH"
        /// </summary>
        public string Write(string path, string content)
        {
            var file = Path.Combine(Data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        public void Dispose()
        {
            RegistryUtils.SetValue("ServerUrl", string.Empty);
            _server.Dispose();
            Directory.Delete(Data, true);
        }
    }

    [CollectionDefinition(nameof(StandIn))]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
