/*
 * Handles sign-in and licence checks for the signed-in user. At startup the stored user id and
 * token are sent to the web API, and the reply is kept in memory and stored encrypted in
 * Variables.UserInfoHash. A second encrypted copy is stored in Variables.UserInfoHashNoConnection
 * so the user can still work without a connection. If startup sign-in throws, a one-minute timer
 * retries it until it gets a final result. Licence checks read the first user info found in this
 * order: the in-memory copy, the online hash, then the offline hash. The class also opens the
 * dialogs for user info, notification settings and feedback.
 */
namespace ModPlusAPI.UserInfo;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using LanleTroAPI;
using LanleTroAPI.Enums;
using LanleTroAPI.Web;
using LanleTroAPI.Windows;
using rensaRen.Utils;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

/// <summary> Сервис работы с информацией об авторизации </summary>
public static class UserInfoService
{
    /// <summary>
    /// In-memory copy of the last server reply. It is set by GetUserInfoResponseAsync, reset to
    /// null when a request fails or returns nothing, and read first by GetUserInfoResponseFromHash.
    /// </summary>
    private static UserInfoResponseDto? _userInfoResponseDto;
    
    /// <summary>
    /// Retry timer. It is created only when startup sign-in ends in AuthResult.Exception, and it is
    /// stopped and disposed once a retry gets any other result.
    /// </summary>
    private static Timer? _authTimer;

    /// <summary>
    /// Показывает окно с информацией о подключении
    /// </summary>
    /// <returns>Возвращает true, если пользователь скачал файл конфигурации</returns>
    public static bool ShowUserInfo()
    {
        return ShowUserInfoWindow(null, null);
    }
    
    /// <summary>
    /// Показывает окно с информацией о подключении
    /// </summary>
    /// <returns>Возвращает true, если пользователь скачал файл конфигурации</returns>
    public static bool ShowUserInfo(ProductFor? supportedProduct, string? productVersion)
    {
        return ShowUserInfoWindow(supportedProduct, productVersion);
    }

    /// <summary>
    /// Meant to be called once when the product starts. Because the method is async void, the
    /// caller cannot await it, and any exception raised after the first await is not returned to
    /// the caller.
    /// </summary>
    public static async void ProductStartupAuthorization()
    {
        AuthResult result = await AuthorizationOnStartup();
        if (result == AuthResult.Exception)
        {
            // Retries every minute on a thread-pool thread. AutoReset keeps it firing until
            // AuthTimerOnElapsed stops it.
            _authTimer = new Timer
            {
                Interval = TimeSpan.FromMinutes(1).TotalMilliseconds, AutoReset = true, Enabled = true
            };
            _authTimer.Elapsed += AuthTimerOnElapsed;
            _authTimer.Start();
        }
    }

    /// <summary>
    /// Получение информации об авторизации
    /// </summary>
    /// <param name="userId">Id пользователя</param>
    /// <param name="authToken">Токен</param>
    public static async Task<UserInfoResponseDto?> GetUserInfoResponseAsync(int userId, string authToken)
    {
        // Built before the try block, so a failure to read the MAC address or machine id leaves
        // the cached reply as it was.
        var requestDto = GetUserInfoRequestDto(userId, authToken);
        try
        {
            using var apiClient = await ApiClient.CreateClientAsync();
            var userInfoResponseDto = await apiClient.GetUserInfoAsync(requestDto);
            if (userInfoResponseDto is not null)
            {
                // Each single-function licence gets a localized display name looked up from its
                // function name before the reply is cached.
                foreach (var singleFunctionLicenseInfoDto in userInfoResponseDto.SingleFunctionLicenses)
                {
                    singleFunctionLicenseInfoDto.LocalName = Language.GetPluginLocalName(singleFunctionLicenseInfoDto.FunctionName);
                }

                // Requests the offline-mode data right after a successful reply. This call
                // swallows its own errors, so it can never make the sign-in fail.
                await FillDataForNoConnectionState(apiClient, userInfoResponseDto.OriginalSiteUserId);

            }
            _userInfoResponseDto = userInfoResponseDto;
            return userInfoResponseDto;
        }
        catch
        {
            // Drops the stale cache so the licence checks fall back to the stored hashes. The
            // exception is then rethrown to the caller.
            _userInfoResponseDto = null;
            throw;
        }
    }
    
