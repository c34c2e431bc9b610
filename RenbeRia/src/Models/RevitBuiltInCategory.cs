/*
 * Wraps a Revit BuiltInCategory with selection and visibility flags. Setting the enum fills its
 * name and a display name looked up in the active document. The stored BuiltInCategory string is
 * parsed on load, and the raw text is kept when it names no known value.
 */
using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using LanleTroAPI.Abstractions;
using LanleTroAPI.Mvvm;
using Autodesk.Revit.DB;

namespace RenbeRia.Models
{
    public class RevitBuiltInCategory : ObservableObject, ICloneable<RevitBuiltInCategory>
    {
        private bool _isSelected;
        private BuiltInCategory _sourceBuiltInCategory;
        private string _loadedBuiltInCategory;
        private bool _isVisible = true;

        public RevitBuiltInCategory()
        {
        }

        public RevitBuiltInCategory(BuiltInCategory builtInCategory)
            : this()
        {
            SourceBuiltInCategory = builtInCategory;
        }

        [XmlIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public BuiltInCategory SourceBuiltInCategory
        {
            get => _sourceBuiltInCategory;
            set
            {
                if (_sourceBuiltInCategory == value)
                    return;
                _sourceBuiltInCategory = value;
                BuiltInCategoryName = value.ToString();

                // The lookup needs an active document and can throw; any failure leaves
                // DisplayName empty instead of stopping the set.
                try
                {
                    DisplayName = GetDisplayName(value);
                }
                catch
                {
                    DisplayName = string.Empty;
                }

                // A valid category clears the loaded text so the getter reports the enum name;
                // INVALID keeps it, which is how an unrecognized stored string is preserved.
                if (value != Autodesk.Revit.DB.BuiltInCategory.INVALID)
                    _loadedBuiltInCategory = string.Empty; // очищаем поле для перезаписи
            }
        }

        public string BuiltInCategory
        {
            get
            {
                // Example: loaded text "OST_Foo" fails to parse, sets INVALID and stays, so
                // "OST_Foo" is returned here.
                if (string.IsNullOrEmpty(_loadedBuiltInCategory))
                    return SourceBuiltInCategory.ToString();
                return _loadedBuiltInCategory;
            }

            set
            {
                _loadedBuiltInCategory = value;
                // The parse is case-sensitive, so text that differs only in case maps to INVALID.
                SourceBuiltInCategory = Enum.TryParse(value, out BuiltInCategory parsedCategory)
                    ? parsedCategory
                    : Autodesk.Revit.DB.BuiltInCategory.INVALID;
            }
        }

        [XmlIgnore]
        public string BuiltInCategoryName { get; set; }

        [XmlIgnore]
        public string DisplayName { get; private set; }

        private string GetDisplayName(BuiltInCategory builtInCategory)
        {
            return Category.GetCategory(ModPlus.UiApplication.ActiveUIDocument.Document, builtInCategory).Name;
        }

        /// <summary>
        /// The clone copies selection and category, with the text an unknown category was read from.
        /// IsVisible is not copied and starts as true.
        /// </summary>
        public RevitBuiltInCategory Clone()
        {
            // The initializer runs in order, so the loaded text is assigned last and survives the
            // clearing done by the constructor's setter call; the repeated SourceBuiltInCategory
            // assignment returns early.
            return new RevitBuiltInCategory(SourceBuiltInCategory)
            {
                _isSelected = _isSelected,
                SourceBuiltInCategory = SourceBuiltInCategory,
                _loadedBuiltInCategory = _loadedBuiltInCategory
            };
        }

        public XElement GetAsXElement()
        {
            // <RevitBuiltInCategory>
            var element = new XElement("RevitBuiltInCategory");
            // Only the enum name is written, so a category read from unrecognized text is written
            // as INVALID.
            element.SetElementValue("SourceBuiltInCategory", SourceBuiltInCategory.ToString());
            return element;
        }
    }
}
