namespace RenbeRia.Models.Internal;

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Селектор шаблонов для <see cref="EqualityParameterValue"/>
/// </summary>
internal class EqualityParameterValueTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EqualityParameterValueTemplateSelector"/> class.
    /// </summary>
    public EqualityParameterValueTemplateSelector()
        : base()
    {
    }

    /// <summary>
    /// Шаблон простого условия
    /// </summary>
    public DataTemplate SimpleTemplate { get; set; }

    /// <summary>
    /// Шаблон групповых условий
    /// </summary>
    public DataTemplate GroupTemplate { get; set; }

    /// <inheritdoc />
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is EqualityParameterValue equalityParameterValue)
        {
            // Groups get the nested template and plain conditions get the simple one.
            return equalityParameterValue.IsGroup ? GroupTemplate : SimpleTemplate;
        }

        // Any other item falls back to the base selector, which returns null.
        return base.SelectTemplate(item, container);
    }
}
