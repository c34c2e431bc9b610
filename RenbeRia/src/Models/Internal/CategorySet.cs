/*
 * Holds a named, bindable set of Revit built-in categories with a description and the plugin it
 * relates to; setters raise notifications only when the value actually changes.
 */
namespace RenbeRia.Models.Internal;

using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;
using LanleTroAPI.Mvvm;

/// <summary>
/// Набор категорий
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public class CategorySet : ObservableObject
{
    /// <summary>
    /// Backing fields let each setter compare before notifying.
    /// </summary>
    private string _name;
    private string _description;
    private string _relatedPlugin;

    /// <summary>
    /// Наименование
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            if (_name == value)
                return;
            _name = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Описание
    /// </summary>
    public string Description
    {
        get => _description;
        set
        {
            if (_description == value)
                return;
            // IsVisibleDescription and NameRowSpan both derive from Description, so they are
            // announced with it; for example, clearing the description makes NameRowSpan 2, so the
            // name spans both table rows.
            _description = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsVisibleDescription));
            OnPropertyChanged(nameof(NameRowSpan));
        }
    }

    /// <summary>
    /// Заполнено описание?
    /// </summary>
    public bool IsVisibleDescription => !string.IsNullOrEmpty(Description);

    /// <summary>
    /// Значение для объединения ячеек в таблице
    /// </summary>
    public int NameRowSpan => IsVisibleDescription ? 1 : 2;

    /// <summary>
    /// Родительский плагин
    /// </summary>
    public string RelatedPlugin
    {
        get => _relatedPlugin;
        set
        {
            if (_relatedPlugin == value)
                return;
            _relatedPlugin = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Включенные категории
    /// </summary>
    public List<BuiltInCategory> BuiltInCategories { get; set; } = new();
}
