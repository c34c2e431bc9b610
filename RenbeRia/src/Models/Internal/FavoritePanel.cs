/*
 * A named group of favorite commands; Name notifies only when it actually changes, and Commands
 * starts as an empty observable collection that its setter can replace.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using LanleTroAPI.Mvvm;

namespace RenbeRia.Models.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FavoritePanel : ObservableObject
    {
        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<FavoriteCommand> Commands { get; set; } = new ObservableCollection<FavoriteCommand>();
    }
}
