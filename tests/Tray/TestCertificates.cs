/*
 * Each openssl step runs in the same temporary folder and reads the files the step before it
 * wrote. The order is therefore fixed: CA key and certificate, server key and request, server
 * certificate signed using the extension file, then a PKCS#12 bundle loaded as Server. Create is
 * the only way to build one, and Dispose removes the two things the constructor leaves behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Tests.Tray
{
    /// <summary>
    /// A certificate authority of the test, trusted by Mono for the current user while it lives (its certificate in
    /// the user's trust folder, ~/.config/.mono/new-certs/Trust, named by the subject hash), and a server certificate
    /// it issued for localhost and 127.0.0.1. Made with openssl.
    /// </summary>
    public sealed class TestCertificates : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "certificates-" + Guid.NewGuid().ToString("N"));
        private readonly string _trusted;

        private TestCertificates()
        {
            Directory.CreateDirectory(_folder);
            // CA:TRUE with keyCertSign makes the self-signed certificate usable as an issuer;
            // -nodes leaves the keys unencrypted, so no passphrase prompt waits on the redirected
            // process.
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 1 -subj /CN=TrayTestCA " +
                    "-addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign");
            OpenSsl("req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj /CN=localhost");
            // The alternative names let the certificate match a client connecting as localhost or
            // as 127.0.0.1.
            File.WriteAllText(Path.Combine(_folder, "server.ext"),
                "subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n");
            // No serial file exists yet, so -CAcreateserial creates one next to ca.pem.
            OpenSsl("x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out server.pem -days 1 -extfile server.ext");
            // SHA1 and 3DES protections are requested explicitly instead of openssl's defaults;
            // the password must match the one passed to X509Certificate2 below.
            OpenSsl("pkcs12 -export -in server.pem -inkey server.key -out server.pfx -passout pass:test " +
                    "-keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            Server = new X509Certificate2(Path.Combine(_folder, "server.pfx"), "test");

            var trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            // openssl prints the subject hash, and ".0" is the first slot for that hash. File.Copy
            // throws if a file with this name is already in the trust folder.
            _trusted = Path.Combine(trust, OpenSsl("x509 -hash -noout -in ca.pem").Trim() + ".0");
            File.Copy(Path.Combine(_folder, "ca.pem"), _trusted);
        }

        /// <summary>
        /// Server certificate with its private key
        /// </summary>
        public X509Certificate2 Server { get; }

        public static TestCertificates Create() => new TestCertificates();

        public void Dispose()
        {
            // The trusted copy is deleted first, so the CA is no longer trusted even if deleting
            // the folder throws.
            File.Delete(_trusted);
            Directory.Delete(_folder, true);
        }

        private string OpenSsl(string arguments)
        {
            var start = new ProcessStartInfo("openssl", arguments)
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Both streams are read to the end before waiting. The exit code is read only
                // after WaitForExit, and a nonzero code becomes an exception that carries
                // openssl's error text.
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"openssl {arguments}: {error}");
                // The returned standard output is used only by the hash call.
                return output;
            }
        }
    }
}
