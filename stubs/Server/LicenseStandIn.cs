// Stand-in for the vendor's local licence server, not the real service: it always refuses a licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Local licence server stand-in: UTF-8 lines ending in "\n". PING → PONG, TAKE → REFUSED, RELEASE → OK,
    /// anything else → ERROR
    /// </summary>
    public sealed class LicenseStandIn : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port">Port on 127.0.0.1</param>
        public LicenseStandIn(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// The last line a client sent
        /// </summary>
        public string LastRequest { get; private set; }

        /// <summary>
        /// Start listening
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                lock (_clients)
                    _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true })
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        writer.WriteLine(Answer(LastRequest = line.Trim()));
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                client.Close();
            }
        }

        private static string Answer(string line) => line.Split(' ')[0] switch
        {
            "PING" => "PONG",
            "TAKE" => "REFUSED no licences are issued by this server",
            "RELEASE" => "OK",
            _ => "ERROR"
        };
    }
}
