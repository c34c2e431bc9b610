namespace RenbeRia.View;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Enums;
using Models;
using ViewModels;

/// <summary>
/// Edits the parameter conditions of a filter (<see cref="EqualityParametersEditViewModel"/> is its
/// DataContext). The names offered are those of the categories' parameters and the four element properties.
/// </summary>
internal partial class EqualityParametersEditWindow
{
    public EqualityParametersEditWindow()
    {
        InitializeComponent();
        BtAccept.Content = LanleTroAPI.Language.GetCommonItem("accept");
        BtCancel.Content = LanleTroAPI.Language.GetCommonItem("cancel");
        // The wheel over a condition's boxes scrolls the conditions, except in an open drop-down list.
        new IgnoreMouseWheelBehavior { Window = this }.Attach(Conditions);
        DataContextChanged += (_, _) => ParameterNames = GetParameterNames();
        Closed += (_, _) => (DataContext as EqualityParametersEditViewModel)?.OnClosedCommand.Execute(null);
    }

    /// <summary>
    /// Parameters that a condition can name
    /// </summary>
    public List<DisplayParameter> ParameterNames { get; private set; } = new List<DisplayParameter>();

    public Array EqualityTypes { get; } = Enum.GetValues(typeof(ParameterEqualityType));

    public Array MatchTypes { get; } = Enum.GetValues(typeof(AllAny));

    private List<DisplayParameter> GetParameterNames()
    {
        var parameters = new[] { "ID", "TypeID", "Group", "Assembly" }.Select(n => new DisplayParameter(n)).ToList();
        if (DataContext is EqualityParametersEditViewModel viewModel && viewModel.CategoryParameterNamesItems != null)
        {
            parameters.AddRange(viewModel.CategoryParameterNamesItems
                .SelectMany(i => i.InstanceParameters.Concat(i.TypeParameters))
                .Distinct()
                .OrderBy(p => p.Name, StringComparer.Ordinal));
        }

        return parameters;
    }

    private void BtAccept_OnClick(object sender, RoutedEventArgs e) => DialogResult = true;

    private void BtCancel_OnClick(object sender, RoutedEventArgs e) => DialogResult = false;
}
