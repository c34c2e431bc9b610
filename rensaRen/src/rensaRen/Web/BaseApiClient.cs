using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace rensaRen.Web
{
    /// <summary>
    /// Базовый класс для обращения к API
    /// </summary>
    public abstract class BaseApiClient : IDisposable
    {
        // ReSharper disable once InconsistentNaming
        private readonly string _baseAddress;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="url">Базовый url</param>
        /// <param name="timeout">Таймаут в секундах</param>
        protected BaseApiClient(string url, int timeout)
        {
            // The handler sends through the configured proxy with the current Windows user's
            // credentials, so an authenticating corporate proxy can be passed.
            var clientHandler = new HttpClientHandler
            {
                Proxy = Proxy.GetWebProxy(),
                Credentials = CredentialCache.DefaultNetworkCredentials
            };
            if (!url.EndsWith("/"))
                url += "/";

            _baseAddress = WebUtils.ApplyServerUrl(url);

            HttpClient = new HttpClient(clientHandler)
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };

            // These settings are process-wide, so every HttpClient and WebClient in the process is
            // affected, not only this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The callback accepts a certificate only when there are no chain, name or
            // availability errors.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
        }

        /// <summary>
        /// Клиент
        /// </summary>
        internal HttpClient HttpClient { get; }

        /// <inheritdoc />
        public void Dispose()
        {
            HttpClient?.Dispose();
        }

        /// <summary>
        /// Ping
        /// </summary>
        /// <returns>HttpStatusCode</returns>
        public async Task<int> Ping()
        {
            // Only the status code is returned. A 4xx or 5xx response does not throw, but a
            // network failure or timeout does.
            return (int)(await HttpClient.GetAsync(GetUri(string.Empty))).StatusCode;
        }

        /// <summary>
        /// Выполнить запрос с количеством попыток retryCount и таймаутом retryTimeout
        /// </summary>
        /// <param name="func">Задача</param>
        /// <param name="retryCount">Количество попыток</param>
        /// <param name="retryTimeout">Задержка между попытками</param>
        /// <typeparam name="T">Тип результата</typeparam>
        /// <returns>HttpStatusCode</returns>
        protected static async Task<T> RetryRequest<T>(Func<Task<T>> func, int retryCount = 3, int retryTimeout = 1000)
        {
            // Only HttpRequestException triggers a retry. Any other exception, including a
            // ClientException from HandleErrorAsync, propagates on the first attempt.
            int tryCount = 0;
            Exception lastException = null;
            while (tryCount < retryCount)
            {
                tryCount++;
                try
                {
                    return await func.Invoke();
                }
                catch (HttpRequestException e)
                {
                    lastException = e;
                    // The delay also runs after the last failed attempt, so three failures with
                    // the defaults take at least about 3 seconds before the throw.
                    await Task.Delay(retryTimeout);
                }
            }

            if (lastException != null)
                throw lastException;

            // Reached only when retryCount is 0 or negative, because then func is never invoked.
            throw new HttpRequestException("Can't get request after retrying");
        }

        /// <summary>
        /// Получить Uri
        /// </summary>
        /// <param name="url">Дополнительный адрес</param>
        /// <returns>Uri</returns>
        protected Uri GetUri(string url)
        {
            return new Uri(_baseAddress + url);
        }

        /// <summary>
        /// Получить url сервиса
        /// </summary>
        /// <param name="urlFile">Адрес файла, содержащего url</param>
        /// <returns>Url</returns>
        protected static async Task<string> TryGetBaseAddress(string urlFile)
        {
            try
            {
                // Any failure, such as an unreachable host or an invalid URI, yields an empty
                // string so the caller can fall back to a reserve address.
                using (var client = WebUtils.GetWebClient())
                {
                    return await client.DownloadStringTaskAsync(new Uri(WebUtils.ApplyServerUrl(urlFile)));
                }
            }
            catch
            {
                return string.Empty;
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
