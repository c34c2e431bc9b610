/*
 * One minute after start and then on a schedule set by the last result, picks the first news item
 * of the day that has not been shown and matches the user's scope settings, and shows it as a
 * balloon on the UI thread. IDs already shown are read from subkey names of a News registry branch
 * under HKEY_CURRENT_USER. CheckForNewsAsync turns every outcome into a CheckResult, and
 * StartLoopAsync maps that to the next wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using LanleTroAPI.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using rensaRen.Xaml;

namespace rensaRen.TimeCheckers
{
    public class NewsChecker
    {
        /// <summary>
        /// Holds the content of the last balloon shown; replaced on each display.
        /// </summary>
        private NewsOnSite _newsOnSite;

        public Task StartLoopAsync()
        {
            return Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;
                while (!token.IsCancellationRequested)
                {
                    // Проверка сразу не выполняется, чтобы проверить таблицы перед обращением к ним
                    await Task.Delay(TimeSpan.FromMinutes(1), token);

                    // Checks result
                    // 0 - Ошибка
                    // 1 - Отображено новость (только 1 объект)
                    // 2 - Отображена новость (больше 1 объекта)
                    // 3 - Не отображено новостей (нет новостей или все новости уже отображались или нужно отображать только новости для других пользователей)
                    CheckResult checkResult = await CheckForNewsAsync();

                    // Each cycle is the 1-minute start wait plus this wait: 25 minutes when the
                    // day's list had several items, 60 minutes in every other case.
                    switch (checkResult)
                    {
                        case CheckResult.Error:
                            // Если случилась ошибка, подождать 59 минут и снова проверить
                            await Task.Delay(TimeSpan.FromMinutes(59), token);
                            break;
                        case CheckResult.WasOneNewsItem:
                            // Если только 1 новость, то подождать 59 минут и снова проверить
                            await Task.Delay(TimeSpan.FromMinutes(59), token);
                            break;
                        case CheckResult.WasSeveralNewsItems:
                            await Task.Delay(TimeSpan.FromMinutes(24), token);
                            break;
                        case CheckResult.NoNewsItems:
                            // Если нет новостей за день вообще, подождать 59 минут и снова проверить
                            await Task.Delay(TimeSpan.FromMinutes(59), token);
                            break;
                        default:
                            // None of the four enum values reach this branch; it keeps the hourly
                            // pace for any other value.
                            await Task.Delay(TimeSpan.FromMinutes(59), token);
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Never throws: a bad URI gives Error silently, and any other exception is reported and
        /// gives Error. News turned off, an open window, an empty list, no matching item or no
        /// dispatcher all give NoNewsItems.
        /// </summary>
        private async Task<CheckResult> CheckForNewsAsync()
        {
            try
            {
                if (!UpdaterSettings.ShowNews)
                    return CheckResult.NoNewsItems;

                if (UpdaterHelpers.IsAnyWindowOpen())
                    return CheckResult.NoNewsItems;
                

                // Получение списка новостей, которые уже отображались
                List<long> listOfShowedIds;

                // CreateSubKey makes the branch on first use; each subkey name is parsed as a
                // 64-bit ID, and a non-numeric name throws, ending the check with Error.
                using (var mKey = Registry.CurrentUser.CreateSubKey("Software\\LanleTro"))
                {
                    using (var key = mKey?.CreateSubKey(@"News"))
                    {
                        listOfShowedIds = new List<long>();
                        if (key != null)
                            listOfShowedIds.AddRange(key.GetSubKeyNames().Select(s => Convert.ToInt64(s)));
                    }
                }

                // Показ всех новостей, если {-1}
                var userItemNotificationStateIds = UpdaterSettings.NewsItemNotificationStateIds;
                var showAll = userItemNotificationStateIds.Contains(-1);
                
                using (var apiClient = await ApiClient.CreateClientAsync())
                {
                    var news = await apiClient.GetNews(DateTime.Now);
                    if(news == null || !news.Any())
                        return CheckResult.NoNewsItems;

                    // Picks the first unseen item that passes the scope filter: Important items
                    // always pass, others need showAll or their Scope cast to int in the settings
                    // list. For example with settings {2}, an unseen item of scope 2 qualifies and
                    // one of scope 3 does not unless it is Important.
                    var newsItem = news.FirstOrDefault(i => !listOfShowedIds.Contains(i.Id) &&
                        (showAll || i.Scope == NewsItemScope.Important || userItemNotificationStateIds.Contains((int)i.Scope)));
                    var dispatcher = System.Windows.Application.Current.Dispatcher;
                    
                    if (newsItem == null || dispatcher == null)
                        return CheckResult.NoNewsItems;

                    var strId = Convert.ToString((int)newsItem.Id);

                    // UI должен выполняться в главном потоке, тогда все ок
                    await dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The Russian title is used when the current language is one of
                        // Language.RusWebLanguages, otherwise the English one.
                        _newsOnSite = new NewsOnSite(
                            Language.RusWebLanguages.Contains(Language.CurrentLanguageName)
                                ? newsItem.NameRu
                                : newsItem.NameEn,
                            strId, 
                            newsItem.Url);

                        UpdaterHelpers.ShowCustomBalloon(
                            _newsOnSite,
                            PopupAnimation.None);
                    }));

                    // Counts every item the server returned, shown or not, so a day with one new
                    // item among older ones still gives WasSeveralNewsItems and the shorter wait.
                    return news.Count > 1 ? CheckResult.WasSeveralNewsItems : CheckResult.WasOneNewsItem;
                }
            }
            catch (UriFormatException)
            {
                // URI errors are not passed to ProcessException.
                return CheckResult.Error;
            }
            catch (Exception e)
            {
                UpdaterHelpers.ProcessException(e);
                return CheckResult.Error;
            }
        }

        /// <summary>
        /// Результат успешного завершения проверки CheckForNewsAsync
        /// </summary>
        internal enum CheckResult
        {
            /// <summary>
            /// Проверка закончилась с ошибкой
            /// </summary>
            Error,
            /// <summary>
            /// Обнаружена и отображена только одна новость
            /// </summary>
            WasOneNewsItem,
            /// <summary>
            /// Обнаружено несколько новостей
            /// </summary>
            WasSeveralNewsItems,
            /// <summary>
            /// Нету подходящих новостей
            /// </summary>
            NoNewsItems,

        }
    }
}
