/*
 * Holds one node of a filter condition tree: a leaf pairs a parameter Name with an EqualityType
 * and a list of Values, while a group holds nested conditions in SubConditions. Clone,
 * GetAsXElement and SetFromXElement each recurse through SubConditions, so the whole tree is
 * copied, written or read in one call. Setters raise property notifications so bound views
 * refresh, including the derived IsVisibleValues.
 */
namespace RenbeRia.Models;

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Serialization;
using Enums;
using LanleTroAPI;
using LanleTroAPI.Abstractions;
using LanleTroAPI.Mvvm;

/// <summary>
/// Value for filtration
/// </summary>
public class EqualityParameterValue : ObservableObject, ICloneable<EqualityParameterValue>
{
    /// <summary>
    /// Backing field so the setter can skip equal values and raise both notifications only on a
    /// real change.
    /// </summary>
    private ParameterEqualityType _equalityType;

    /// <summary>
    /// Initializes a new instance of the <see cref="EqualityParameterValue"/> class.
    /// </summary>
    public EqualityParameterValue()
    {
        // Both collections are created here so StringValues, Clone and SetFromXElement can Clear
        // and Add without null checks; SubConditions has no setter, so this instance lives as long
        // as the object.
        Values = new List<string>();
        SubConditions = new ObservableCollection<EqualityParameterValue>();
    }

    /// <summary>
    /// Indicates that is the group
    /// </summary>
    public bool IsGroup { get; set; }

    /// <summary>
    /// Sub-conditions
    /// </summary>
    public ObservableCollection<EqualityParameterValue> SubConditions { get; }

    /// <summary>
    /// Name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Values
    /// </summary>
    public List<string> Values { get; set; }

    /// <summary>
    /// String values, separated via comma
    /// </summary>
    [XmlIgnore]
    public string StringValues
    {
        // Joins with a bare comma and no spaces, so Values "a" and "b" give "a,b"; an empty list
        // gives an empty string.
        get => string.Join(",", Values);
        set
        {
            Values.Clear();
            // Split keeps empty pieces, so "a,,b" yields three values with an empty one in the
            // middle, and an empty string yields one empty value.
            foreach (var val in value.Split(','))
            {
                Values.Add(val);
            }

            // Raised after the list is rebuilt in place; the Values list object itself stays the
            // same.
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Show values control
    /// </summary>
    public bool IsVisibleValues => EqualityType != ParameterEqualityType.Presence &&
                                   EqualityType != ParameterEqualityType.Absence;

    /// <summary>
    /// Equality type
    /// </summary>
    public ParameterEqualityType EqualityType
    {
        get => _equalityType;
        set
        {
            if (_equalityType == value)
                return;
            // IsVisibleValues is computed from EqualityType, so it must be announced too or the
            // values editor keeps its old visibility.
            _equalityType = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsVisibleValues));
        }
    }

    /// <summary>
    /// Uniq name
    /// </summary>
    [XmlIgnore]
    internal string UniqName => IsGroup
        ? string.Join(",", SubConditions.Select(s => s.UniqName))
        : $"{Name}{EqualityType}{StringValues}";

    /// <summary>
    /// Index
    /// </summary>
    [XmlIgnore]
    internal int Index { get; set; }

    /// <summary>
    /// Add sub-condition command
    /// </summary>
    public ICommand AddSubCondition =>
        new RelayCommand(() => SafeExecute.Execute(() => SubConditions.Add(new EqualityParameterValue())));

    /// <summary>
    /// Remove sub-condition command
    /// </summary>
    public ICommand RemoveSubCondition => new RelayCommand<EqualityParameterValue>(value =>
        SafeExecute.Execute(() => SubConditions.Remove(value)));

    /// <inheritdoc />
    public EqualityParameterValue Clone()
    {
        // Values gets a new list so editing the clone's values leaves the original untouched;
        // Index is not carried over.
        var clone = new EqualityParameterValue
        {
            Name = Name,
            Values = new List<string>(Values),
            EqualityType = EqualityType,
            IsGroup = IsGroup,
        };

        // Each sub-condition is cloned recursively, so the copy shares no nodes with the original
        // tree.
        foreach (var subCondition in SubConditions)
        {
            clone.SubConditions.Add(subCondition.Clone());
        }

        return clone;
    }

    /// <summary>
    /// Gets current instance data as <see cref="XElement"/>
    /// </summary>
    /// <returns></returns>
    public XElement GetAsXElement()
    {
        // Element names written here are the ones SetFromXElement looks up, so both methods must
        // change together.
        var xParent = new XElement("EqualityParameterValue");
        xParent.SetElementValue("Name", Name);
        xParent.SetElementValue("IsGroup", IsGroup);
        var xValues = new XElement("Values");
        foreach (var value in Values)
        {
            xValues.Add(new XElement("Value", value));
        }

        xParent.Add(xValues);
        var xSubConditions = new XElement("SubConditions");
        foreach (var subCondition in SubConditions)
        {
            xSubConditions.Add(subCondition.GetAsXElement());
        }

        xParent.Add(xSubConditions);
        // Written as the enum name, which Enum.TryParse reads back.
        xParent.SetElementValue("EqualityType", EqualityType.ToString());
        return xParent;
    }

    /// <summary>
    /// Sets current instance from XML element
    /// </summary>
    /// <param name="xElement"></param>
    public void SetFromXElement(XElement xElement)
    {
        // Every part is optional: a missing or unparsable element leaves the current value as it
        // is, so reading into a new instance keeps constructor defaults for absent parts.
        var xName = xElement.Element("Name");
        if (xName != null)
            Name = xName.Value;
        var xIsGroup = xElement.Element("IsGroup");
        if (xIsGroup != null && bool.TryParse(xIsGroup.Value, out bool isGroup))
            IsGroup = isGroup;
        var xValues = xElement.Element("Values");
        if (xValues != null)
        {
            // Values are replaced only when a Values element exists; otherwise the existing list
            // is kept.
            Values.Clear();
            foreach (var xValue in xValues.Elements("Value"))
            {
                Values.Add(xValue.Value);
            }
        }

        var xSubConditions = xElement.Element("SubConditions");
        if (xSubConditions != null)
        {
            SubConditions.Clear();
            // Every child element is read as a sub-condition regardless of its name, each through
            // a recursive call on a new instance.
            foreach (var xSubCondition in xSubConditions.Elements())
            {
                var condition = new EqualityParameterValue();
                condition.SetFromXElement(xSubCondition);
                SubConditions.Add(condition);
            }
        }

        var xEqualityType = xElement.Element("EqualityType");
        // Assigned through the property so IsVisibleValues is announced as well.
        if (xEqualityType != null && Enum.TryParse(xEqualityType.Value, out ParameterEqualityType equality))
            EqualityType = equality;
    }
}
