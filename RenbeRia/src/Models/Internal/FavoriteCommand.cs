/*
 * Copies the id, text and images of a RibbonCommand and adds a choice between small and large
 * display. Only Id and IsLarge are left for XML serialization; Parent, text and images are ignored
 * there, so after loading they stay empty until SetFrom runs or Parent is assigned.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using LanleTroAPI.Mvvm;

namespace RenbeRia.Models.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FavoriteCommand : ObservableObject
    {
        private bool _isLarge;

        public FavoriteCommand()
        {
        }

        public FavoriteCommand(RibbonCommand ribbonCommand)
        {
            SetFrom(ribbonCommand);
        }

        [XmlIgnore]
        public FavoritePanel Parent { get; set; }

        public string Id { get; set; }

        [XmlIgnore]
        public string Text { get; private set; }

        [XmlIgnore]
        public ImageSource Image { get; private set; }

        [XmlIgnore]
        public ImageSource LargeImage { get; private set; }

        [XmlIgnore]
        public ImageSource PreviewImage => IsLarge ? LargeImage : Image;

        [XmlIgnore]
        public double ImageSize => IsLarge ? 32 : 16;

        /// <summary>
        /// Changing IsLarge also notifies PreviewImage and ImageSize because both are computed from
        /// it; switching to true, for example, makes the preview LargeImage at size 32.
        /// </summary>
        public bool IsLarge
        {
            get => _isLarge;
            set
            {
                if (_isLarge == value)
                    return;
                _isLarge = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(PreviewImage));
                OnPropertyChanged(nameof(ImageSize));
            }
        }

        public ICommand SwitchSizeCommand
        {
            // Each read of this property builds a new RelayCommand that flips IsLarge.
            get { return new RelayCommand(() => IsLarge = !IsLarge); }
        }

        public void SetFrom(RibbonCommand ribbonCommand)
        {
            Id = ribbonCommand.Id;
            Text = ribbonCommand.Text;
            Image = ribbonCommand.Image;
            LargeImage = ribbonCommand.LargeImage;
        }
    }
}
