using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using rensaRen.Web;
using rensaRen.Web.Dto;

namespace LanleTroAPI.Web
{
    /// <summary>
    /// The LanleTro api client
    /// </summary>
    public class ApiClient : BaseApiClient
    {
        private const string HomeRoute = "home";
        private const string UsersDataRoute = "usersdata";
        private const string UserInfoRoute = "userinfo";
        private const string StatisticRoute = "statistic";
        private const string LanleTroPlatformRoute = "lanletroplatform";
        private const string UrlFile = "https://service.example/ApiUrls/api.txt";
        private const string ReserveUrl = "https://api.service.example/";
        /// <summary>
        /// The resolved base URL is shared by all clients for the process. An empty result from the
        /// URL file is not cached, so each later creation retries the download before falling back
        /// to ReserveUrl.
        /// </summary>
        private static string _url;

        private ApiClient(string url, int timeout = 5) 
            : base(url, timeout)
        {
        }

        /// <summary>
        /// Create http client
        /// </summary>
        /// <returns>Instance of <see cref="ApiClient"/></returns>
        public static ApiClient CreateClient()
        {
            if (!string.IsNullOrEmpty(_url))
                return new ApiClient(_url);

            // This is a blocking download on the calling thread, which happens only while no URL
            // has been resolved yet.
            _url = TryGetBaseAddress(UrlFile);
            return string.IsNullOrEmpty(_url) ? new ApiClient(ReserveUrl) : new ApiClient(_url);
        }

        /// <summary>
        /// Create http client
        /// </summary>
        /// <param name="timeout">Timeout in seconds</param>
        /// <returns>Instance of <see cref="ApiClient"/></returns>
        public static ApiClient CreateClient(int timeout)
        {
            if (!string.IsNullOrEmpty(_url))
                return new ApiClient(_url, timeout);

            _url = TryGetBaseAddress(UrlFile);
            return string.IsNullOrEmpty(_url) ? new ApiClient(ReserveUrl, timeout) : new ApiClient(_url, timeout);
        } 
        
        /// <summary>
        /// Create http client
        /// </summary>
        /// <returns>Instance of <see cref="ApiClient"/></returns>
        public static async Task<ApiClient> CreateClientAsync()
        {
            if (!string.IsNullOrEmpty(_url))
                return new ApiClient(_url);

            // Concurrent first calls may each download the URL file. The last assignment to _url
            // wins.
            _url = await TryGetBaseAddressAsync(UrlFile);
            return string.IsNullOrEmpty(_url) ? new ApiClient(ReserveUrl) : new ApiClient(_url);
        }

        /// <summary>
        /// Create http client
        /// </summary>
        /// <param name="timeout">Timeout in seconds</param>
        /// <returns>Instance of <see cref="ApiClient"/></returns>
        public static async Task<ApiClient> CreateClientAsync(int timeout)
        {
            if (!string.IsNullOrEmpty(_url))
                return new ApiClient(_url, timeout);

            _url = await TryGetBaseAddressAsync(UrlFile);
            return string.IsNullOrEmpty(_url) ? new ApiClient(ReserveUrl, timeout) : new ApiClient(_url, timeout);
        }

        #region Home

