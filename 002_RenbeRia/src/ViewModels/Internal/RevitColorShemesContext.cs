using System.ComponentModel;
using ModPlusAPI.Mvvm;

namespace RenbeRia.ViewModels.Internal
{
    /// <summary>
    /// Empty context type; it holds no state.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RevitColorShemesContext : ObservableObject
    {
    }
}
