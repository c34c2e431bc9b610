/*
 * Runs a background loop that looks for subscription licences of the signed-in user that are close
 * to their end and shows a balloon for at most one of them per cycle. Each cycle waits two
 * minutes, checks, then waits two hours, and the shared UpdaterHelpers token cancels it. The check
 * reads from the registry which licences were already announced at the 14, 7, 3 and 1 day
 * thresholds, asks the API client for the licences, records at most one new licence-threshold
 * pair, writes the history back and queues the balloon on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using LanleTroAPI;
using Microsoft.Win32;
using ModPlusAPI.UserInfo;
using LanleTroAPI.Web;
using rensaRen.Web.Dto;
using rensaRen.Xaml;

namespace rensaRen.TimeCheckers
{
    /// <summary>
    /// Проверка уведомлений об окончании подписки
    /// </summary>
    internal class SubscribeChecker
    {
        /// <summary>
        /// Запускает проверку
        /// </summary>
        public Task StartLoopAsync()
        {
            // Cancelling the shared token makes either Task.Delay throw; nothing in this lambda
            // catches that, so the returned task ends as cancelled instead of leaving through the
            // while condition.
            return Task.Run(async () =>
            {
                var cancellationToken = UpdaterHelpers.CancellationTokenSource.Token;

                while (!cancellationToken.IsCancellationRequested)
                {
                    // задержка для ожидания запуска плагинов и конкретной заставки, чтобы не перекрывало сплеш
                    await Task.Delay(TimeSpan.FromMinutes(2), cancellationToken);

                    // Проверка подписок
                    await CheckSubscribes();
                    
                    // One full cycle is about two hours and two minutes plus the time the check
                    // takes; the first check runs two minutes after start.
                    await Task.Delay(TimeSpan.FromHours(2), cancellationToken);
                }
            });
        }

        /// <summary>
        /// Order matters: history is loaded first, at most one licence is picked, history is saved,
        /// and only then is the balloon queued, so a licence stays marked even if showing it fails.
        /// </summary>
        private async Task CheckSubscribes()
        {
            try
            {
                if (UpdaterHelpers.IsShowedSubscribeEndingMessage)
                    return;

                // CreateSubKey opens the key, or creates it if absent. The UserId is the one the
                // sign-in stores (Variables); a missing one reads as 0, so nothing is shown.
                var userKey = Registry.CurrentUser.CreateSubKey(@"Software\LanleTro");
                var userIdValue = Variables.UserId.ToString();

                // The id is turned into text and parsed back; text that isn't an integer skips the
                // whole check silently.
                if (int.TryParse(userIdValue, out int userId))
                {
                    if (userId == 0)
                        return;
                    using (userKey)
                    {
                        // This subkey holds one string value per NotifyDay member, named after the
                        // member, listing the licence keys already announced at that threshold.
                        using (var subscribeNotificationsKey = userKey.CreateSubKey("SubscribeNotifications"))
                        {
                            if (subscribeNotificationsKey == null)
                                return;

                            // Maps each threshold to the licence keys already announced at it: a
                            // registry value D7 holding two comma-separated keys becomes an entry
                            // D7 with a two-item list. A threshold with no stored value gets no
                            // entry.
                            var notified = new Dictionary<NotifyDay, List<string>>();

                            // Делаем Dictionary из того, что уже проверено
                            foreach (var notifyDay in Enum.GetValues(typeof(NotifyDay)).OfType<NotifyDay>())
                            {
                                var notifyKeyValue =
                                    subscribeNotificationsKey.GetValue(notifyDay.ToString())?.ToString();
                                if (!string.IsNullOrEmpty(notifyKeyValue))
                                {
                                    var notifyArray = notifyKeyValue.Split(',');
                                    foreach (var s in notifyArray)
                                    {
                                        if (notified.TryGetValue(notifyDay, out var exist))
                                        {
                                            exist.Add(s);
                                        }
                                        else
                                        {
                                            notified.Add(notifyDay, new List<string> { s });
                                        }
                                    }
                                }
                            }

                            // Stays empty unless a licence is picked; the loop breaks after the
                            // first one, so other licences that are due are not recorded now and
                            // are picked up on a later cycle.
                            var message = string.Empty; // только одно сообщение

                            using (ApiClient client = await ApiClient.CreateClientAsync())
                            {
                                // If this request throws, the stored history stays unchanged and
                                // no balloon is shown.
                                var userInfo = await client.GetUserInfoAsync(UserInfoService.GetUserInfoRequestDto(userId, Variables.UserAuthToken));
                                foreach (var subscribeLicense in userInfo.SubscribeLicenses)
                                {
                                    // product -> daysLeft
                                    var product = $"{subscribeLicense.StartDate:yyyy-MM-dd}-{subscribeLicense.EndDate:yyyy-MM-dd}";
                                    // TimeSpan.Days truncates toward zero: an end 36 hours away
                                    // gives 1, one 20 hours away gives 0, and an end that passed
                                    // less than a day ago also gives 0.
                                    var daysLeft = (subscribeLicense.EndDate - DateTime.Now).Days;
                                    // Licences that ended a full day or more ago give a negative
                                    // count and are ignored.
                                    if (daysLeft >= 0)
                                    {
                                        // Thresholds are tested from the nearest upward, so each
                                        // count falls into exactly one bucket: 0 to 1 in D1, 2 to
                                        // 3 in D3, 4 to 7 in D7, 8 to 14 in D14, and nothing above
                                        // 14. For example, 5 days left goes to D7.
                                        if (daysLeft <= 1)
                                        {
                                            if (notified.TryGetValue(NotifyDay.D1, out var exist))
                                            {
                                                // Already announced at this threshold: continue
                                                // moves on to the next licence rather than falling
                                                // through to a larger bucket. A licence announced at
                                                // D7 is skipped until it reaches 3 days, then
                                                // announced again under D3.
                                                if (exist.Contains(product))
                                                    continue;
                                                exist.Add(product);
                                            }
                                            else
                                            {
                                                notified.Add(NotifyDay.D1, new List<string> { product });
                                            }

                                            message = GetMessage(subscribeLicense.Product, daysLeft);
                                            break;
                                        }
                                        if (daysLeft <= 3)
                                        {
                                            if (notified.TryGetValue(NotifyDay.D3, out var exist))
                                            {
                                                if (exist.Contains(product))
                                                    continue;
                                                exist.Add(product);
                                            }
                                            else
                                            {
                                                notified.Add(NotifyDay.D3, new List<string> { product });
                                            }

                                            message = GetMessage(subscribeLicense.Product, daysLeft);
                                            break;
                                        }
                                        if (daysLeft <= 7)
                                        {
                                            if (notified.TryGetValue(NotifyDay.D7, out var exist))
                                            {
                                                if (exist.Contains(product))
                                                    continue;
                                                exist.Add(product);
                                            }
                                            else
                                            {
                                                notified.Add(NotifyDay.D7, new List<string> { product });
                                            }


                                            message = GetMessage(subscribeLicense.Product, daysLeft);
                                            break;
                                        }
                                        if (daysLeft <= 14)
                                        {
                                            if (notified.TryGetValue(NotifyDay.D14, out var exist))
                                            {
                                                if (exist.Contains(product))
                                                    continue;
                                                exist.Add(product);
                                            }
                                            else
                                            {
                                                notified.Add(NotifyDay.D14, new List<string> { product });
                                            }

                                            message = GetMessage(subscribeLicense.Product, daysLeft);
                                            break;
                                        }
                                    }
                                }
                            }

                            // Сохранение уведомлений
                            foreach (var keyValuePair in notified)
                            {
                                // Every bucket, loaded or new, is rewritten as one comma-joined
                                // string; this code only adds entries, so a value grows with each
                                // licence announced.
                                subscribeNotificationsKey.SetValue(keyValuePair.Key.ToString(), string.Join(",", keyValuePair.Value));
                            }

                            if (!string.IsNullOrEmpty(message))
                            {
                                // The check runs on a thread-pool thread, so the WPF balloon
                                // control must be created through the application dispatcher; the
                                // await waits for that queued operation.
                                await Application.Current.Dispatcher.BeginInvoke((Action)delegate
                                {
                                    UpdaterHelpers.ShowCustomBalloon(
                                        new SubscribeEnding(message),
                                        PopupAnimation.Slide,
                                        null);
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Registry, network and formatting failures all end here, so one failed check
                // doesn't stop the loop.
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Builds the text from the localized msg43 template using the product name, the day count
        /// and a day word chosen by the count.
        /// </summary>
        private string GetMessage(string product, int daysLeft)
        {
            string daysWord;
            // A count of 1 uses key d3, counts 2 to 4 use d2, and every other count, including 0
            // and 5 to 14, uses d1; for example, 3 days left picks d2.
            switch (daysLeft)
            {
                case 1:
                    daysWord = Language.GetItem("AutoUpdater", "d3");
                    break;
                case 2:
                case 3:
                case 4:
                    daysWord = Language.GetItem("AutoUpdater", "d2");
                    break;
                default:
                    daysWord = Language.GetItem("AutoUpdater", "d1");
                    break;
            }

            return string.Format(Language.GetItem("AutoUpdater", "msg43"), product, daysLeft, daysWord);
        }

        /// <summary>
        /// Member names become registry value names through ToString, so renaming a member orphans
        /// the history stored under the old name.
        /// </summary>
        internal enum NotifyDay
        {
            D14,
            D7,
            D3,
            D1
        }
    }
}
