using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using rensaRen.Utils;

namespace rensaRen.Web
{
    /// <summary>
    /// Методы расширения для WebClient
    /// </summary>
    public static class WebUtils
    {
        /// <summary>
        /// Получить экземпляр
        /// </summary>
        /// <returns>WebClient</returns>
        public static WebClient GetWebClient()
        {
            // This resets the same process-wide TLS and certificate settings as BaseApiClient, so
            // a WebClient created first gets them too.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            return new WebClient
            {
                Proxy = Proxy.GetWebProxy(),
                Credentials = CredentialCache.DefaultNetworkCredentials
            };
        }

        /// <summary>
        /// Where the registry value ServerUrl is set (e.g. http://127.0.0.1:8080), a request to
        /// https://HOST/PATH goes to ServerUrl/HOST/PATH instead; other addresses stay as they are
        /// </summary>
        public static string ApplyServerUrl(string url)
        {
            var serverUrl = RegistryUtils.GetValue("ServerUrl");
            if (string.IsNullOrEmpty(serverUrl) || !Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
                return url;
            return serverUrl.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery;
        }

        /// <summary>
        /// Метод проверки доступности сервисов
        /// </summary>
        /// <param name="tryCount">Количество попыток проверки</param>
        /// <param name="sleep">Задержка между попытками (в миллисекундах)</param>
        /// <returns>
        /// Кортеж (flag, e):
        /// flag = true, if all good; else flag = false and e &gt; 0 
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">Если какой-либо аргумент меньше 1</exception>
        public static async Task<Tuple<bool, Exception>> HasAllConnectionAsync(int tryCount, int sleep = 2000)
        {
            if (tryCount < 1)
                throw new ArgumentOutOfRangeException(nameof(tryCount), @"The argument ""tryCount"" value must have a value of at least 1");
            // sleep must be at least 1 ms. Zero is rejected as well, even though Task.Delay would
            // accept it.
            if (sleep < 1)
                throw new ArgumentOutOfRangeException(nameof(sleep), $@"Аргумент ""{nameof(sleep)}"" меньше –1");

            int count = 0;
            var result = false;
            Exception exception = null;

            while (count < tryCount)
            {
                count++;
                try
                {
                    // Cleared on each attempt so that a successful attempt returns a null
                    // exception.
                    exception = null;
                    CheckConnectionToSite();
                    // The site check runs first. If it throws, the service is not contacted on
                    // that attempt.
                    await CheckConnectionForServiceAsync();
                    result = true;
                    break;
                }
                catch (Exception e)
                {
                    exception = e;
                    // The delay also runs after the last failed attempt before returning.
                    await Task.Delay(sleep);
                }
            }

            return new Tuple<bool, Exception>(result, exception);
        }

        private static void CheckConnectionToSite()
        {
            var url = new Uri(ApplyServerUrl("https://cadtools.example/checkProxy.txt"));
            using (var client = GetWebClient())
            {
                // The file content must equal this exact string. A proxy or captive portal that
                // returns other content counts as no connection.
                if (!client.DownloadString(url).Equals(@"00702ce2-6084-46b6-acd8-2f4e7c2cfd5a"))
                    throw new Exception("Main site hash not match");
            }
        }

        private static async Task CheckConnectionForServiceAsync()
        {
            // CreateClientAsync also downloads the URL file, so every attempt makes two or more
            // requests.
            using (var apiClient = await UpdateApiClient.CreateClientAsync())
            {
                int statusCode = await apiClient.Ping();
                // 3xx codes count as reachable. Only 400 and above fail the check.
                if (statusCode >= 400)
                    throw new Exception($"Web services not pinged. Status code: {statusCode}");
            }
        }

        private static bool RemoteCertificateValidationCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