    /// <summary>
    /// Получение объекта для запроса данных пользователя
    /// </summary>
    /// <param name="userId">Id пользователя</param>
    /// <param name="authToken">Токен</param>
    public static UserInfoRequestDto GetUserInfoRequestDto(int userId, string authToken)
    {
        string macAddress;
        List<string> hdSerialNumbers;
        try
        {
            macAddress = Helpers.GetMacAddress();
            // Only one machine id is sent, even though the DTO field holds a list.
            hdSerialNumbers = new List<string>(1) { Registration.GetMachineUniqueId() };
        }
        catch (Exception exception)
        {
            // Shows the error to the user before rethrowing it, so the caller still sees the
            // failure.
            ExceptionBox.ShowInExceptionBox(exception);
            throw;
        }

        return new UserInfoRequestDto
        {
            UserId = userId,
            Token = authToken,
            MacAddress = macAddress,
            HdSerialNumbers = hdSerialNumbers
        };
    }

    /// <summary>
    /// Получение информации об авторизации из переменной
    /// </summary>
    public static UserInfoResponseDto? GetUserInfoResponseFromHash()
    {
        // Worked order: with no in-memory reply and an empty UserInfoHash, the data decrypted from
        // UserInfoHashNoConnection is used. The result is null only when all three sources are
        // empty.
        return _userInfoResponseDto ?? GetUserInfoResponseFromHash(Variables.UserInfoHash) ?? GetUserInfoResponseFromHash(Variables.UserInfoHashNoConnection);
    }

    /// <summary>
    /// Удаляет кэшированную информацию о пользователе
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal static void DeleteCachedUserInfo()
    {
        // Clears only the in-memory copy. Both encrypted variables stay, so later reads fall back
        // to them.
        _userInfoResponseDto = null;
    }
    
    /// <summary>
    /// Получение информации об авторизации из Hash переменной
    /// </summary>
    public static UserInfoResponseDto? GetUserInfoResponseFromHash(string? hash)
    {
        // A null or empty hash gives null without trying to decrypt anything.
        return !string.IsNullOrEmpty(hash) ? Helpers.DecryptUserInfo(hash!) : null;
    }

    /// <summary>
    /// Получает признак, показывающий, куплена ли функция
    /// </summary>
    /// <param name="functionName">Имя сборки с функцией</param>
    /// <param name="version">Версия программы, для которой собрана функция</param>
    /// <returns>Возвращает признак, показывающий, куплена ли функция</returns>
    public static bool IsFunctionBought(string functionName, string? version)
    {
        // Uses whatever user info is currently available. This can be the offline copy when the
        // server has not been reached.
        return IsFunctionBought(functionName, version, GetUserInfoResponseFromHash());
    }
    
