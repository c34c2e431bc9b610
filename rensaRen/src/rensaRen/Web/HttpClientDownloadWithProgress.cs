using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace rensaRen.Web
{
    /// <summary>
    /// Скачивание файла с отчетом о прогрессе
    /// </summary>
    public class HttpClientDownloadWithProgress
    {
        private readonly Uri _downloadUrl;
        private readonly string _destinationFilePath;
        private readonly BaseApiClient _apiClient;

        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="apiClient">Api клиент</param>
        /// <param name="downloadUrl">Адрес скачиваемого файла</param>
        /// <param name="destinationFilePath">Путь сохранения скачиваемого файла</param>
        public HttpClientDownloadWithProgress(BaseApiClient apiClient, Uri downloadUrl, string destinationFilePath)
        {
            _apiClient = apiClient;
            _downloadUrl = downloadUrl;
            _destinationFilePath = destinationFilePath;
        }

        /// <summary>
        /// Делегат изменения прогресса
        /// </summary>
        /// <param name="totalFileSize">Размер скачиваемого файла</param>
        /// <param name="totalBytesDownloaded">Скачано</param>
        /// <param name="progressPercentage">Процент прогресса</param>
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        /// <summary>
        /// Событие изменения прогресса
        /// </summary>
        public event ProgressChangedHandler ProgressChanged;

        /// <summary>
        /// Событие выполнения попытки загрузить установочный пакет (повтор через 2 секунды)
        /// </summary>
        public event EventHandler<int> OnAttempt;

        /// <summary>
        /// Начать скачивание
        /// </summary>
        public async Task StartDownload()
        {
            // ResponseHeadersRead returns as soon as headers arrive, so the body is streamed to
            // disk rather than buffered in memory.
            using (var response = await _apiClient.HttpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                await DownloadFileFromHttpResponseMessage(response);
            }
        }

        /// <summary>
        /// Начать скачивание установочного пакета
        /// </summary>
        /// <param name="fileName">Имена файлов</param>
        public async Task StartDownloadInstallationPackage(string[] fileName)
        {
            int tryCount = 0;

            // Up to 3 attempts in total. OnAttempt receives the number of the attempt about to
            // start (2, then 3), followed by a 2 s pause.
            while (tryCount < 3)
            {
                try
                {
                    tryCount++;
                    // A new request message is built on each attempt because an HttpRequestMessage
                    // cannot be sent twice.
                    var postData = new HttpRequestMessage(HttpMethod.Post, _downloadUrl)
                    {
                        Content = fileName.ToStringContent()
                    };
                    using (var response = await _apiClient.HttpClient.SendAsync(postData, HttpCompletionOption.ResponseHeadersRead))
                    {
                        await DownloadFileFromHttpResponseMessage(response);
                    }

                    // Setting the counter to 3 ends the loop after a successful download.
                    tryCount = 3;
                }
                catch
                {
                    // Any exception is retried, including failed status codes and file I/O errors.
                    // After the third failure the original exception is rethrown.
                    if (tryCount < 3)
                    {
                        OnAttempt?.Invoke(this, tryCount + 1);
                        await Task.Delay(2000);
                    }
                    else
                        throw;
                }
            }
        }

        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            // Throws on non-success status before the destination file is created, so a failed
            // request leaves no empty file behind.
            response.EnsureSuccessStatusCode();

            // ContentLength is null when the server does not send it (for example, chunked
            // transfer). In that case the percentage is reported as null.
            var totalBytes = response.Content.Headers.ContentLength;

            using (var contentStream = await response.Content.ReadAsStreamAsync())
                await ProcessContentStream(totalBytes, contentStream);
        }

        private async Task ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            long totalBytesRead = 0L;
            long readCount = 0L;
            var buffer = new byte[8192];
            var isMoreToRead = true;
            // Creates the target folder if missing. FileMode.Create overwrites any partial file
            // from an earlier attempt.
            Directory.CreateDirectory(new FileInfo(_destinationFilePath).DirectoryName);

            using (var fileStream = new FileStream(_destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                do
                {
                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        isMoreToRead = false;
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead);

                    totalBytesRead += bytesRead;
                    readCount += 1;

                    // Progress is reported every 100 reads, about 800 KB at most with the
                    // 8192-byte buffer, to limit event traffic. A final report is always raised at
                    // end of stream.
                    if (readCount % 100 != 0)
                        continue;

                    TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
                while (isMoreToRead);
            }
        }

        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
                return;

            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }
    }
}
