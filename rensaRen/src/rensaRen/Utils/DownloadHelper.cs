/*
 * Extension for WebClient that downloads a file and tries again after a pause when an attempt
 * throws. Once the attempts run out, it rethrows the last error.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace rensaRen.Utils
{
    public static class DownloadHelper
    {
        /// <summary>
        /// With the defaults, it makes up to 3 attempts and waits 2000 ms after each failure,
        /// including the last. A download that always fails therefore takes three tries and about 6
        /// s of delay before throwing. A retryCount of 0 or less makes no attempt and returns
        /// normally.
        /// </summary>
        public static async Task DownloadRetryingAsync(this WebClient client, string address, string fileName, int retryCount = 3, int retryTimeout = 2000)
        {
            var tryCount = 0;
            Exception lastException = null;
            while (tryCount < retryCount)
            {
                tryCount++;
                try
                {
                    // The existing file is deleted before every attempt, so each try starts
                    // without an earlier copy.
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    await client.DownloadFileTaskAsync(address, fileName); // download
                    lastException = null;
                    break; // success! break out of loop
                }
                catch (Exception e)
                {
                    lastException = e;
                    await Task.Delay(retryTimeout);
                }
            }
            if (lastException != null)
                throw lastException; // give up after (retryCount) attempts
        }
    }
}