    /// <summary>
    /// Получает признак, показывающий, куплена ли функция
    /// </summary>
    /// <param name="functionName">Имя сборки с функцией</param>
    /// <param name="version">Версия программы, для которой собрана функция</param>
    /// <param name="userInfo">Данные авторизации</param>
    /// <returns>Возвращает признак, показывающий, куплена ли функция</returns>
    public static bool IsFunctionBought(string functionName, string? version, UserInfoResponseDto? userInfo)
    {
        // A null user or a blocked user never owns any function, whatever licences they hold.
        if (userInfo is not null && IsUserBlocked(userInfo) == false)
        {
            // Подписка
            var subscribeLicenses = userInfo.SubscribeLicenses.Where(s => s.IsCorporate == false).ToList();
            if (subscribeLicenses.Any())
            {
                // Есть подписка
                var nowDate = Registration.GetNowDate();
                foreach (var subscribeLicense in subscribeLicenses)
                {
                    // Only subscriptions active today count. An empty product, or a product that
                    // contains the suite name, unlocks every function. Any other product unlocks
                    // only the functions installed for that product.
                    if (subscribeLicense.IsActiveSubscribe(nowDate))
                    {
                        // Активная подписка
                        if (string.IsNullOrEmpty(subscribeLicense.Product)
                            || subscribeLicense.Product.Contains("ModPlus"))
                        {
                            // Действует на все продукты
                            return true;
                        }
                        if (IsFunctionForProduct(functionName, subscribeLicense.Product))
                        {
                            // Действут на конкретный продукт
                            return true;
                        }
                    }
                }
            }
            
            // Одиночная лицензия
            var singleFunctionLicenseDto = string.IsNullOrEmpty(version)
                ? userInfo.SingleFunctionLicenses.FirstOrDefault(f => f.FunctionName == functionName)
                : userInfo.SingleFunctionLicenses.FirstOrDefault(f => f.FunctionName == functionName && f.ProductVersion == version);
            if (singleFunctionLicenseDto is not null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Соответствует ли пользователь блокировки
    /// </summary>
    public static bool IsUserBlocked(UserInfoResponseDto userInfoResponse)
    {
        // IsBlockedByToken == true && IgnoreBlockByToken == true && IsBlockedByAdmin == false
        // - пользователь заблокирован по токену с игнорированием, но не заблокирован администратором - разрешить вход
        if (userInfoResponse.IsBlockedByToken)
        {
            // Truth table: blocked by token but with the token block ignored and no admin block
            // gives false, so the user may sign in. Blocked by token without the ignore flag gives
            // true. An admin block always gives true.
            return userInfoResponse.IgnoreBlockByToken == false || userInfoResponse.IsBlockedByAdmin;
        }
        return userInfoResponse.IsBlockedByAdmin;
    }

    /// <summary>
    /// Соответствует ли пользователь блокировки
    /// </summary>
    public static bool IsUserBlockedByAdmin(UserInfoResponseDto userInfoResponse) => userInfoResponse.IsBlockedByAdmin;
    
    /// <summary>
    /// Показывает окно настроек уведомлений
    /// </summary>
    public static void ShowUserNotificationSettings()
    {
        var viewModel = new UserNotificationsViewModel();
        var window = new UserNotificationsWindow { DataContext = viewModel };
        window.ShowDialog();
    }

    /// <summary>
    /// Показывает окно обратной связи об ошибках в работе приложений ModPlus
    /// </summary>
    public static void ShowFeedback()
    {
        try
        {
            var window = new FeedbackWindow();
            var context = new FeedbackViewModel(window);
            window.DataContext = context;
            // Initialization runs only after the window has rendered, so whatever it loads does
            // not hold up the first paint.
            window.ContentRendered += (sender, args) => context.Initialization();
            window.ShowDialog();
        }
        catch (Exception exception)
        {
            ExceptionBox.ShowInExceptionBox(exception);
        }
    }

    /// <summary>
    /// Показывает окно обратной связи об ошибках в работе приложений ModPlus
    /// </summary>
    public static void ShowFeedback(SupportedProduct supportedProduct)
    {
        try
        {
            var window = new FeedbackWindow();
            // Passes the product's enum name to the view model as a string.
            var context = new FeedbackViewModel(window, supportedProduct.ToString());
            window.DataContext = context;
            window.ContentRendered += (sender, args) => context.Initialization();
            window.ShowDialog();
        }
        catch (Exception exception)
        {
            ExceptionBox.ShowInExceptionBox(exception);
        }
    }

    /// <summary>
    /// Получение ссылки для перехода на сайт для входа в приложение
    /// </summary>
    public static string GetAppLoginUrl()
    {
        // Picks the Russian-language or English-language login page depending on the user's
        // language region.
        return Language.IsCIS()
            ? "https://app-portal.example/ru/applogin"
            : "https://app-portal.example/en/applogin";
    }

    /// <summary>
    /// Показ окна с информацией об авторизации
    /// </summary>
    /// <returns>Возвращает true, если пользователь скачал файл конфигурации</returns>
    private static bool ShowUserInfoWindow(ProductFor? supportedProduct, string? productVersion)
    {
        var viewModel = new UserInfoViewModel(supportedProduct, productVersion);
        var window = new UserInfoWindow { DataContext = viewModel };
        viewModel.ParentWindow = window;
        // Authorization starts only once the window has rendered, and it runs under a progress
        // indicator. ShowDialog blocks until the window closes, so the download flag read
        // afterwards reflects the whole session.
        window.ContentRendered += async (_, _) =>
        {
            await window.InvokeWithIndeterminateProgress(viewModel.AuthorizationOnStartup());
        };
        window.ShowDialog();
        return viewModel.ConfigurationFileWasDownloaded;
    }

    /// <summary>
    /// Проверка, соответствует ли подписка текущей дате
    /// </summary>
    /// <param name="nowDate">Текущая дата</param>
    private static bool IsActiveSubscribe(this SubscribeLicenseInfoDto subscribeLicense, DateTime nowDate)
    {
        // Both bounds are inclusive, so a subscription is still active exactly at its StartDate
        // and at its EndDate.
        if (subscribeLicense.StartDate > nowDate) return false;
        if (nowDate > subscribeLicense.EndDate) return false;
        return true;
    }
    
    /// <summary>
    /// Является ли функция функцией для указанного продукта
    /// </summary>
    /// <param name="funcName">Имя функции</param>
    /// <param name="productFor">Имя продукта</param>
    private static bool IsFunctionForProduct(string funcName, string productFor)
    {
        // Returns true when a top-level subfolder of Functions/<product> next to the application
        // has exactly the function's name, compared case-sensitively. Any product other than the
        // three names listed here always gives false.
        if (productFor.Equals("AutoCAD"))
        {
            string functionsPath = Path.Combine(Constants.CurrentDirectory, "Functions", "AutoCAD");
            if (Directory.Exists(functionsPath))
            {
                foreach (string funcFolderPath in Directory.GetDirectories(functionsPath, "*", SearchOption.TopDirectoryOnly))
                {
                    DirectoryInfo di = new DirectoryInfo(funcFolderPath);
                    if (di.Name.Equals(funcName))
                        return true;
                }
            }
        }

        if (productFor.Equals("Revit"))
        {
            string functionsPath = Path.Combine(Constants.CurrentDirectory, "Functions", "Revit");
            if (Directory.Exists(functionsPath))
            {
                foreach (string funcFolderPath in Directory.GetDirectories(functionsPath, "*", SearchOption.TopDirectoryOnly))
                {
                    DirectoryInfo di = new DirectoryInfo(funcFolderPath);
                    if (di.Name.Equals(funcName))
                        return true;
                }
            }
        }

        if (productFor.Equals("Renga"))
        {
            string functionsPath = Path.Combine(Constants.CurrentDirectory, "Functions", "Renga");
            if (Directory.Exists(functionsPath))
            {
                foreach (string funcFolderPath in Directory.GetDirectories(functionsPath, "*", SearchOption.TopDirectoryOnly))
                {
                    DirectoryInfo di = new DirectoryInfo(funcFolderPath);
                    if (di.Name.Equals(funcName))
                        return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Авторизация на старте продукта
    /// </summary>
    /// <returns>Результат авторизации</returns>
    private static async Task<AuthResult> AuthorizationOnStartup()
    {
        try
        {
            // Clears the online hash first, so a failed attempt never leaves data from an earlier
            // session behind.
            Variables.UserInfoHash = string.Empty;
            var userInfo = GetUserInfoResponseFromHash(Variables.UserInfoHashNoConnection);
            if (userInfo is not null)
            {
                // With cached offline data and no connection, the startup counts as a success, and
                // the licence checks use the offline hash.
                if ((await WebUtils.HasAllConnectionAsync(3, 1000)).Item1 == false) return AuthResult.Ok; // Нет подключения и есть кэшированные данные
            }
            
            var userId = Variables.UserId;
            var token = Variables.UserAuthToken;
            if (userId != 0 && string.IsNullOrEmpty(token) == false)
            {
                // An exception from this call lands in the catch block below, which makes the
                // caller start the retry timer.
                userInfo = await GetUserInfoResponseAsync(userId, token);
                if (userInfo is not null)
                {
                    // encryption user information
                    Variables.UserInfoHash = Helpers.EncryptUserInfo(userInfo);

                    return AuthResult.Ok; // Authorized
                }

                // Exit
                Variables.UserInfoHash = string.Empty;
                // A null reply means the server did not accept these credentials, so the stored id
                // and token are cleared and the user is signed out.
                Variables.UserId = 0;
                Variables.UserAuthToken = string.Empty;

                return AuthResult.RequestExit;
            }

            return AuthResult.NoUserIdOrToken;
        }
        catch
        {
            return AuthResult.Exception;
        }
    }

    private static async Task FillDataForNoConnectionState(ApiClient apiClient, int userId)
    {
        try
        {
            // Encrypts the machine's disk serial numbers into a key for the request. The server's
            // reply is stored as the offline hash.
            string hdKeysStr = Registration.GetHdSerialNumbersString();
            string registrationKey = Crypto.Encrypt(hdKeysStr, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 3, "IV_PLACEHOLDER16", 256);
            var infoByCode = await apiClient.GetUserInfoByCodeAsync(userId, registrationKey);
            // The reply arrives wrapped in double quotes, and these are stripped before it is
            // stored.
            Variables.UserInfoHashNoConnection = infoByCode.TrimStart("\"".ToCharArray()).TrimEnd("\"".ToCharArray());
        }
        catch
        {
            // ignore
        }
    }

    private static async void AuthTimerOnElapsed(object sender, ElapsedEventArgs e)
    {
        var result = await AuthorizationOnStartup();
        // Only an exception keeps the timer running. Each of the other three results is final, so
        // retrying stops.
        if (result is AuthResult.Ok or AuthResult.RequestExit or AuthResult.NoUserIdOrToken)
        {
            _authTimer?.Stop();
            _authTimer?.Dispose();
        }
    }

    /// <summary>
    /// Outcome of a startup sign-in attempt. Only Exception triggers the retry timer.
    /// </summary>
    private enum AuthResult
    {
        Ok,
        Exception,
        NoUserIdOrToken,
        RequestExit
    }
}
