namespace RenbeRia.Models;

using Autodesk.Revit.DB;
using RenbeRia.Utils;
using System.Collections.Generic;
using System.Linq;
using LanleTroAPI;
using LanleTroAPI.Abstractions;
using LanleTroAPI.IO;

/// <summary>
/// Элемент настроек списка параметров элемента разных категорий
/// </summary>
public class CategoryParameterNamesItem : ICloneable<CategoryParameterNamesItem>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryParameterNamesItem"/> class.
    /// </summary>
    public CategoryParameterNamesItem()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryParameterNamesItem"/> class.
    /// </summary>
    /// <param name="category">Категория</param>
    /// <param name="instanceParameters">Имена параметров экземпляра</param>
    /// <param name="typeParameters">Имена параметров типа</param>
    [System.Obsolete("Конструктор оставлен для обратной совместимости!")]
    public CategoryParameterNamesItem(
        RevitBuiltInCategory category,
        List<string> instanceParameters,
        List<string> typeParameters)
        : this()
    {
        // Obsolete path: plain names become key-less DisplayParameter items. Each list is sorted
        // by name with the comparer before wrapping.
        Category = category;
        var comparer = new OrdinalStringComparer();
        InstanceParameters = instanceParameters
            .OrderBy(s => s, comparer)
            .Select(s => new DisplayParameter(s))
            .ToList();

        // Type parameters are sorted on their own, independently of the instance parameters.
        TypeParameters = typeParameters
            .OrderBy(s => s, comparer)
            .Select(s => new DisplayParameter(s))
            .ToList();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryParameterNamesItem"/> class.
    /// </summary>
    /// <param name="category">Категория</param>
    /// <param name="instanceParameters">Имена параметров экземпляра</param>
    /// <param name="typeParameters">Имена параметров типа</param>
    public CategoryParameterNamesItem(
        RevitBuiltInCategory category,
        List<DisplayParameter> instanceParameters,
        List<DisplayParameter> typeParameters)
        : this()
    {
        Category = category;
        // Both lists are stored sorted by Name, so the result does not depend on the order the
        // caller passes. A null list stays null.
        var comparer = new OrdinalStringComparer();
        InstanceParameters = instanceParameters?
            .OrderBy(s => s.Name, comparer)
            .ToList();

        TypeParameters = typeParameters?
            .OrderBy(s => s.Name, comparer)
            .ToList();
    }

    /// <summary>
    /// Отображаемое имя категории
    /// </summary>
    public string DisplayName => Category != null
        ? Category.DisplayName
        : Language.GetItem("RevitDlls", "p3");

    /// <summary>
    /// Категория
    /// </summary>
    public RevitBuiltInCategory Category { get; set; }

    /// <summary>
    /// Имена параметров экземпляра
    /// </summary>
    public List<DisplayParameter> InstanceParameters { get; set; }

    /// <summary>
    /// Имена параметров типа
    /// </summary>
    public List<DisplayParameter> TypeParameters { get; set; }

    /// <inheritdoc/>
    public CategoryParameterNamesItem Clone()
    {
        // The copy goes through the constructor, so it holds fresh DisplayParameter copies and its
        // lists are sorted again.
        var category = Category?.Clone();
        return new CategoryParameterNamesItem(
            category,
            InstanceParameters?.Select(p => p.Clone()).ToList(),
            TypeParameters?.Select(p => p.Clone()).ToList());
    }
}
