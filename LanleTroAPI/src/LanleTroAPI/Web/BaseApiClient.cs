/*
 * Wraps an HttpClient whose base address, timeout, proxy and credentials are fixed when the object
 * is built, and gives derived clients static helpers to download a base address as text. The
 * constructor also changes process-wide ServicePointManager settings, so every instance overwrites
 * them for the whole application. Dispose releases the HttpClient.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using JetBrains.Annotations;
using rensaRen;
using rensaRen.Web;

// ReSharper disable once CheckNamespace
namespace LanleTroAPI.Web
{
    /// <summary>
    /// Base api client
    /// </summary>
    public abstract class BaseApiClient : IDisposable
    {
        protected BaseApiClient([NotNull] string url, int timeout)
        {
            var handler = new HttpClientHandler
            {
                Proxy = Proxy.GetWebProxy(),
                Credentials = CredentialCache.DefaultNetworkCredentials
            };
            if (!url.EndsWith("/"))
                url += "/";
            HttpClient = new HttpClient(handler)
            {
                BaseAddress = new Uri(WebUtils.ApplyServerUrl(url)),
                Timeout = TimeSpan.FromSeconds(timeout)
            };
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                                                   | SecurityProtocolType.Tls11
                                                   | SecurityProtocolType.Tls12
                                                   | SecurityProtocolType.Tls13;
            // The callback is static and shared by the whole process, and it accepts a certificate
            // only when the SSL policy reported no errors.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
        }

        /// <summary>
        /// The <see cref="HttpClient"/> instance
        /// </summary>
        internal HttpClient HttpClient { get; }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing the HttpClient also disposes the handler made in the constructor, because
            // the handler was passed without turning off disposal.
            HttpClient?.Dispose();
        }

        /// <summary>
        /// Check server connection
        /// </summary>
        public async Task<bool> Ping()
        {
            try
            {
                var response = await HttpClient.GetAsync(string.Empty);
                // Any response other than 502 or 500 counts as reachable, including 404 or 401,
                // and any exception, such as a timeout, makes the result false.
                return response.StatusCode != 0
                       && response.StatusCode != HttpStatusCode.BadGateway
                       && response.StatusCode != HttpStatusCode.InternalServerError;
            }
            catch
            {
                // ignore
            }

            return false;
        }

        /// <summary>
        /// Returns the downloaded text unchanged, or an empty string on any failure; ApiClient
        /// treats an empty result as a signal to use its reserve URL.
        /// </summary>
        protected static async Task<string> TryGetBaseAddressAsync(string urlFile)
        {
            try
            {
                using (var client = WebUtils.GetWebClient())
                {
                    return await client.DownloadStringTaskAsync(new Uri(WebUtils.ApplyServerUrl(urlFile)));
                }
            }
            catch
            {
                // ignore
            }
        
            return string.Empty;
        }
        
        protected static string TryGetBaseAddress(string urlFile)
        {
            try
            {
                using (var client = WebUtils.GetWebClient())
                {
                    return client.DownloadString(new Uri(WebUtils.ApplyServerUrl(urlFile)));
                }
            }
            catch
            {
                // ignore
            }

            return string.Empty;
        }

        private static bool RemoteCertificateValidationCallback(
            object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
