/*
 * Bindable on/off choice for one news scope, identified by ScopeId, with a fixed display name and
 * description; only IsChecked can change, and it raises PropertyChanged when it does.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace rensaRen.Models
{
    public class NewsItemNotificationState : INotifyPropertyChanged
    {
        private bool _isChecked;

        public NewsItemNotificationState(
            int scopeId,
            string displayName,
            string description,
            bool isChecked)
        {
            ScopeId = scopeId;
            DisplayName = displayName;
            Description = description;
            // The field is set directly, so construction raises no change event.
            _isChecked = isChecked;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        public int ScopeId { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Assigning the current value again returns early, so no event fires.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
