using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using rensaRen.Web.Dto;

#nullable enable

namespace rensaRen.Web
{
    /// <summary>
    /// Клиент обновлений
    /// </summary>
    public class UpdateApiClient : BaseApiClient
    {
        private const string ExtGeneralDataRoute = "extgeneraldata";
        private const string ComponentsRoute = "components";
        private const string UrlFile = @"https://cadtools.example/ApiUrls/update.txt";
        private const string ReserveUrl = @"https://update.cadtools.example/";

        /// <summary>
        /// The default timeout is 60 s, twice the 30 s used by the storage client.
        /// </summary>
        private UpdateApiClient(string url, int timeout = 60) : base(url, timeout)
        {
        }

        /// <summary>
        /// Создать клиент
        /// </summary>
        /// <returns><see cref="UpdateApiClient"/></returns>
        public static async Task<UpdateApiClient> CreateClientAsync()
        {
            // The service address is read from a remote text file so it can be changed without a
            // client update. An empty result falls back to ReserveUrl.
            var baseAddress = await TryGetBaseAddress(UrlFile);

            // The downloaded text is used as is. Surrounding whitespace or a line break would end
            // up inside the base address.
            return string.IsNullOrEmpty(baseAddress)
                ? new UpdateApiClient(ReserveUrl)
                : new UpdateApiClient(baseAddress);
        }

        /// <summary>
        /// Метод получения списка всех компонентов
        /// </summary>
        /// <returns>Список компонентов</returns>
        public async Task<List<ComponentDto>> GetAllComponents()
        {
            // Retries cover only HttpRequestException. A server error turned into a
            // ClientException, or a JSON parse error, fails immediately.
            return await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync(GetUri($"{ComponentsRoute}/components"));
                await response.HandleErrorAsync();
                return await response.GetDataAsync<List<ComponentDto>>();
            });
        }

        /// <summary>
        /// Метод получения списка всех функций
        /// </summary>
        /// <returns>Список функций</returns>
        public async Task<List<PluginDto>> GetAllFunctions()
        {
            return await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync(GetUri($"{ComponentsRoute}/functions"));
                await response.HandleErrorAsync();
                return await response.GetDataAsync<List<PluginDto>>();
            });
        }

        /// <summary>
        /// Получения списка файлов из ExtGeneralFiles
        /// </summary>
        /// <returns>Список сведений о файлах</returns>
        public async Task<List<RemoteFileInfoDto>> GetExtGeneralFileInfos()
        {
            return await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync(GetUri($"{ExtGeneralDataRoute}/fileinfos"));
                await response.HandleErrorAsync();
                return await response.GetDataAsync<List<RemoteFileInfoDto>>();
            });
        }

        /// <summary>
        /// Получение версии общих данных
        /// </summary>
        /// <returns>Версия</returns>
        public async Task<Version?> GetGeneralVersion()
        {
            return await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync(GetUri($"{ComponentsRoute}/generalversion"));
                await response.HandleErrorAsync();
                var stringValue = await response.Content.ReadAsStringAsync();
                // The server returns the version as a JSON string, so the quotes are stripped
                // before parsing. Example: "\"1.2.3\"" gives 1.2.3. Unparsable text yields null,
                // not an exception.
                return Version.TryParse(stringValue.Replace("\"", string.Empty), out var version) ? version : null;
            });
        }
    }
}
