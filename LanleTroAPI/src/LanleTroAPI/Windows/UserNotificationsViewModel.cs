using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using rensaRen.Models;

namespace LanleTroAPI.Windows
{
    /// <summary>
    /// View model of <see cref="UserNotificationsWindow"/>: which news scopes the user is notified of.
    /// "All" (-1) and the single scopes exclude each other; with none left, "All" is checked again.
    /// Every change is saved to <see cref="Variables.NewsItemNotificationStateIds"/>
    /// </summary>
    public class UserNotificationsViewModel
    {
        private const int All = -1;
        private bool _isUpdating;

        /// <summary>
        /// Create the view model from the saved scopes
        /// </summary>
        public UserNotificationsViewModel()
        {
            var savedIds = Variables.NewsItemNotificationStateIds;
            NewsItemNotificationStates = new[] { All, 1, 2, 3, 4, 5, 6, 7, 8 }
                .Select(id =>
                {
                    var key = id == All ? "All" : id.ToString();
                    return new NewsItemNotificationState(
                        id, Language.GetItem("LanleTroAPI", "nn" + key), Language.GetItem("LanleTroAPI", "nnd" + key), savedIds.Contains(id));
                })
                .ToList();
            foreach (var state in NewsItemNotificationStates)
                state.PropertyChanged += OnStateChanged;
        }

        /// <summary>
        /// The scopes with their check state
        /// </summary>
        public List<NewsItemNotificationState> NewsItemNotificationStates { get; }

        private void OnStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isUpdating)
                return;
            _isUpdating = true;
            var changed = (NewsItemNotificationState)sender;
            var all = NewsItemNotificationStates[0];
            var single = NewsItemNotificationStates.Skip(1).ToList();
            if (changed == all)
            {
                if (all.IsChecked)
                    single.ForEach(s => s.IsChecked = false);
                else
                    single[0].IsChecked = true;
            }
            else
            {
                all.IsChecked = single.All(s => !s.IsChecked);
            }

            _isUpdating = false;
            Variables.NewsItemNotificationStateIds = NewsItemNotificationStates.Where(s => s.IsChecked).Select(s => s.ScopeId).ToList();
        }
    }
}