        /// <summary>
        /// Get current environment name from root api controller
        /// </summary>
        /// <returns>String</returns>
        public async Task<string> GetEnvName()
        {
            const string requestUri = HomeRoute + "/envname";
            var response = await HttpClient
                .GetAsync(requestUri)
                .ConfigureAwait(false);

            await HttpClientUtils.HandleErrorAsync(response);

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Get server date and time
        /// </summary>
        public async Task<DateTime> GetServerDate()
        {
            const string requestUri = HomeRoute + "/serverDate";
            var response = await HttpClient
                .GetAsync(requestUri)
                .ConfigureAwait(false);

            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<DateTime>(response);
        }

        /// <summary>
        /// Get email settings for sending feedback
        /// </summary>
        public async Task<EmailSettingsDto> GetFeedbackEmailSettings()
        {
            const string requestUri = HomeRoute + "/feedbackEmailSettings";
            var response = await HttpClient
                .GetAsync(requestUri)
                .ConfigureAwait(false);

            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<EmailSettingsDto>(response);
        }

        #endregion

        #region Statistic

        /// <summary>
        /// Add statistic item to database
        /// </summary>
        /// <param name="statisticItemDto">New statistic item</param>
        public async Task AddStatistic(StatisticItemDto statisticItemDto)
        {
            // Retries forever until the POST succeeds. The delay is a random 27–33 s times the
            // failure count, for example 30 s × 3 = 90 s on the third failure. At 20 failures the
            // counter drops back to 5, so waits cycle between roughly 2.5 and 10.5 minutes.
            int errorCounter = 0;
            while (true)
            {
                try
                {
                    var body = HttpClientUtils.ToStringContent(statisticItemDto);
                    const string requestUri = StatisticRoute + "/addStatistic";
                    var response = await HttpClient.PostAsync(requestUri, body).ConfigureAwait(false);

                    await HttpClientUtils.HandleErrorAsync(response);
                    break;
                }
                catch
                {
                    errorCounter++;
                    if (errorCounter == 20)
                        errorCounter = 5;
                    // A new Random on every failure. The spread keeps many clients from retrying
                    // in lockstep.
                    await Task.Delay(TimeSpan.FromSeconds(new Random().Next(27, 34) * errorCounter))
                        .ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region Users data

        /// <summary>
        /// Upload file to users data directory
        /// </summary>
        /// <param name="pathTree">Path to files directory from user user data directory</param>
        /// <param name="fileName">File path</param>
        /// <param name="rewriteIfExist">Rewrite file if the file exist</param>
        /// <param name="createNewNameIfExist">Create new file name if file exist (overwrite will be ignored)</param>
        /// <returns>True if file uploaded, otherwise - false</returns>
        public async Task<bool> UploadUserFile(string[] pathTree, string fileName, bool rewriteIfExist, bool createNewNameIfExist)
        {
            // The file stream is owned by the multipart content and is read during PostAsync. The
            // file must therefore exist and stay readable until the request completes.
            var fileStream = File.OpenRead(fileName);
            var streamContent = new StreamContent(fileStream);
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"file\"",
                FileName = "\"" + Path.GetFileName(fileName) + "\""
            };
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var content = new MultipartFormDataContent
            {
                streamContent,
                { new StringContent(rewriteIfExist.ToString()), "Overwrite" },
                { new StringContent(createNewNameIfExist.ToString()), "CreateWithNewName" }
            };
            foreach (var s in pathTree)
            {
                content.Add(new StringContent(s), "PathTree");
            }

            // HttpClient is wrongly assuming that NameValueHeaderValue and MediaTypeHeaderValue allow multiple properties 
            // with the same key, which throws an exception. Strangely, this check is done for some headers but not others.
            // It's worth noting that only one boundary is present.
            var boundary = content.Headers.ContentType.Parameters
                .First(o => o.Name == "boundary");
            // The generated multipart boundary is quoted. The quotes are removed here before
            // sending, and only the header value changes.
            boundary.Value = boundary.Value.Replace("\"", string.Empty);

            const string requestUri = UsersDataRoute + "/upload";
            var response = await HttpClient.PostAsync(requestUri, content).ConfigureAwait(false);
            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<bool>(response);
        }

        /// <summary>
        /// Get information about files for user settings group
        /// </summary>
        /// <param name="pathTree">Path tree to files</param>
        /// <returns><see cref="RemoteFileInfoDto"/> List</returns>
        public async Task<List<RemoteFileInfoDto>> GetUserFileInfos(string[] pathTree)
        {
            var parameters = new System.Collections.Specialized.NameValueCollection();
            foreach (var s in pathTree)
                parameters.Add("pathTree", s);

            var requestUri = UsersDataRoute + "/fileinfos" + HttpClientUtils.ToQueryString(parameters);
            var response = await HttpClient.GetAsync(requestUri);

            // The request URI is passed to the error handler so it can be reported with the
            // failure.
            await HttpClientUtils.HandleErrorAsync(response, new List<string> {requestUri});

            return await HttpClientUtils.GetDataAsync<List<RemoteFileInfoDto>>(response);
        }

        /// <summary>
        /// New way to get files data from cloud
        /// </summary>
        /// <param name="pathTrees">Path trees <see cref="Enums.BackupItems"/> and path</param>
        public async Task<BackupItemsDataResponseDto> GetBackupItemsData(Dictionary<string, string[]> pathTrees)
        {
            var body = HttpClientUtils.ToStringContent(pathTrees);
            var requestUri = UsersDataRoute + "/GetBackupItemsData";
            var response = await HttpClient.PostAsync(requestUri, body);

            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<BackupItemsDataResponseDto>(response);
        }

        /// <summary>
        /// Download user file from users data directory
        /// </summary>
        /// <param name="pathTree">Paths</param>
        /// <param name="fileName">File name to download</param>
        /// <returns></returns>
        public async Task<Stream> DownloadUserFile(string[] pathTree, string fileName)
        {
            var parameters = new System.Collections.Specialized.NameValueCollection();
            foreach (var s in pathTree) parameters.Add("pathTree", s);
            parameters.Add("fileName", fileName);
            var response = await HttpClient.GetAsync(UsersDataRoute + "/download" + HttpClientUtils.ToQueryString(parameters));
            await HttpClientUtils.HandleErrorAsync(response);

            return await response.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// Remove files from users directory
        /// </summary>
        /// <param name="pathTree">Directory path</param>
        public async Task ClearUserPath(string[] pathTree)
        {
            var parameters = new System.Collections.Specialized.NameValueCollection();
            foreach (var s in pathTree)
                parameters.Add("pathTree", s);
            var response = await HttpClient.GetAsync(UsersDataRoute + "/clear" + HttpClientUtils.ToQueryString(parameters));
            await HttpClientUtils.HandleErrorAsync(response);
        }

        #endregion

        #region LanleTroPlatform

        /// <summary>
        /// Add new NewsItem
        /// </summary>
        /// <param name="newsItemDto">news item</param>
        public async Task<long> AddNewsItem(NewsItemDto newsItemDto)
        {
            var body = HttpClientUtils.ToStringContent(newsItemDto);
            var response = await HttpClient.PostAsync(LanleTroPlatformRoute + "/news", body);
            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<long>(response);
        }

        /// <summary>
        /// Get list of news dto from date 
        /// </summary>
        /// <param name="date">date before today for news</param>
        public async Task<List<NewsItemDto>> GetNews(DateTime date)
        {
            // The server expects the date as day.month.year text, for example 2.3.2024 is sent as
            // "02.03.2024". The invariant culture keeps the separators fixed whatever the user's
            // locale.
            var sinceDateText = date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            var query = new
            {
                sinceDate = sinceDateText
            };
            var queryString = HttpClientUtils.ToQueryString(query);
            var response = await HttpClient.GetAsync(LanleTroPlatformRoute + "/news" + queryString);

            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<List<NewsItemDto>>(response);
        }

        #endregion

        #region UserInfo

        /// <summary>
        /// Get user info
        /// </summary>
        /// <param name="requestDto">Request dto</param>
        /// <returns><see cref="UserInfoResponseDto"/></returns>
        public async Task<UserInfoResponseDto> GetUserInfoAsync(UserInfoRequestDto requestDto)
        {
            var body = HttpClientUtils.ToStringContent(requestDto);
            var response = await HttpClient.PostAsync(UserInfoRoute + "/GetInfo", body);
            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<UserInfoResponseDto>(response);
        }

        /// <summary>
        /// Получение информации о пользователе по коду
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="registrationCode">Код</param>
        /// <returns>Серийный номер + ключ</returns>
        internal async Task<string> GetUserInfoByCodeAsync(int userId, string registrationCode)
        {
            // The registration code is URL-encoded before being put into the query, so characters
            // such as '+' or '&' survive. userId is an int and needs no encoding.
            registrationCode = HttpUtility.UrlEncode(registrationCode);
            var response = await HttpClient.GetAsync($"{UserInfoRoute}/GetInfoByCode/v2?userId={userId}&key={registrationCode}");

            await HttpClientUtils.HandleErrorAsync(response);

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Запрос бесплатной лицензии
        /// </summary>
        /// <param name="dto">Данные запроса</param>
        /// <returns>True - вовзращённое значение с сайта</returns>
        internal async Task<bool> RequestFreeSubscriptionLicense(FreeSubsciptionLicenseRequestDto dto)
        {
            var body = HttpClientUtils.ToStringContent(dto);
            var response = await HttpClient.PostAsync(UserInfoRoute + "/RequestFreeSubscription", body);

            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<bool>(response);
        }

        /// <summary> Удаление токена текущего устройства </summary>
        /// <param name="requestDto"></param>
        /// <returns></returns>
        public async Task DeleteToken(UserInfoRequestDto requestDto)
        {
            var body = HttpClientUtils.ToStringContent(requestDto);
            var response = await HttpClient.PostAsync(UserInfoRoute + "/DeleteToken", body);
            await HttpClientUtils.HandleErrorAsync(response);
        }

        /// <summary> Отключение всех устройств </summary>
        /// <param name="requestDto"></param>
        /// <returns></returns>
        public async Task ExitAllDevices(UserInfoRequestDto requestDto)
        {
            var body = HttpClientUtils.ToStringContent(requestDto);
            var response = await HttpClient.PostAsync(UserInfoRoute + "/ExitAllDevices", body);
            await HttpClientUtils.HandleErrorAsync(response);
        }

        /// <summary>Получение данных авторизации пользователя для запроса сессии</summary>
        /// <param name="requestToken">Токен запроса</param>
        /// <returns></returns>
        public async Task<UserAuthData> GetUserAuthData(Guid requestToken)
        {
            var response = await HttpClient.GetAsync($"{UserInfoRoute}/GetAuthData/{requestToken}");
            await HttpClientUtils.HandleErrorAsync(response);

            return await HttpClientUtils.GetDataAsync<UserAuthData>(response);
        }
        #endregion

        #region Sentry

        /// <summary>Получение данных Sentry</summary>
        /// <returns></returns>
        public async Task<string> GetSentryDsn()
        {
            try
            {
                const string requestUri = LanleTroPlatformRoute + "/GetSentryId";
                var response = await HttpClient.GetAsync(requestUri);
                await HttpClientUtils.HandleErrorAsync(response);

                return await response.Content.ReadAsStringAsync();
            }
            catch
            {
                // Any failure, including timeout or an HTTP error, yields an empty string rather
                // than an exception.
                return string.Empty;
            }
        }

        #endregion
    }
}
