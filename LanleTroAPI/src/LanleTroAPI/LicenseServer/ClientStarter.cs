using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using LanleTroAPI.Enums;

namespace LanleTroAPI.LicenseServer
{
    /// <summary>
    /// Client of the organisation's local licence server at
    /// <see cref="Variables.LocalLicenseServerIpAddress"/>:<see cref="Variables.LocalLicenseServerPort"/>.
    /// The protocol is lines of text: "PING" is answered "PONG"; "TAKE product user" is answered
    /// "OK" when a licence is taken for the connection, or "REFUSED reason"; "RELEASE" gives it back.
    /// </summary>
    public static class ClientStarter
    {
        private const int TimeoutMilliseconds = 3000;
        private static Connection _connection;

        /// <summary>
        /// The server answers at the set address
        /// </summary>
        public static bool IsLicenseServerAvailable()
        {
            try
            {
                using (var connection = Connection.Open())
                    return connection.Request("PING") == "PONG";
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A licence is held from the server
        /// </summary>
        public static bool IsClientWorking() => _connection != null;

        /// <summary>
        /// Take a licence for the product from the server; the connection is kept while the server
        /// gives it and closed when the server refuses
        /// </summary>
        public static void StartConnection(SupportedProduct product)
        {
            StopConnection();
            var connection = Connection.Open();
            var answer = connection.Request($"TAKE {product} {Environment.UserName.Replace(' ', '_')}");
            if (answer == "OK")
                _connection = connection;
            else
                connection.Dispose();
        }

        /// <summary>
        /// Give the licence back and close the connection
        /// </summary>
        public static void StopConnection()
        {
            var connection = _connection;
            _connection = null;
            if (connection == null)
                return;
            using (connection)
                connection.Request("RELEASE");
        }

        private sealed class Connection : IDisposable
        {
            private readonly TcpClient _client;
            private readonly StreamReader _reader;
            private readonly StreamWriter _writer;

            private Connection(TcpClient client)
            {
                _client = client;
                var stream = client.GetStream();
                stream.ReadTimeout = TimeoutMilliseconds;
                _reader = new StreamReader(stream, Encoding.UTF8);
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            }

            public static Connection Open()
            {
                var port = Variables.LocalLicenseServerPort ?? throw new InvalidOperationException("The licence server port is not set");
                var client = new TcpClient();
                if (!client.ConnectAsync(Variables.LocalLicenseServerIpAddress, port).Wait(TimeoutMilliseconds))
                {
                    client.Close();
                    throw new TimeoutException("The licence server does not answer");
                }

                return new Connection(client);
            }

            public string Request(string line)
            {
                _writer.WriteLine(line);
                return _reader.ReadLine()?.Trim() ?? string.Empty;
            }

            public void Dispose()
            {
                _client.Close();
            }
        }
    }
}
