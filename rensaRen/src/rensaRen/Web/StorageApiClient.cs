using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace rensaRen.Web
{
    /// <summary>
    /// Клиент обновлений
    /// </summary>
    public class StorageApiClient : BaseApiClient
    {
        private const string StorageBaseUrl = @"https://storage.cadtools.example/";
        /// <summary>
        /// Nothing assigns it, so the early-return checks depend only on its default
        /// value.
        /// </summary>
        private bool _disable;

        private StorageApiClient(string url) : base(url, 30)
        {
        }

        /// <summary>
        /// Создать клиент
        /// </summary>
        /// <returns><see cref="StorageApiClient"/></returns>
        public static StorageApiClient CreateClient()
        {
            return new StorageApiClient(StorageBaseUrl);
        }

        /// <summary>
        /// Скачивание файла Autoupdater.mpif
        /// </summary>
        /// <param name="fileName">Имя скачиваемого файла</param>
        /// <returns>Поток данных</returns>
        public async Task<Stream> DownloadAutoUpdaterMpif(string fileName)
        {
            if (_disable)
                return null;

            try
            {
                // The response is not disposed because the returned stream reads from its content.
                // The caller owns the stream.
                var response = await HttpClient.GetAsync(GetUri($"AutoUpdater/{fileName}"));
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Скачивание файла ExtGeneralFiles.mpif
        /// </summary>
        /// <returns>Поток данных</returns>
        public async Task<Stream> DownloadExtGeneralFilesMpif()
        {
            if (_disable)
                return null;

            try
            {
                var response = await HttpClient.GetAsync(GetUri("ExtGeneralData/ExtGeneralFiles.mpif"));
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Скачивание файла компонента
        /// </summary>
        /// <param name="fileName">Имя скачиваемого файла</param>
        /// <returns>Поток данных</returns>
        public async Task<Stream> DownloadComponentMpif(string fileName)
        {
            if (_disable)
                return null;

            string url = string.Empty;
            // The checks do not use else, so the last matching rule wins. Example:
            // "ExtData_1.mpif" matches "Data_" and then "Ext", and resolves to ExtDlls/.
            if (fileName.Contains("DwgBase_"))
            {
                url = $"DwgBase/{fileName}";
            }

            if (fileName.Contains("Data_"))
            {
                url = $"Data/{fileName}";
            }

            if (fileName.Contains("Configurator_"))
            {
                url = $"Configurator/{fileName}";
            }

            if (fileName.StartsWith("Ext"))
            {
                url = $"ExtDlls/{fileName}";
            }

            // When no rule matches, url stays empty and the request goes to the storage root.
            try
            {
                var response = await HttpClient.GetAsync(GetUri(url));
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Скачивание файла плагина
        /// </summary>
        /// <param name="product">Продукт</param>
        /// <param name="productVersion">Версия продукта</param>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="version">Версия плагина</param>
        /// <returns>Поток данных</returns>
        public async Task<Stream> DownloadPluginMpif(
            string product,
            string productVersion,
            string pluginName,
            string version)
        {
            if (_disable)
                return null;

            try
            {
                // An empty productVersion selects the name form without the product version
                // segment, for example Plugins/P/N/N_1.0.mpif.
                var path = string.IsNullOrEmpty(productVersion)
                    ? $"Plugins/{product}/{pluginName}/{pluginName}_{version}.mpif"
                    : $"Plugins/{product}/{pluginName}/{pluginName}_{productVersion}_{version}.mpif";

                var response = await HttpClient.GetAsync(GetUri(path));
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch
            {
                return null;
            }
        }
    }
}
