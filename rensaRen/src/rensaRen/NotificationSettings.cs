/*
 * Builds the checkbox states for news notification scopes: an "all" entry with id -1, followed by
 * scopes 1 through 8. Every state's PropertyChanged goes to one handler, which keeps "all" and the
 * single scopes mutually exclusive. The same handler persists the checked ids to UpdaterSettings
 * after each change. ShowNotificationSettings creates an instance and uses it as the data context
 * of a modal window.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using rensaRen.Models;
using LanleTroAPI.Windows;

namespace rensaRen
{
    /// <summary>
    /// Notification setting controls
    /// </summary>
    public class NotificationSettings : INotifyPropertyChanged
    {
        private const string LangItem = "ModPlusAPI";

        /// <summary>
        /// Конструктор
        /// </summary>
        public NotificationSettings()
        {
            NewsItemNotificationStates = GetItemNotificationStates();
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Show notification settings window
        /// </summary>
        public static void ShowNotificationSettings()
        {
            var notificationSettings = new NotificationSettings();
            var userNotificationsWindow = new UserNotificationsWindow { DataContext = notificationSettings };
            userNotificationsWindow.ShowDialog();
        }

        /// <summary>
        /// List of <see cref="NewsItemNotificationState"/>
        /// </summary>
        public List<NewsItemNotificationState> NewsItemNotificationStates { get; }

        private List<NewsItemNotificationState> GetItemNotificationStates()
        {
            // Saved ids decide the initial IsChecked of each entry. Ids outside -1 and 1–8 produce
            // no entry and are dropped on the next save.
            var savedStateIds = UpdaterSettings.NewsItemNotificationStateIds;
            var scopeIds = new[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var states = new List<NewsItemNotificationState>
            {
                new NewsItemNotificationState(-1, GetLangItem("nnAll"), GetLangItem("nndAll"), savedStateIds.Contains(-1))
            };
            states.AddRange(scopeIds.Select(id =>
                new NewsItemNotificationState(
                    id,
                    GetLangItem($"nn{id}"),
                    GetLangItem($"nnd{id}"),
                    savedStateIds.Contains(id))));

            foreach (var notificationState in states)
            {
                // The handler is attached only after all nine states exist. It reads
                // NewsItemNotificationStates, which is assigned when this method returns.
                notificationState.PropertyChanged += NewsItemNotificationStateOnPropertyChanged;
            }

            return states;
        }

        /// <summary>
        /// Checking "all" clears every scope, and unchecking "all" checks scope 1. Checking a scope
        /// clears "all", and unchecking the last checked scope re-checks "all". The handler is
        /// detached while it changes another item, so that change does not re-enter this logic and
        /// undo it.
        /// </summary>
        private void NewsItemNotificationStateOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is NewsItemNotificationState s)
            {
                // All
                if (s.ScopeId == -1) // All
                {
                    if (s.IsChecked)
                    {
                        foreach (var state in NewsItemNotificationStates.Where(i => i.ScopeId != -1))
                        {
                            state.PropertyChanged -= NewsItemNotificationStateOnPropertyChanged;
                            state.IsChecked = false;
                            state.PropertyChanged += NewsItemNotificationStateOnPropertyChanged;
                        }
                    }
                    else
                        NewsItemNotificationStates.First(i => i.ScopeId == 1).IsChecked = true; // main uncheck -> set 'system'
                }
                else
                {
                    var allState = NewsItemNotificationStates.First(i => i.ScopeId == -1);
                    if (s.IsChecked)
                    {
                        allState.PropertyChanged -= NewsItemNotificationStateOnPropertyChanged;
                        allState.IsChecked = false;
                        allState.PropertyChanged += NewsItemNotificationStateOnPropertyChanged;
                    }
                    else if (NewsItemNotificationStates
                        .Where(i => i.ScopeId != -1)
                        .All(i => !i.IsChecked))
                    {
                        allState.PropertyChanged -= NewsItemNotificationStateOnPropertyChanged;
                        allState.IsChecked = true;
                        allState.PropertyChanged += NewsItemNotificationStateOnPropertyChanged;
                    }
                }

                // Saves after every change. For example, only "all" checked stores [-1]; scopes 2
                // and 5 checked stores [2, 5].
                UpdaterSettings.NewsItemNotificationStateIds = NewsItemNotificationStates
                    .Where(i => i.IsChecked)
                    .Select(i => i.ScopeId)
                    .ToList();
            }
        }

        /// <summary>
        /// Every label and description comes from the ModPlusAPI section of the current language
        /// document.
        /// </summary>
        private string GetLangItem(string key)
        {
            return Language.GetItem(LangItem, key);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The property name defaults to the calling member through CallerMemberName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
