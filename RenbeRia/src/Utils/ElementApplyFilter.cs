/*
 * Holds a user-editable element filter for a Revit add-in: a set of built-in categories and a list
 * of parameter conditions, combined by AndOr and by an All/Any match type. IsMatch tests an
 * element against it, looking up each condition's parameter on the instance and then on its type,
 * and comparing values as doubles, integers or strings. The filter round-trips through XML
 * (GetAsXElement and SetFromXElement) and through a text form (CategoriesString and
 * EqualityParametersString, parsed back by the two string-representation setters), which the
 * clipboard commands use. The edit commands open dialogs and merge the accepted result back into
 * the observable collections, whose change events raise the derived string and enablement
 * properties.
 */
using Autodesk.Revit.DB;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.View;
using RenbeRia.View.Controls;
using RenbeRia.ViewModels;
using LanleTroAPI;
using LanleTroAPI.Abstractions;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Services;
using LanleTroStyle.Controls;
using LanleTroStyle.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace RenbeRia.Utils
{
  /// <summary>
  /// Bindable filter model: OnPropertyChanged from ObservableObject notifies views of the derived
  /// properties, and Clone gives a deep copy of the collections for editing elsewhere.
  /// </summary>
  public class ElementApplyFilter : ObservableObject, ICloneable<ElementApplyFilter>
  {
    private bool _disableParametersEditIfNoCategories;
    private ObservableCollection<RevitBuiltInCategory> _categories;
    private ObservableCollection<EqualityParameterValue> _equalityParameters;
    /// <summary>
    /// Operator tokens recognised when text is parsed into a condition.
    /// GetEqualityParameterValueFromString tries them longest first, so "&lt;=" is not mistaken for
    /// "&lt;" and "!~" is not mistaken for "~".
    /// </summary>
    private string[] _equalityTypes = new string[8]
    {
      "=",
      "<",
      ">",
      "<=",
      ">=",
      "<>",
      "~",
      "!~"
    };

    /// <summary>
    /// The collections are assigned through their setters so the change handlers are attached from
    /// the start; IsEmpty, IsMatch and the string properties read these collections.
    /// </summary>
    public ElementApplyFilter()
    {
      this.Categories = new ObservableCollection<RevitBuiltInCategory>();
      this.EqualityParameters = new ObservableCollection<EqualityParameterValue>();
    }

    /// <summary>
    /// Absolute difference below which two doubles count as equal for Equal and NotEqual; for
    /// example 2.00005 against a condition value of 2 differs by 0.00005, which is under 0.0001, so
    /// it is equal. It is not written to XML.
    /// </summary>
    [XmlIgnore]
    public double Tolerance { get; set; } = 0.0001;

    /// <summary>
    /// Fallback owner for the edit dialogs when a command is executed without a window parameter;
    /// excluded from XML.
    /// </summary>
    [XmlIgnore]
    public LanleTroWindow ParentWindow { get; set; }

    /// <summary>
    /// This flag and the two after it, together with ShowCategoriesThatAllowBoundParameters and
    /// ShowCategoriesOfLines, are passed to the category factory whenever no non-empty
    /// SourceCategoriesOverride is set.
    /// </summary>
    public bool ShowCategoriesOfTypeModel { get; set; } = true;

    public bool ShowCategoriesOfTypeAnalyticModel { get; set; } = true;

    public bool ShowCategoriesOfTypeAnnotation { get; set; } = true;

    /// <summary>
    /// The setter detaches the handler from the previous collection before attaching it to the new
    /// one, so a replaced collection no longer raises CategoriesString and IsEnabledParametersList
    /// on this filter. Assigning null leaves no handler attached.
    /// </summary>
    public ObservableCollection<RevitBuiltInCategory> Categories
    {
      get
      {
        return this._categories;
      }
      set
      {
        if (this._categories != null)
          this._categories.CollectionChanged -= this.CategoriesOnCollectionChanged;
        this._categories = value;
        if (this._categories == null)
          return;
        this._categories.CollectionChanged += this.CategoriesOnCollectionChanged;
      }
    }

    /// <summary>
    /// When non-null and non-empty, these categories replace the factory list as the choices
    /// offered by the category editor and as the names that a pasted category string is matched
    /// against.
    /// </summary>
    public List<BuiltInCategory> SourceCategoriesOverride { get; set; }

    /// <summary>
    /// Decides whether an element must pass both the category test and the parameter conditions
    /// (And) or either one (Or); IsMatch forces Or when either side is empty.
    /// </summary>
    public AndOr AndOr { get; set; }

    public bool ShowHostObjectsCategories { get; set; }

    public bool ShowCategoriesThatAllowBoundParameters { get; set; }

    public bool ShowCategoriesOfLines { get; set; }

    /// <summary>
    /// All joins the conditions with AND, Any with OR, both in IsMatch and in the text form;
    /// parsing a pasted string overwrites it when the text contains a top-level separator.
    /// </summary>
    public AllAny EqualityParametersMatchType { get; set; }

    public ObservableCollection<EqualityParameterValue> EqualityParameters
    {
      get
      {
        return this._equalityParameters;
      }
      set
      {
        if (this._equalityParameters != null)
          this._equalityParameters.CollectionChanged -= this.EqualityParametersOnCollectionChanged;
        this._equalityParameters = value;
        if (this._equalityParameters == null)
          return;
        this._equalityParameters.CollectionChanged += this.EqualityParametersOnCollectionChanged;
      }
    }

    /// <summary>
    /// Upper bound on the number of conditions taken from pasted text and passed to the editor;
    /// zero or a negative value imposes no limit during parsing.
    /// </summary>
    public int EqualityParametersMaximumCount { get; set; }

    /// <summary>
    /// When non-null and non-empty, supplies the parameter names offered in the condition editor
    /// instead of scanning the active document for them.
    /// </summary>
    public List<CategoryParameterNamesItem> ParameterNamesByCategoriesOverride { get; set; }

    /// <summary>
    /// The setter raises IsEnabledParametersList because that property is derived from this flag.
    /// </summary>
    public bool DisableParametersEditIfNoCategories
    {
      get
      {
        return this._disableParametersEditIfNoCategories;
      }
      set
      {
        this._disableParametersEditIfNoCategories = value;
        this.OnPropertyChanged("IsEnabledParametersList");
      }
    }

    /// <summary>
    /// True when the flag is off; otherwise true only while at least one category is selected.
    /// CategoriesOnCollectionChanged re-raises it on every category change.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool IsEnabledParametersList
    {
      get
      {
        if (!this.DisableParametersEditIfNoCategories)
          return true;
        return this.Categories.Any();
      }
    }

    /// <summary>
    /// When set, bracketed groups in pasted text are rejected with an error and the condition
    /// editor is told not to offer groups.
    /// </summary>
    public bool DisableGroupEqualityParameters { get; set; }

    [XmlIgnore]
    public string CategoriesString
    {
      get
      {
        // Joins display names with ", "; SetCategoriesFromStringRepresentation splits on commas
        // and trims, so this text can be pasted back and matched by display name.
        return string.Join(", ", this.Categories.Select(c => c.DisplayName));
      }
    }

    [XmlIgnore]
    public string EqualityParametersString
    {
      get
      {
        // Builds the text form, for example Width=100|200 AND !Mark when the match type is All,
        // where AND stands for the upper-cased localized word.
        // SetParametersFromStringRepresentation parses the same form.
        string andText = Language.GetCommonItem("and").ToUpper();
        string orText = Language.GetCommonItem("or").ToUpper();
        string joiner = string.Empty;
        // With no conditions the joiner stays empty; the Join then has no items and the result is
        // an empty string, which disables the copy command.
        if (EqualityParameters.Any())
          joiner = EqualityParametersMatchType == AllAny.All ? andText : orText;
        string separator = " " + joiner + " ";
        return string.Join(separator, EqualityParameters.Select(p =>
        {
          // Presence is written as the bare name and Absence as the name prefixed with "!", with
          // no operator or values; the parser reads a bare name and a leading "!" back into these
          // two types.
          if (!p.IsGroup && p.EqualityType == ParameterEqualityType.Presence)
            return p.Name ?? "";
          if (!p.IsGroup && p.EqualityType == ParameterEqualityType.Absence)
            return "!" + p.Name;
          // A group's sub-conditions are always joined with AND and wrapped in brackets, matching
          // the All evaluation used for groups and the parser, which splits group text only on the
          // AND separator.
          if (p.IsGroup)
          {
            string groupText = string.Join(" " + andText + " ", p.SubConditions.Select(c => (c.EqualityType == ParameterEqualityType.Absence ? "!" : string.Empty) + c.Name + this.ConvertEqualityTypeToString(c.EqualityType) + string.Join("|", c.Values)));
            return "[" + groupText + "]";
          }
          // Multiple values are joined with "|", which the parser splits back into the Values
          // list; for example Values 100 and 200 under Less produce Width<100|200.
          return p.Name + this.ConvertEqualityTypeToString(p.EqualityType) + string.Join("|", p.Values);
        }).ToList());
      }
    }

    /// <summary>
    /// A new command is created on every read; the command parameter is the dialog owner window,
    /// and a null parameter falls back to ParentWindow.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public ICommand EditCategoriesListCommand
    {
      get
      {
        return new RelayCommand<LanleTroWindow>(this.EditCategoriesList, null);
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public ICommand EditFilterParametersCommand
    {
      get
      {
        return new RelayCommand<LanleTroWindow>(this.EditFilterParameters, null);
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public ICommand CopyCategoriesToClipboardCommand
    {
      get
      {
        // Clears the clipboard and then sets the text with retries. The command can execute only
        // while CategoriesString is non-empty, that is while a category is selected.
        return new RelayCommand(() => SafeExecute.Execute(() =>
        {
          Clipboard.Clear();
          this.CopyToClipboard(this.CategoriesString);
        }, null), _ => !string.IsNullOrEmpty(this.CategoriesString));
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public ICommand PasteCategoriesFromClipboard
    {
      get
      {
        // Parsing clears the current categories first, so a paste replaces the selection rather
        // than adding to it. Names that match no category come back as errors and are shown
        // together in one result window. Empty clipboard text makes the parser throw its
        // UserException inside the SafeExecute.Execute wrapper.
        return new RelayCommand(() => SafeExecute.Execute(() =>
        {
          List<string> errors;
          this.SetCategoriesFromStringRepresentation(this.GetFromClipboard(), out errors);
          if (!errors.Any())
            return;
          ResultService resultService = new ResultService();
          foreach (string str in errors)
            resultService.Add(str, LanleTroAPI.Enums.ResultItemType.Error);
          resultService.Show(null, "; ");
        }, null), _ => Clipboard.ContainsText());
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public ICommand CopyEqualityParametersToClipboardCommand
    {
      get
      {
        // Same as the category copy, but for the condition text; it can execute only while at
        // least one condition exists.
        return new RelayCommand(() => SafeExecute.Execute(() =>
        {
          Clipboard.Clear();
          this.CopyToClipboard(this.EqualityParametersString);
        }, null), _ => !string.IsNullOrEmpty(this.EqualityParametersString));
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public ICommand PasteEqualityParametersFromClipboardCommand
    {
      get
      {
        // The parser clears the conditions first and may also change EqualityParametersMatchType;
        // its errors are collected and shown together in one result window.
        return new RelayCommand(() => SafeExecute.Execute(() =>
        {
          List<string> errors;
          this.SetParametersFromStringRepresentation(this.GetFromClipboard(), out errors);
          if (!errors.Any())
            return;
          ResultService resultService = new ResultService();
          foreach (string str in errors)
            resultService.Add(str, LanleTroAPI.Enums.ResultItemType.Error);
          resultService.Show(null, "; ");
        }, null), _ => Clipboard.ContainsText());
      }
    }

    /// <summary>
    /// True only when there are no conditions and no categories; a filter with either part set is
    /// not empty.
    /// </summary>
    public bool IsEmpty()
    {
      if (this.EqualityParameters.Count == 0)
        return this.Categories.Count == 0;
      return false;
    }

    /// <summary>
    /// An empty filter matches nothing. With categories Walls and one condition under And, an
    /// element must be a wall and pass the condition. With no conditions the mode becomes Or, and
    /// because the condition checks return false on an empty list, the category test alone decides.
    /// With no categories Or is also used, so passing the conditions is enough.
    /// </summary>
    public bool IsMatch(Element element)
    {
      if (this.IsEmpty())
        return false;
      // The built-in category list is computed once per call and shared by both category tests.
      List<BuiltInCategory> builtInCategories = this.Categories.Select(c => c.SourceBuiltInCategory).ToList();
      AndOr andOr = this.AndOr;
      if (!this.EqualityParameters.Any() || !this.Categories.Any())
        andOr = AndOr.Or;
      if (andOr != AndOr.And)
        return this.IsValidByCategory(element, builtInCategories) || (this.EqualityParametersMatchType == AllAny.Any ? ElementApplyFilter.IsValidElementByAnyEqualityParameters(element, this.EqualityParameters, this.Tolerance) : ElementApplyFilter.IsValidElementByAllEqualityParameters(element, this.EqualityParameters, this.Tolerance));
      if (this.IsValidByCategory(element, builtInCategories))
        return this.EqualityParametersMatchType == AllAny.Any ? ElementApplyFilter.IsValidElementByAnyEqualityParameters(element, this.EqualityParameters, this.Tolerance) : ElementApplyFilter.IsValidElementByAllEqualityParameters(element, this.EqualityParameters, this.Tolerance);
      return false;
    }

    /// <summary>
    /// Writes Categories, AndOr, EqualityParametersMatchType, ShowHostObjectsCategories and
    /// EqualityParameters under an ElementApplyFilter root; SetFromXElement reads back these same
    /// element names.
    /// </summary>
    public XElement GetAsXElement()
    {
      XElement xParent = new XElement("ElementApplyFilter");
      XElement xCategories = new XElement("Categories");
      foreach (RevitBuiltInCategory category in this.Categories)
        xCategories.Add(category.GetAsXElement());
      xParent.Add(xCategories);
      xParent.SetElementValue("AndOr", this.AndOr.ToString());
      xParent.SetElementValue("EqualityParametersMatchType", this.EqualityParametersMatchType.ToString());
      xParent.SetElementValue("ShowHostObjectsCategories", this.ShowHostObjectsCategories.ToString());
      XElement xEqualityParameters = new XElement("EqualityParameters");
      foreach (EqualityParameterValue equalityParameter in this.EqualityParameters)
        xEqualityParameters.Add(equalityParameter.GetAsXElement());
      xParent.Add(xEqualityParameters);
      return xParent;
    }

    /// <summary>
    /// Categories and conditions are cleared before reading, so their missing sections leave them
    /// empty. A missing or unparseable AndOr, match type or ShowHostObjectsCategories keeps the
    /// current value instead. Category entries whose text does not parse as a BuiltInCategory are
    /// skipped without an error.
    /// </summary>
    public void SetFromXElement(XElement xElement)
    {
      this.Categories.Clear();
      XElement xCategories = xElement.Element("Categories");
      if (xCategories != null)
      {
        foreach (XElement element in xCategories.Elements("RevitBuiltInCategory"))
        {
          BuiltInCategory result;
          // Enum.TryParse accepts either the enum member name or its numeric value as text.
          if (Enum.TryParse<BuiltInCategory>(element.Value, out result))
            this.Categories.Add(new RevitBuiltInCategory(result));
        }
        this.OnPropertyChanged("Categories");
      }
      XElement xAndOr = xElement.Element("AndOr");
      AndOr andOr;
      if (xAndOr != null && Enum.TryParse<AndOr>(xAndOr.Value, out andOr))
        this.AndOr = andOr;
      XElement xMatchType = xElement.Element("EqualityParametersMatchType");
      AllAny matchType;
      if (xMatchType != null && Enum.TryParse<AllAny>(xMatchType.Value, out matchType))
        this.EqualityParametersMatchType = matchType;
      XElement xShowHostObjectsCategories = xElement.Element("ShowHostObjectsCategories");
      bool showHostObjectsCategories;
      if (xShowHostObjectsCategories != null && bool.TryParse(xShowHostObjectsCategories.Value, out showHostObjectsCategories))
        this.ShowHostObjectsCategories = showHostObjectsCategories;
      this.EqualityParameters.Clear();
      XElement xEqualityParameters = xElement.Element("EqualityParameters");
      if (xEqualityParameters == null)
        return;
      foreach (XElement element in xEqualityParameters.Elements("EqualityParameterValue"))
      {
        EqualityParameterValue parameterValue = new EqualityParameterValue();
        parameterValue.SetFromXElement(element);
        this.EqualityParameters.Add(parameterValue);
      }
      // Reached only when an EqualityParameters section exists; without that section the method
      // returns early after clearing the list, and the collection events alone notify the view.
      this.OnPropertyChanged("EqualityParameters");
    }

    /// <summary>
    /// Throws a UserException for null or whitespace input before errors is assigned. Otherwise it
    /// replaces the selection with every listed name that is found and reports each one that is
    /// not.
    /// </summary>
    public void SetCategoriesFromStringRepresentation(
      string stringRepresentation,
      out List<string> errors)
    {
      if (string.IsNullOrWhiteSpace(stringRepresentation))
        throw new LanleTroAPI.Exceptions.UserException("String Representation is empty", true, false);
      errors = new List<string>();
      this.Categories.Clear();
      List<RevitBuiltInCategory> sourceCategories;
      // The candidate list is built the same way as in EditCategoriesList: a non-empty override
      // wins, otherwise the factory is used, filtered by the Show flags or restricted to
      // host-object categories.
      if (this.SourceCategoriesOverride == null)
      {
        sourceCategories = null;
      }
      else
      {
        sourceCategories = this.SourceCategoriesOverride.Select(c => new RevitBuiltInCategory(c)).ToList();
      }
      if (sourceCategories == null || sourceCategories.Count == 0)
      {
        RevitBuiltInCategoryFactory builtInCategoryFactory = new RevitBuiltInCategoryFactory();
        sourceCategories = this.ShowHostObjectsCategories ? builtInCategoryFactory.GetHostObjectsRevitBuiltInCategories() : builtInCategoryFactory.GetRevitBuiltInCategories(this.ShowCategoriesThatAllowBoundParameters, this.ShowCategoriesOfTypeModel, this.ShowCategoriesOfTypeAnalyticModel, this.ShowCategoriesOfTypeAnnotation, this.ShowCategoriesOfLines);
      }
      // Each comma-separated piece is trimmed and then compared case-insensitively, under the
      // current culture, with both the display name and the built-in category name; the first
      // candidate to match is added. Duplicates are not filtered, and an empty piece left by a
      // trailing comma is looked up like any other name.
      foreach (string name in stringRepresentation.Split(',').Select(s => s.Trim()))
      {
        RevitBuiltInCategory builtInCategory = sourceCategories.FirstOrDefault(c => c.DisplayName.Equals(name, StringComparison.CurrentCultureIgnoreCase) || c.BuiltInCategoryName.Equals(name, StringComparison.CurrentCultureIgnoreCase));
        if (builtInCategory != null)
          this.Categories.Add(builtInCategory);
        else
          errors.Add(string.Format(Language.GetItem("RevitDlls", "err4"), name));
      }
    }

    /// <summary>
    /// Throws a UserException for blank input and otherwise clears the conditions. When categories
    /// are required but none are selected, one error is added and nothing is parsed. Otherwise the
    /// text is split into top-level conditions and groups, with the match type taken from the
    /// separator found.
    /// </summary>
    public void SetParametersFromStringRepresentation(
      string stringRepresentation,
      out List<string> errors)
    {
      if (string.IsNullOrWhiteSpace(stringRepresentation))
        throw new LanleTroAPI.Exceptions.UserException("String Representation is empty", true, false);
      errors = new List<string>();
      this.EqualityParameters.Clear();
      if (this.DisableParametersEditIfNoCategories && !this.Categories.Any())
      {
        errors.Add(Language.GetItem("RevitDlls", "err7"));
      }
      else
      {
        // Separators carry surrounding spaces, so a parameter name that merely contains the
        // localized word does not split the text.
        string andSeparator = " " + Language.GetCommonItem("and").ToUpper() + " ";
        string orSeparator = " " + Language.GetCommonItem("or").ToUpper() + " ";
        Dictionary<string, string> groupParameters = new Dictionary<string, string>();
        // Each bracketed span, up to its first closing bracket, is swapped for a key
        // GROUP_PARAMETER1, GROUP_PARAMETER2 and so on, and identical spans reuse one key. The
        // separators inside groups are thereby hidden from the top-level split; for example "[A=1
        // AND B=2] OR C~x" becomes "GROUP_PARAMETER1 OR C~x", which is split on OR into two
        // pieces.
        stringRepresentation = Regex.Replace(stringRepresentation, "\\[.*?\\]", match =>
        {
          if (groupParameters.ContainsValue(match.Value))
            return groupParameters.FirstOrDefault(p => p.Value == match.Value).Key;
          string key = string.Format("GROUP_PARAMETER{0}", groupParameters.Count + 1);
          groupParameters.Add(key, match.Value);
          return key;
        });
        // Used when neither separator occurs; unless the text contains this placeholder, Split
        // then returns the whole text as one condition and the match type is left unchanged.
        string separator = "ABRA-CADABRA";
        // AND is checked first, so text containing both separators at top level is split only on
        // AND.
        if (stringRepresentation.Contains(andSeparator))
        {
          this.EqualityParametersMatchType = AllAny.All;
          separator = andSeparator;
        }
        else if (stringRepresentation.Contains(orSeparator))
        {
          this.EqualityParametersMatchType = AllAny.Any;
          separator = orSeparator;
        }
        // StringSplitOptions.None keeps empty pieces and the pieces are not trimmed, so each one
        // is parsed exactly as written between separators.
        string[] conditionTexts = stringRepresentation.Split(new string[1]
        {
          separator
        }, StringSplitOptions.None);
        for (int index = 0; index < conditionTexts.Length; ++index)
        {
          string key = conditionTexts[index];
          string groupText;
          // Only a piece that is exactly a placeholder key is treated as a group; every other
          // piece is parsed as a single condition.
          if (groupParameters.TryGetValue(key, out groupText))
          {
            if (!this.DisableGroupEqualityParameters)
            {
              // Removes the surrounding brackets; the inner text is split only on the AND
              // separator, so each part becomes one sub-condition.
              groupText = groupText.Substring(1, groupText.Length - 2);
              EqualityParameterValue equalityParameterValue = new EqualityParameterValue()
              {
                IsGroup = true
              };
              string[] subConditionTexts = groupText.Split(new string[1]
              {
                andSeparator
              }, StringSplitOptions.None);
              for (int subIndex = 0; subIndex < subConditionTexts.Length; ++subIndex)
              {
                string subConditionText = subConditionTexts[subIndex];
                equalityParameterValue.SubConditions.Add(this.GetEqualityParameterValueFromString(subConditionText));
              }
              this.EqualityParameters.Add(equalityParameterValue);
            }
            else
            {
              // With groups disabled, each group adds this error and is skipped; continue bypasses
              // the maximum-count check below.
              errors.Add(Language.GetItem("RevitDlls", "err6"));
              continue;
            }
          }
          else
            this.EqualityParameters.Add(this.GetEqualityParameterValueFromString(key));
          // The limit counts loop positions, including skipped groups. With a maximum of 3, the
          // loop stops after the third piece and, when more pieces follow, reports that they were
          // dropped.
          if (this.EqualityParametersMaximumCount > 0 && index + 1 >= this.EqualityParametersMaximumCount && index + 1 < conditionTexts.Length)
          {
            errors.Add(Language.GetItem("RevitDlls", "err5"));
            break;
          }
        }
      }
    }

    /// <summary>
    /// Finds the first operator that occurs anywhere in the text, trying longer tokens first. For
    /// "Width&gt;=100|200" the operator is "&gt;=", the name is "Width", the values are 100 and 200
    /// and the type is MoreOrEqual. The name is the concatenation of every part before the last
    /// occurrence of the operator, and the values come from the text after it.
    /// </summary>
    private EqualityParameterValue GetEqualityParameterValueFromString(string value)
    {
      foreach (string equalityType in this._equalityTypes.OrderByDescending<string, int>(s => s.Length))
      {
        if (value.Contains(equalityType))
        {
          string[] parts = value.Split(new string[1]
          {
            equalityType
          }, StringSplitOptions.None);
          string name = string.Empty;
          for (int index = 0; index < parts.Length - 1; ++index)
            name += parts[index];
          string valuesText = parts[parts.Length - 1];
          return new EqualityParameterValue()
          {
            Name = name,
            Values = valuesText.Split('|').ToList(),
            EqualityType = this.ConvertStringToParameterEqualityType(equalityType),
            IsGroup = false
          };
        }
      }
      // Text with no operator is Absence when it starts with "!" and Presence otherwise; Values is
      // not assigned in either case.
      if (value.StartsWith("!"))
        return new EqualityParameterValue()
        {
          Name = value.Substring(1),
          EqualityType = ParameterEqualityType.Absence,
          IsGroup = false
        };
      return new EqualityParameterValue()
      {
        Name = value,
        EqualityType = ParameterEqualityType.Presence,
        IsGroup = false
      };
    }

    /// <summary>
    /// Categories, conditions and the names override are copied item by item through their own
    /// Clone, and the new collections go through the setters so the copy's handlers watch the
    /// copies. ParentWindow is shared by reference.
    /// </summary>
    public ElementApplyFilter Clone()
    {
      return new ElementApplyFilter()
      {
        ParentWindow = this.ParentWindow,
        Tolerance = this.Tolerance,
        AndOr = this.AndOr,
        Categories = new ObservableCollection<RevitBuiltInCategory>(this.Categories.Select(c => c.Clone())),
        EqualityParameters = new ObservableCollection<EqualityParameterValue>(this.EqualityParameters.Select(p => p.Clone())),
        EqualityParametersMatchType = this.EqualityParametersMatchType,
        ParameterNamesByCategoriesOverride = this.ParameterNamesByCategoriesOverride == null ? null : new List<CategoryParameterNamesItem>(this.ParameterNamesByCategoriesOverride.Select(p => p.Clone())),
        ShowCategoriesThatAllowBoundParameters = this.ShowCategoriesThatAllowBoundParameters,
        ShowHostObjectsCategories = this.ShowHostObjectsCategories,
        SourceCategoriesOverride = this.SourceCategoriesOverride == null ? null : new List<BuiltInCategory>(this.SourceCategoriesOverride),
        DisableParametersEditIfNoCategories = this.DisableParametersEditIfNoCategories
      };
    }

    /// <summary>
    /// A lazy iterator: nothing runs until the result is enumerated, and
    /// GetParameterNamesByCategories materializes it with ToList. For each category it samples one
    /// element and yields that element's instance and type parameters. An element in the active
    /// document is preferred, then one in a loaded link, then a type element in the active
    /// document.
    /// </summary>
    public static IEnumerable<CategoryParameterNamesItem> SearchParameterNamesFromInstancesInCurrentDocument(
      IEnumerable<RevitBuiltInCategory> categories)
    {
      // The active UI document must be open when this iterator is enumerated.
      Document doc = ModPlus.UiApplication.ActiveUIDocument.Document;
      foreach (RevitBuiltInCategory category in categories)
      {
        ElementCategoryFilter categoryFilter = new ElementCategoryFilter(category.SourceBuiltInCategory);
        Element instanceElement = new FilteredElementCollector(doc).WhereElementIsNotElementType().WherePasses(categoryFilter).FirstElement();
        if (instanceElement == null)
        {
          // Searched only when the active document has no instance of the category; the first link
          // containing one ends the search.
          foreach (RevitLinkInstance revitLinkInstance in new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof (RevitLinkInstance)).OfType<RevitLinkInstance>())
          {
            // Any exception from a link document, such as one that is not loaded, is swallowed and
            // the next link is tried.
            try
            {
              instanceElement = new FilteredElementCollector(revitLinkInstance.GetLinkDocument()).WhereElementIsNotElementType().WherePasses(categoryFilter).FirstElement();
              if (instanceElement != null)
                break;
            }
            catch
            {
            }
          }
        }
        if (instanceElement != null)
        {
          // Door width and height are left out of the instance list because CanCheckInInstance
          // sends those conditions to the type, where they appear in the type list.
          List<DisplayParameter> instanceParameters = instanceElement.Parameters.OfType<Parameter>().Where(p =>
          {
            if (!(p.Definition is InternalDefinition definition))
              return false;
            return definition.BuiltInParameter != BuiltInParameter.DOOR_HEIGHT && definition.BuiltInParameter != BuiltInParameter.DOOR_WIDTH;
          }).Select(p => new DisplayParameter(p)).ToList();
          List<DisplayParameter> typeParameters = new List<DisplayParameter>();
          ElementId typeId = instanceElement.GetTypeId();
          // When the sampled element has a type, its parameters are offered as type parameters.
          if (typeId != null && typeId != ElementId.InvalidElementId)
            typeParameters = instanceElement.Document.GetElement(typeId).Parameters.OfType<Parameter>().Where(p => p.Definition != null).Select(p => new DisplayParameter(p)).ToList();
          // A category is yielded only when at least one parameter was collected; a category with
          // nothing to offer is skipped.
          if (instanceParameters.Count > 0 || typeParameters.Count > 0)
            yield return new CategoryParameterNamesItem(category, instanceParameters, typeParameters);
        }
        else
        {
          // Fallback when no instance exists anywhere: only a type element in the active document
          // is sampled, and it yields type parameters with an empty instance list.
          Element typeElement = new FilteredElementCollector(doc).WhereElementIsElementType().WherePasses(categoryFilter).FirstElement();
          if (typeElement != null)
          {
            List<DisplayParameter> typeParameters = typeElement.Parameters.OfType<Parameter>().Where(p => p.Definition != null).Select(p => new DisplayParameter(p)).ToList();
            if (typeParameters.Count > 0)
              yield return new CategoryParameterNamesItem(category, new List<DisplayParameter>(), typeParameters);
          }
        }
      }
    }

    /// <summary>
    /// Shows the category picker as an in-window dialog without waiting for it; the view model
    /// receives an accept callback that merges the selection and a cancel callback that only hides
    /// the dialog.
    /// </summary>
    private void EditCategoriesList(LanleTroWindow window)
    {
      SafeExecute.Execute(() =>
      {
        // The command parameter takes precedence; ParentWindow is used when it is null.
        if (window == null)
          window = this.ParentWindow;
        CustomDialog customDialog = new CustomDialog();
        customDialog.Title = Language.GetItem("RevitDlls", "h47");
        List<RevitBuiltInCategory> sourceCategories;
        if (this.SourceCategoriesOverride == null)
          sourceCategories = null;
        else
          sourceCategories = this.SourceCategoriesOverride.Select(c => new RevitBuiltInCategory(c)).ToList();
        if (sourceCategories == null || sourceCategories.Count == 0)
        {
          RevitBuiltInCategoryFactory builtInCategoryFactory = new RevitBuiltInCategoryFactory();
          sourceCategories = this.ShowHostObjectsCategories ? builtInCategoryFactory.GetHostObjectsRevitBuiltInCategories() : builtInCategoryFactory.GetRevitBuiltInCategories(this.ShowCategoriesThatAllowBoundParameters, this.ShowCategoriesOfTypeModel, this.ShowCategoriesOfTypeAnalyticModel, this.ShowCategoriesOfTypeAnnotation, this.ShowCategoriesOfLines);
        }
        // Accept merges the selection by SourceBuiltInCategory instead of replacing the
        // collection, so the surviving items keep their order and objects, and new picks are
        // appended. Each Add and RemoveAt raises the collection handler, which refreshes
        // CategoriesString and IsEnabledParametersList.
        CategoriesListEditViewModel viewModel = new CategoriesListEditViewModel(model =>
        {
          DialogManager.HideMetroDialogAsync(window, customDialog, null);
          List<RevitBuiltInCategory> categories = model.Categories.Where(c => c.IsSelected).ToList();
          // Iterates backwards so that RemoveAt does not shift the indexes still to be visited.
          for (int index = this.Categories.Count - 1; index >= 0; --index)
          {
            RevitBuiltInCategory category = this.Categories[index];
            if (categories.All(c => c.SourceBuiltInCategory != category.SourceBuiltInCategory))
              this.Categories.RemoveAt(index);
          }
          // ToList takes a snapshot before adding, so the All check runs against the collection as
          // it was before this loop.
          foreach (RevitBuiltInCategory builtInCategory in categories.Where(category => this.Categories.All(c => c.SourceBuiltInCategory != category.SourceBuiltInCategory)).ToList())
            this.Categories.Add(builtInCategory);
          this.OnPropertyChanged("Categories");
        }, _ => DialogManager.HideMetroDialogAsync(window, customDialog, null), this.Categories, sourceCategories);
        CategoriesListEdit categoriesListEdit = new CategoriesListEdit();
        categoriesListEdit.DataContext = viewModel;
        customDialog.Content = categoriesListEdit;
        DialogManager.ShowMetroDialogAsync(window, customDialog, null);
      }, null);
    }

    private void EditFilterParameters(LanleTroWindow window)
    {
      SafeExecute.Execute(() =>
      {
        if (window == null)
          window = this.ParentWindow;
        // The editor gets copies, so what it changes is applied below only when it is accepted.
        ObservableCollection<EqualityParameterValue> parameterValues = new ObservableCollection<EqualityParameterValue>(this.EqualityParameters.Select(p => p.Clone()));
        // Only the match type read here is passed to the editor; the filter keeps its own value
        // until the dialog is accepted.
        AllAny matchType = this.EqualityParametersMatchType;
        List<CategoryParameterNamesItem> parameterNamesByCategories;
        // A non-empty override is used as given; otherwise the active document is scanned for the
        // current categories when the editor opens.
        if (this.ParameterNamesByCategoriesOverride == null || this.ParameterNamesByCategoriesOverride.Count <= 0)
          parameterNamesByCategories = this.GetParameterNamesByCategories();
        else
          parameterNamesByCategories = this.ParameterNamesByCategoriesOverride;
        // The last two arguments are the count limit and whether groups may be created, the
        // inverse of DisableGroupEqualityParameters.
        EqualityParametersEditViewModel viewModel = new EqualityParametersEditViewModel(parameterValues, matchType, parameterNamesByCategories, this.EqualityParametersMaximumCount, !this.DisableGroupEqualityParameters);
        EqualityParametersEditWindow parametersEditWindow = new EqualityParametersEditWindow()
        {
          Owner = window,
          DataContext = viewModel
        };
        // The overlay is shown around the modal ShowDialog call and is removed once it returns.
        window?.ShowOverlay();
        bool? dialogResult = parametersEditWindow.ShowDialog();
        window?.HideOverlay();
        // Only an explicit false discards the edits; a true or null result is merged below.
        if (dialogResult == false)
          return;
        ObservableCollection<EqualityParameterValue> equalityParameterValues = viewModel.EqualityParameterValues;
        // Removes conditions whose UniqName no longer occurs among the edited values, iterating
        // backwards so RemoveAt does not shift unvisited indexes.
        for (int index = this.EqualityParameters.Count - 1; index >= 0; --index)
        {
          EqualityParameterValue equalityParameter = this.EqualityParameters[index];
          string compareUniqName = equalityParameter.UniqName;
          if (equalityParameterValues.All(e => e.UniqName != compareUniqName))
            this.EqualityParameters.RemoveAt(index);
        }
        foreach (EqualityParameterValue parameterValue in equalityParameterValues)
        {
          string compareUniqName;
          // A new condition is added only when it has a name or values, or is a group with at
          // least one sub-condition, and when its UniqName is not already present; an existing
          // entry keeps its current object.
          if ((parameterValue.IsGroup || !string.IsNullOrEmpty(parameterValue.Name) || !string.IsNullOrEmpty(parameterValue.StringValues)) && (!parameterValue.IsGroup || parameterValue.SubConditions.Count != 0))
          {
            compareUniqName = parameterValue.UniqName;
            if (this.EqualityParameters.All(e => e.UniqName != compareUniqName))
              this.EqualityParameters.Add(parameterValue);
          }
        }
        // Records each kept condition's position in the editor's list in Index, so the sort below
        // follows the order the user left.
        foreach (EqualityParameterValue parameterValue in equalityParameterValues)
        {
          string compareUniqName = parameterValue.UniqName;
          EqualityParameterValue equalityParameterValue = this.EqualityParameters.FirstOrDefault(e => e.UniqName == compareUniqName);
          if (equalityParameterValue != null)
            equalityParameterValue.Index = equalityParameterValues.IndexOf(parameterValue);
        }
        // Assigning a sorted new collection goes through the setter, which moves the change
        // handler to it; the explicit notification tells bindings that the collection instance
        // changed.
        this.EqualityParameters = new ObservableCollection<EqualityParameterValue>(this.EqualityParameters.OrderBy(p => p.Index));
        this.OnPropertyChanged("EqualityParameters");
        // The match type is an auto-property without notification, so EqualityParametersString is
        // raised by hand after it is set.
        this.EqualityParametersMatchType = viewModel.EqualityParametersMatchType;
        this.OnPropertyChanged("EqualityParametersString");
      }, null);
    }

    /// <summary>
    /// Elements without a category never pass, whatever the list contains.
    /// </summary>
    private bool IsValidByCategory(
      Element element,
      IEnumerable<BuiltInCategory> builtInCategories)
    {
      return element.Category != null && element.IsAnyOf(builtInCategories);
    }

    /// <summary>
    /// All semantics: returns false for an empty list, which also makes an empty group fail, and
    /// stops at the first failing condition. A group is tested recursively with All over its
    /// sub-conditions. A parameter found on the instance is judged there, and the type is consulted
    /// only when the instance lookup fails or CanCheckInInstance refuses it. When an Absence
    /// condition finds its parameter, the comparers have no case for Absence and fall through to
    /// their final return, which is false for it.
    /// </summary>
    private static bool IsValidElementByAllEqualityParameters(
      Element element,
      IList<EqualityParameterValue> equalityParameterValues,
      double tolerance)
    {
      if (equalityParameterValues.Count == 0)
        return false;
      foreach (EqualityParameterValue equalityParameterValue in equalityParameterValues)
      {
        bool isValid = false;
        bool isFound = false;
        if (equalityParameterValue.IsGroup)
        {
          isValid = ElementApplyFilter.IsValidElementByAllEqualityParameters(element, equalityParameterValue.SubConditions, tolerance);
        }
        else
        {
          ElementApplyFilter.ParameterWrapper parameter = ElementApplyFilter.GetParameter(element, equalityParameterValue.Name);
          if (parameter != null && ElementApplyFilter.CanCheckInInstance(element, parameter))
          {
            isFound = true;
            if (ElementApplyFilter.IsSuitableParameter(parameter, equalityParameterValue, tolerance))
              isValid = true;
          }
          else
          {
            ElementId typeId = element.GetTypeId();
            if (typeId != ElementId.InvalidElementId)
            {
              parameter = ElementApplyFilter.GetParameter(element.Document.GetElement(typeId), equalityParameterValue.Name);
              if (parameter != null)
              {
                isFound = true;
                if (ElementApplyFilter.IsSuitableParameter(parameter, equalityParameterValue, tolerance))
                  isValid = true;
              }
            }
          }
        }
        // isFound records whether the parameter was found at all. Absence succeeds only when it was
        // found on neither the instance nor the type. For a group, isFound stays false, so a group
        // whose EqualityType is Absence also passes here.
        if (equalityParameterValue.EqualityType == ParameterEqualityType.Absence && !isFound)
          isValid = true;
        if (!isValid)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Any semantics: returns false for an empty list and true at the first passing condition. A
    /// failing group does not end the search. The instance-then-type lookup and the Absence rule
    /// are the same as in the All check.
    /// </summary>
    private static bool IsValidElementByAnyEqualityParameters(
      Element element,
      IList<EqualityParameterValue> equalityParameterValues,
      double tolerance)
    {
      if (equalityParameterValues.Count == 0)
        return false;
      foreach (EqualityParameterValue equalityParameterValue in equalityParameterValues)
      {
        // A group inside Any mode is still evaluated with All semantics over its sub-conditions.
        // If the group fails, the next condition is tried.
        if (equalityParameterValue.IsGroup && ElementApplyFilter.IsValidElementByAllEqualityParameters(element, equalityParameterValue.SubConditions, tolerance))
          return true;
        if (equalityParameterValue.IsGroup)
          continue;
        bool isFound = false;
        ElementApplyFilter.ParameterWrapper parameter = ElementApplyFilter.GetParameter(element, equalityParameterValue.Name);
        if (parameter != null && ElementApplyFilter.CanCheckInInstance(element, parameter))
        {
          isFound = true;
          if (ElementApplyFilter.IsSuitableParameter(parameter, equalityParameterValue, tolerance))
            return true;
        }
        else
        {
          ElementId typeId = element.GetTypeId();
          if (typeId != ElementId.InvalidElementId)
          {
            parameter = ElementApplyFilter.GetParameter(element.Document.GetElement(typeId), equalityParameterValue.Name);
            if (parameter != null)
            {
              isFound = true;
              if (ElementApplyFilter.IsSuitableParameter(parameter, equalityParameterValue, tolerance))
                return true;
            }
          }
        }
        if (equalityParameterValue.EqualityType == ParameterEqualityType.Absence && !isFound)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Elements that are types are always checked directly. On an instance, door width and height
    /// are refused, so the caller reads them from the door's type; for example a DOOR_WIDTH
    /// condition on a door instance is compared against the type's value.
    /// </summary>
    private static bool CanCheckInInstance(Element element, ElementApplyFilter.ParameterWrapper parameter)
    {
      if (element is ElementType)
        return true;
      if (parameter.Parameter is Parameter revitParameter && revitParameter.Definition is InternalDefinition definition
          && (definition.BuiltInParameter == BuiltInParameter.DOOR_WIDTH || definition.BuiltInParameter == BuiltInParameter.DOOR_HEIGHT))
        return false;
      return true;
    }

    /// <summary>
    /// Reserved identifiers go to IsSuitableSpecificParameter. Any other parameter that was found
    /// passes Presence at once, and otherwise its value is compared by storage type. A storage type
    /// with no case returns false.
    /// </summary>
    private static bool IsSuitableParameter(ElementApplyFilter.ParameterWrapper parameterWrapper, EqualityParameterValue equalityParameterValue, double tolerance)
    {
      if (parameterWrapper.IsSpecific)
        return ElementApplyFilter.IsSuitableSpecificParameter(parameterWrapper.Element, parameterWrapper.Name, equalityParameterValue);
      if (equalityParameterValue.EqualityType == ParameterEqualityType.Presence)
        return true;
      Parameter parameter = parameterWrapper.Parameter;
      switch (parameter.StorageType)
      {
        case StorageType.Double:
          // Values are compared in display units, so condition values are written as the user sees
          // them; for example an internal length of 1.0 foot shown in millimetres becomes 304.8
          // before the tolerance comparison.
          double propertyValue = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), parameter.DisplayUnitType);
          if (ElementApplyFilter.IsSuitableParameterValue(propertyValue, equalityParameterValue, tolerance))
            return true;
          break;
        case StorageType.Integer:
          // The workset parameter stores an integer id; it is compared by the workset's name, with
          // an empty name when the workset table or workset is not found.
          if (parameter.Definition is InternalDefinition worksetDefinition && worksetDefinition.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM)
          {
            WorksetId worksetId = new WorksetId(parameter.AsInteger());
            string worksetName = parameter.Element.Document.GetWorksetTable()?.GetWorkset(worksetId)?.Name ?? string.Empty;
            return ElementApplyFilter.IsSuitableParameterValue(worksetName, equalityParameterValue);
          }
          // IFC_PARAMETERS is compared by its displayed value string instead of the raw integer.
          if (parameter.Definition is InternalDefinition ifcDefinition && ifcDefinition.BuiltInParameter == BuiltInParameter.IFC_PARAMETERS)
            return ElementApplyFilter.IsSuitableParameterValue(parameter.AsValueString(), equalityParameterValue);
          if (ElementApplyFilter.IsSuitableParameterValue(parameter.AsInteger(), equalityParameterValue))
            return true;
          break;
        case StorageType.String:
          // A null string is compared as empty, so Equal with an empty value matches a parameter
          // with no value set.
          if (ElementApplyFilter.IsSuitableParameterValue(parameter.AsString() ?? string.Empty, equalityParameterValue))
            return true;
          break;
        case StorageType.ElementId:
          // Element ids are compared by their displayed text, not by the id number.
          if (ElementApplyFilter.IsSuitableParameterValue(parameter.AsValueString() ?? string.Empty, equalityParameterValue))
            return true;
          break;
      }
      return false;
    }

    /// <summary>
    /// Handles the four reserved identifiers. GetParameter always returns a wrapper for them, so
    /// the caller's isFound is true and Absence is decided here: for Group and Assembly it passes
    /// only when no group or assembly element is found. A TypeID with no type element, or an
    /// unrecognised identifier, returns false.
    /// </summary>
    private static bool IsSuitableSpecificParameter(Element element, string identifier, EqualityParameterValue equalityParameterValue)
    {
      if (identifier == "ID")
        return ElementApplyFilter.IsSuitableParameterValue(element.Id.IntegerValue, equalityParameterValue);
      if (identifier == "TypeID")
      {
        // A type element is its own TypeID, so conditions on types compare against their own id.
        if (element is ElementType)
          return ElementApplyFilter.IsSuitableParameterValue(element.Id.IntegerValue, equalityParameterValue);
        Element typeElement = element.Document.GetElement(element.GetTypeId());
        if (typeElement != null)
          return ElementApplyFilter.IsSuitableParameterValue(typeElement.Id.IntegerValue, equalityParameterValue);
      }
      if (identifier == "Group")
      {
        if (element.GroupId != null)
        {
          Element group = element.Document.GetElement(element.GroupId);
          if (group != null)
            return equalityParameterValue.EqualityType == ParameterEqualityType.Presence || ElementApplyFilter.IsSuitableParameterValue(group.Name, equalityParameterValue);
        }
        if (equalityParameterValue.EqualityType == ParameterEqualityType.Absence)
          return true;
      }
      if (identifier == "Assembly")
      {
        if (element.AssemblyInstanceId != null)
        {
          Element assembly = element.Document.GetElement(element.AssemblyInstanceId);
          if (assembly != null)
            return equalityParameterValue.EqualityType == ParameterEqualityType.Presence || ElementApplyFilter.IsSuitableParameterValue(assembly.Name, equalityParameterValue);
        }
        if (equalityParameterValue.EqualityType == ParameterEqualityType.Absence)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Values that do not parse as numbers are skipped. Equal passes when any value is within
    /// tolerance; the ordering types pass when any value satisfies them, so More with values
    /// 100|200 accepts 150. NotEqual fails as soon as one value is within tolerance and passes
    /// after the loop. Every other type, including Contains, ends at the final return, which is
    /// false.
    /// </summary>
    private static bool IsSuitableParameterValue(double value, EqualityParameterValue equalityParameterValue, double tolerance)
    {
      foreach (string s in equalityParameterValue.Values)
      {
        double result;
        if (LanleTroAPI.IO.String.TryToDouble(s, out result))
        {
          switch (equalityParameterValue.EqualityType)
          {
            case ParameterEqualityType.Equal:
              if (Math.Abs(value - result) < tolerance)
                return true;
              continue;
            case ParameterEqualityType.NotEqual:
              if (Math.Abs(value - result) < tolerance)
                return false;
              continue;
            case ParameterEqualityType.Less:
              if (value < result)
                return true;
              continue;
            case ParameterEqualityType.LessOrEqual:
              if (value <= result)
                return true;
              continue;
            case ParameterEqualityType.More:
              if (value > result)
                return true;
              continue;
            case ParameterEqualityType.MoreOrEqual:
              if (value >= result)
                return true;
              continue;
            default:
              continue;
          }
        }
      }
      return equalityParameterValue.EqualityType == ParameterEqualityType.NotEqual;
    }

    /// <summary>
    /// Same rules as the double overload, but comparison is exact with no tolerance; values are
    /// parsed with long.TryParse, so a decimal text such as "1.5" is skipped.
    /// </summary>
    private static bool IsSuitableParameterValue(long value, EqualityParameterValue equalityParameterValue)
    {
      foreach (string s in equalityParameterValue.Values)
      {
        long result;
        if (long.TryParse(s, out result))
        {
          switch (equalityParameterValue.EqualityType)
          {
            case ParameterEqualityType.Equal:
              if (value == result)
                return true;
              continue;
            case ParameterEqualityType.NotEqual:
              if (value == result)
                return false;
              continue;
            case ParameterEqualityType.Less:
              if (value < result)
                return true;
              continue;
            case ParameterEqualityType.LessOrEqual:
              if (value <= result)
                return true;
              continue;
            case ParameterEqualityType.More:
              if (value > result)
                return true;
              continue;
            case ParameterEqualityType.MoreOrEqual:
              if (value >= result)
                return true;
              continue;
            default:
              continue;
          }
        }
      }
      return equalityParameterValue.EqualityType == ParameterEqualityType.NotEqual;
    }

    /// <summary>
    /// Equal and NotEqual compare ordinally and case-sensitively. NotContains passes when the value
    /// lacks any one of the listed values; for example "abc" with values a|x passes because "x" is
    /// absent. The ordering types apply only when both the condition value and the parameter text
    /// yield numbers.
    /// </summary>
    private static bool IsSuitableParameterValue(string value, EqualityParameterValue equalityParameterValue)
    {
      foreach (string str in equalityParameterValue.Values)
      {
        double conditionNumber;
        double parameterNumber;
        switch (equalityParameterValue.EqualityType)
        {
          case ParameterEqualityType.Equal:
            if (string.Equals(value, str))
              return true;
            continue;
          case ParameterEqualityType.NotEqual:
            if (string.Equals(value, str))
              return false;
            continue;
          case ParameterEqualityType.Contains:
            // A value with a leading '*' matches on the suffix and one with a trailing '*' matches
            // on the prefix, and the result of the first such value is returned at once. The
            // remaining text is matched literally. A lone "*" is treated as a literal substring.
            if (str.Length > 1 && str.Contains("*"))
            {
              if (str.StartsWith("*"))
                return Regex.IsMatch(value, Regex.Escape(str.Substring(1)) + "$");
              if (str.EndsWith("*"))
                return Regex.IsMatch(value, "^" + Regex.Escape(str.Substring(0, str.Length - 1)));
            }
            if (value.Contains(str))
              return true;
            continue;
          case ParameterEqualityType.NotContains:
            // Mirrors the wildcard handling of Contains with the result negated; the first
            // wildcard value decides the result immediately.
            if (str.Length > 1 && str.Contains("*"))
            {
              if (str.StartsWith("*"))
                return !Regex.IsMatch(value, Regex.Escape(str.Substring(1)) + "$");
              if (str.EndsWith("*"))
                return !Regex.IsMatch(value, "^" + Regex.Escape(str.Substring(0, str.Length - 1)));
            }
            if (!value.Contains(str))
              return true;
            continue;
          case ParameterEqualityType.Less:
            if (LanleTroAPI.IO.String.TryToDouble(str, out conditionNumber) && value.TryGetNumericValue(out parameterNumber) && parameterNumber < conditionNumber)
              return true;
            continue;
          case ParameterEqualityType.LessOrEqual:
            if (LanleTroAPI.IO.String.TryToDouble(str, out conditionNumber) && value.TryGetNumericValue(out parameterNumber) && parameterNumber <= conditionNumber)
              return true;
            continue;
          case ParameterEqualityType.More:
            if (LanleTroAPI.IO.String.TryToDouble(str, out conditionNumber) && value.TryGetNumericValue(out parameterNumber) && parameterNumber > conditionNumber)
              return true;
            continue;
          case ParameterEqualityType.MoreOrEqual:
            if (LanleTroAPI.IO.String.TryToDouble(str, out conditionNumber) && value.TryGetNumericValue(out parameterNumber) && parameterNumber >= conditionNumber)
              return true;
            continue;
          default:
            continue;
        }
      }
      return equalityParameterValue.EqualityType == ParameterEqualityType.NotEqual;
    }

    /// <summary>
    /// Presence and Absence give an empty operator; EqualityParametersString adds the "!" for
    /// Absence itself.
    /// </summary>
    private string ConvertEqualityTypeToString(ParameterEqualityType parameterEqualityType)
    {
      switch (parameterEqualityType)
      {
        case ParameterEqualityType.Equal:
          return "=";
        case ParameterEqualityType.Less:
          return "<";
        case ParameterEqualityType.LessOrEqual:
          return "<=";
        case ParameterEqualityType.More:
          return ">";
        case ParameterEqualityType.MoreOrEqual:
          return ">=";
        case ParameterEqualityType.NotEqual:
          return "<>";
        case ParameterEqualityType.Contains:
          return "~";
        case ParameterEqualityType.NotContains:
          return "!~";
        case ParameterEqualityType.Presence:
          return string.Empty;
        case ParameterEqualityType.Absence:
          return string.Empty;
        default:
          return "<undefined>";
      }
    }

    /// <summary>
    /// Inverse mapping for the eight tokens; its only caller passes tokens taken from
    /// _equalityTypes, so the throwing default is not reached from parsing.
    /// </summary>
    private ParameterEqualityType ConvertStringToParameterEqualityType(string s)
    {
      switch (s)
      {
        case "=":
          return ParameterEqualityType.Equal;
        case "<":
          return ParameterEqualityType.Less;
        case "<=":
          return ParameterEqualityType.LessOrEqual;
        case ">":
          return ParameterEqualityType.More;
        case ">=":
          return ParameterEqualityType.MoreOrEqual;
        case "<>":
          return ParameterEqualityType.NotEqual;
        case "~":
          return ParameterEqualityType.Contains;
        case "!~":
          return ParameterEqualityType.NotContains;
        default:
          throw new ArgumentOutOfRangeException(nameof (s));
      }
    }

    /// <summary>
    /// Materializes the lazy document scan for the currently selected categories.
    /// </summary>
    private List<CategoryParameterNamesItem> GetParameterNamesByCategories()
    {
      return ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(this.Categories).ToList();
    }

    /// <summary>
    /// Returns null for a null element, which happens when a type lookup found no element. The four
    /// reserved identifiers return a wrapper without any check. Otherwise the identifier is tried
    /// as a shared-parameter GUID, as a BuiltInParameter name, and as a definition name, and the
    /// first parameter matching any of these wins. LookupParameter is the last resort.
    /// </summary>
    private static ElementApplyFilter.ParameterWrapper GetParameter(Element element, string identifier)
    {
      if (element == null)
        return null;
      switch (identifier)
      {
        case "ID":
        case "TypeID":
        case "Group":
        case "Assembly":
          return new ElementApplyFilter.ParameterWrapper(identifier, element);
        default:
          Guid? guid = null;
          BuiltInParameter? builtInParameter = null;
          Guid parsedGuid;
          if (Guid.TryParse(identifier, out parsedGuid))
            guid = new Guid?(parsedGuid);
          BuiltInParameter parsedBuiltInParameter;
          // Enum.TryParse also accepts a numeric string, which is then matched against the
          // built-in parameter with that value.
          if (Enum.TryParse<BuiltInParameter>(identifier, out parsedBuiltInParameter))
            builtInParameter = new BuiltInParameter?(parsedBuiltInParameter);
          foreach (Parameter parameter in element.Parameters.OfType<Parameter>().Where(p => p.Definition != null))
          {
            if (parameter.IsShared && guid.HasValue && parameter.GUID == guid.Value)
              return new ElementApplyFilter.ParameterWrapper(parameter, element);
            // Built-in parameters have negative ids, so only those can match a BuiltInParameter
            // identifier.
            if (parameter.Id.IsNegative() && builtInParameter.HasValue && parameter.Definition is InternalDefinition definition && definition.BuiltInParameter == builtInParameter.Value)
              return new ElementApplyFilter.ParameterWrapper(parameter, element);
            if (parameter.Definition.Name == identifier)
              return new ElementApplyFilter.ParameterWrapper(parameter, element);
          }
          Parameter foundParameter = element.LookupParameter(identifier);
          return foundParameter == null ? null : new ElementApplyFilter.ParameterWrapper(foundParameter, element);
      }
    }

    /// <summary>
    /// Raised on every add, remove or clear, because both derived properties read the category
    /// collection.
    /// </summary>
    private void CategoriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.OnPropertyChanged("IsEnabledParametersList");
      this.OnPropertyChanged("CategoriesString");
    }

    private void EqualityParametersOnCollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs e)
    {
      this.OnPropertyChanged("EqualityParametersString");
    }

    /// <summary>
    /// Makes up to ten attempts, 10 ms apart, because setting the clipboard throws while another
    /// process holds it open; after ten failures nothing is copied and no error is raised.
    /// </summary>
    private void CopyToClipboard(string str)
    {
      for (int index = 0; index < 10; ++index)
      {
        try
        {
          Clipboard.SetText(str);
          break;
        }
        catch
        {
          Thread.Sleep(10);
        }
      }
    }

    /// <summary>
    /// Returns an empty string after ten failed reads; the string-representation parsers reject
    /// that with a UserException.
    /// </summary>
    private string GetFromClipboard()
    {
      for (int index = 0; index < 10; ++index)
      {
        try
        {
          return Clipboard.GetText();
        }
        catch
        {
          Thread.Sleep(10);
        }
      }
      return string.Empty;
    }

    /// <summary>
    /// Wraps either a real Revit parameter or one of the reserved identifiers ID, TypeID, Group and
    /// Assembly (IsSpecific true, Parameter null). Element is the element the lookup ran on, either
    /// the instance or its type, and the specific checks read ids, groups and assemblies from it.
    /// </summary>
    private class ParameterWrapper
    {
      public ParameterWrapper(string name, Element element)
      {
        this.Name = name;
        this.Element = element;
        this.IsSpecific = true;
      }

      public ParameterWrapper(Parameter parameter, Element element)
      {
        this.Name = parameter.Definition.Name;
        this.Parameter = parameter;
        this.Element = element;
        this.IsSpecific = false;
      }

      public string Name { get; }

      public Parameter Parameter { get; }

      public bool IsSpecific { get; }

      public Element Element { get; }
    }
  }
}
