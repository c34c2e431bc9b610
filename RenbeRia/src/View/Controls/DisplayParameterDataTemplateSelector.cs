/*
 * Chooses one of three named templates for each listed item, looked up through the container's
 * resource scope, with the key-selection template checked before the name-based one.
 */
using System.Windows;
using System.Windows.Controls;
using RenbeRia.Models;
// ReSharper disable ConvertSwitchStatementToSwitchExpression

namespace RenbeRia.View.Controls
{
    internal class DisplayParameterDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // ReSharper disable once UseNegatedPatternMatching
            if (item is DisplayParameter displayParameter)
            {
                // Both flags must hold, so a keyed parameter whose key can't be selected falls
                // through to the name check.
                if (displayParameter.HasKey && displayParameter.CanSelectParameterKey)
                    return ((FrameworkElement)container).FindResource("DisplayParameterWithKeyDataTemplate") as DataTemplate;
                
                // The match is exact and case-sensitive.
                if (displayParameter.Name is "ID" or "TypeID" or "Group" or "Assembly")
                    return ((FrameworkElement)container).FindResource("DisplaySpecificParameterDataTemplate") as DataTemplate;
            }

            // Any item that is not a DisplayParameter also gets this default template.
            return ((FrameworkElement)container).FindResource("DisplayParameterDataTemplate") as DataTemplate;
        }
    }
}
