namespace RenbeRia.Models.Internal;

using System.ComponentModel;
using Autodesk.Windows;
using LanleTroAPI.Mvvm;
using System.Windows.Media;
using System.Linq;

/// <summary>
/// Команда ленты
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public class RibbonCommand : ObservableObject
{
    private bool _isFavorite;

    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonCommand"/> class.
    /// </summary>
    /// <param name="ribbonButton"></param>
    public RibbonCommand(RibbonButton ribbonButton)
    {
        RibbonButton = ribbonButton;
        // The Id keeps only the part after the last '%', so "a%b%Cmd" gives "Cmd". Without a '%'
        // the whole Id is kept.
        Id = ribbonButton.Id.Split('%').Last();
        // Line breaks in the button text become spaces. Empty text leaves Text null, which makes
        // IsValid false.
        if (!string.IsNullOrEmpty(ribbonButton.Text))
            Text = ribbonButton.Text.Replace("\n", " ");
        Image = ribbonButton.Image;
        LargeImage = ribbonButton.LargeImage;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonCommand"/> class.
    /// </summary>
    /// <param name="ribbonCommand"></param>
    [System.Obsolete]
    public RibbonCommand(RibbonCommand ribbonCommand)
    {
        // RibbonButton and IsFavorite are not copied, so the copy has no button and is not a
        // favourite.
        Id = ribbonCommand.Id;
        Text = ribbonCommand.Text;
        Image = ribbonCommand.Image;
        LargeImage = ribbonCommand.LargeImage;
    }

    /// <summary>
    /// Идентификатор команды
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Кнопка, привязанная к этой команде
    /// </summary>
    public RibbonButton RibbonButton { get; }

    /// <summary>
    /// Текст команды
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Изображение для команды
    /// </summary>
    public ImageSource Image { get; }

    /// <summary>
    /// Большое изображение для команды
    /// </summary>
    public ImageSource LargeImage { get; }
    
    /// <summary>
    /// Preview
    /// </summary>
    public ImageSource PreviewImage => LargeImage ?? Image;

    /// <summary>
    /// Команда добавлена в избранное
    /// </summary>
    public bool IsFavorite
    {
        get => _isFavorite;
        set
        {
            // Notifies only on a real change.
            if (value == _isFavorite)
                return;
            _isFavorite = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Валиден?
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(Id);

    /// <summary>
    /// Same ID
    /// </summary>
    /// <param name="favoriteCommand">Command</param>
    /// <returns>True if see the same ID</returns>
    public bool SameId(FavoriteCommand favoriteCommand)
    {
        // Ordinal, case-sensitive comparison of command ids.
        return Id == favoriteCommand.Id;
    }

    /// <summary>
    /// Same ID
    /// </summary>
    /// <param name="id"></param>
    /// <returns>True if see the same ID</returns>
    public bool SameId(string id)
    {
        return Id == id;
    }
}
