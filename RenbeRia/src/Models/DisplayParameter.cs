namespace RenbeRia.Models;

using System;
using System.Xml.Serialization;
using LanleTroAPI;
using LanleTroAPI.Abstractions;
using LanleTroAPI.Mvvm;

/// <summary>
/// Параметр, который будет отображен в списке
/// </summary>
public class DisplayParameter : ObservableObject, ICloneable<DisplayParameter>
{
    /// <summary>
    /// New parameters start visible until the user hides them.
    /// </summary>
    private bool _visible = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayParameter"/> class.
    /// </summary>
    public DisplayParameter()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayParameter"/> class.
    /// </summary>
    /// <param name="name">Имя параметра</param>
    public DisplayParameter(string name)
    {
        Name = name;
        // The upper-case form is cached once, using the current culture. The name must not be null
        // here.
        NameUpper = name.ToUpper();
        // An empty key makes HasKey false.
        Key = string.Empty;
        ToolTip = GetToolTip();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayParameter"/> class.
    /// </summary>
    /// <param name="name">Имя параметра</param>
    /// <param name="key">Ключ параметра</param>
    public DisplayParameter(string name, string key)
    {
        Name = name;
        NameUpper = name.ToUpper();
        Key = key;
        ToolTip = GetToolTip();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayParameter"/> class.
    /// </summary>
    /// <param name="parameter">Параметр Revit</param>
    public DisplayParameter(Autodesk.Revit.DB.Parameter parameter)
    {
        Name = parameter.Definition.Name;
        NameUpper = Name.ToUpper();
        // Key priority: a shared parameter is keyed by GUID, then a built-in parameter by its enum
        // name, otherwise the key is empty.
        if (parameter.IsShared)
        {
            Key = parameter.GUID.ToString();
        }
        else
        {
            // INVALID is excluded, so a parameter without a real built-in id gets no key.
            if (parameter.Definition is Autodesk.Revit.DB.InternalDefinition internalDefinition &&
                internalDefinition.BuiltInParameter != Autodesk.Revit.DB.BuiltInParameter.INVALID)
            {
                Key = internalDefinition.BuiltInParameter.ToString();
            }
            else
            {
                Key = string.Empty;
            }
        }
    }

    /// <summary>
    /// Наименование параметра
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Имя параметра в верхнем регистре
    /// </summary>
    public string NameUpper { get; }

    /// <summary>
    /// Ключ параметра (GUID или имя встроенного параметра)
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// Доступен для отображения
    /// </summary>
    public bool Visible
    {
        get => _visible;
        set
        {
            if (_visible == value)
                return;
            _visible = value;
            OnPropertyChanged(nameof(Visible));
        }
    }

    /// <summary>
    /// Has key?
    /// </summary>
    public bool HasKey => !string.IsNullOrEmpty(Key);

    /// <summary>
    /// Описание параметра
    /// </summary>
    [XmlIgnore]
    public string ToolTip { get; } = string.Empty;

    /// <summary>
    /// Признак того, что для данного параметра можно выбрать GUID
    /// </summary>
    [XmlIgnore]
    internal bool CanSelectParameterKey { get; set; }

    /// <inheritdoc />
    public DisplayParameter Clone() =>
        new(Name, Key)
        {
            Visible = Visible,
        };

    /// <summary>
    /// По имени и ключу параметра
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // Built from Name and Key only, to match Equals. Visible and ToolTip do not affect
        // identity, so toggling Visible keeps an item's place in hashed sets.
        return Name.GetHashCode() * Key.GetHashCode();
    }

    /// <summary>
    /// По имени и ключу параметра
    /// </summary>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
        // Compares Name and Key with case-sensitive ordinal string equality.
        return obj is DisplayParameter displayParameter && Name == displayParameter.Name && Key == displayParameter.Key;
    }

    private string GetToolTip()
    {
        // Only these four names get a localized tooltip. Any other name gets an empty one.
        return Name switch
        {
            "ID" => Language.GetItem("RevitDlls", "h112"),
            "TypeID" => Language.GetItem("RevitDlls", "h113"),
            "Group" => Language.GetItem("RevitDlls", "h114"),
            "Assembly" => Language.GetItem("RevitDlls", "h115"),
            _ => string.Empty,
        };
    }
}
