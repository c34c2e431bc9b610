// Stand-in for the mail server the error reports are sent through, not a real mail server: SMTP with STARTTLS
// and AUTH (any user is let in); every message it receives is appended to a file.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Server
{
    /// <summary>
    /// SMTP on 127.0.0.1: EHLO offers STARTTLS (with the given certificate) and AUTH LOGIN/PLAIN; each message is
    /// appended to the file as its envelope (MAIL FROM, RCPT TO) and its data
    /// </summary>
    public sealed class SmtpStandIn : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly string _file;
        private readonly X509Certificate2 _certificate;
        private readonly object _sync = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port">Port on 127.0.0.1</param>
        /// <param name="file">File the messages are appended to</param>
        /// <param name="certificate">Certificate (with its private key) of the TLS connection</param>
        public SmtpStandIn(int port, string file, X509Certificate2 certificate)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _file = file;
            _certificate = certificate;
        }

        /// <summary>
        /// Start listening
        /// </summary>
        public void Start()
        {
            _listener.Start();
            Accept();
        }

        /// <inheritdoc />
        public void Dispose() => _listener.Stop();

        private void Accept() => _listener.BeginAcceptTcpClient(OnAccepted, null);

        private void OnAccepted(IAsyncResult result)
        {
            TcpClient client;
            try
            {
                client = _listener.EndAcceptTcpClient(result);
            }
            catch (Exception)
            {
                // stopped
                return;
            }

            Accept();
            Serve(client);
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var (reader, writer) = Open(stream);
                    var envelope = new StringBuilder();
                    writer.WriteLine("220 localhost SMTP stand-in");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var verb = line.Split(' ')[0].ToUpperInvariant();
                        switch (verb)
                        {
                            case "EHLO":
                            case "HELO":
                                writer.WriteLine("250-localhost");
                                if (!(stream is SslStream))
                                    writer.WriteLine("250-STARTTLS");
                                writer.WriteLine("250 AUTH LOGIN PLAIN");
                                break;
                            case "STARTTLS":
                                writer.WriteLine("220 Ready to start TLS");
                                var ssl = new SslStream(stream);
                                // Mono's mail client asks for TLS 1.0 (SslProtocols.Default); .NET's for TLS 1.2
                                ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                                stream = ssl;
                                (reader, writer) = Open(stream);
                                break;
                            case "AUTH":
                                Authenticate(line, reader, writer);
                                break;
                            case "MAIL":
                            case "RCPT":
                                // MAIL and RCPT are accepted with any address and in any order,
                                // and DATA is accepted even when neither came first, unlike a
                                // standard SMTP server, which refuses DATA before a recipient is
                                // given.
                                envelope.AppendLine(line);
                                writer.WriteLine("250 OK");
                                break;
                            case "DATA":
                                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                var data = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                                lock (_sync)
                                    File.AppendAllText(_file, envelope + data.ToString() + Environment.NewLine, new UTF8Encoding(false));
                                envelope.Clear();
                                writer.WriteLine("250 OK");
                                break;
                            case "QUIT":
                                writer.WriteLine("221 Bye");
                                return;
                            case "RSET":
                            case "NOOP":
                                // RSET answers 250 but leaves the envelope as it is, so its lines
                                // still go out with the next message, unlike a standard SMTP
                                // server, where RSET discards the sender and recipients given so
                                // far.
                                writer.WriteLine("250 OK");
                                break;
                            default:
                                writer.WriteLine("502 Command not implemented");
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private static void Authenticate(string line, StreamReader reader, StreamWriter writer)
        {
            var parts = line.Split(' ');
            var mechanism = parts.Length > 1 ? parts[1].ToUpperInvariant() : string.Empty;
            if (mechanism == "LOGIN")
            {
                // user name and password, each asked for in base64
                writer.WriteLine("334 VXNlcm5hbWU6");
                reader.ReadLine();
                writer.WriteLine("334 UGFzc3dvcmQ6");
                reader.ReadLine();
            }
            else if (mechanism == "PLAIN")
            {
                if (parts.Length < 3)
                {
                    writer.WriteLine("334 ");
                    reader.ReadLine();
                }
            }
            else
            {
                writer.WriteLine("504 Unrecognized authentication type");
                return;
            }

            // Any user name and password reach this 235 without being checked, unlike a standard
            // SMTP server, which answers wrong credentials with 535.
            writer.WriteLine("235 Authentication successful");
        }

        private static (StreamReader, StreamWriter) Open(Stream stream) =>
            (new StreamReader(stream, Encoding.ASCII, false, 1024, true),
             new StreamWriter(stream, Encoding.ASCII, 1024, true) { NewLine = "\r\n", AutoFlush = true });
    }
}
