// Stand-in for the host's API (Autodesk.Revit.DB): ids, elements and parameters, written from this project's
// callers so its logic runs on elements a test builds. It is not the host's API. Setters the host does not have
// (Category, GroupId, ...), DependsOnId and TypeId are the stand-in's own, for building test elements.
namespace Autodesk.Revit.DB
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Identifier of an element, a built-in category or a built-in parameter.</summary>
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) => IntegerValue = id;

        public ElementId(BuiltInCategory category) => IntegerValue = (int)category;

        public ElementId(BuiltInParameter parameter) => IntegerValue = (int)parameter;

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public int IntegerValue { get; }

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);

        public bool Equals(ElementId other) => other is not null && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();
    }

    /// <summary>An element of a document. <see cref="Document.Add{T}"/> gives it its id.</summary>
    public class Element
    {
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

        public Document Document { get; internal set; }

        public virtual string Name { get; set; } = string.Empty;

        public Category Category { get; set; }

        public ParameterSet Parameters { get; } = new ParameterSet();

        public ElementId GroupId { get; set; } = ElementId.InvalidElementId;

        public ElementId AssemblyInstanceId { get; set; } = ElementId.InvalidElementId;

        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The stand-in's own: the element whose dependent this one is.</summary>
        public ElementId DependsOnId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The stand-in's own: geometry returned by get_Geometry.</summary>
        public List<GeometryObject> Geometry { get; } = new List<GeometryObject>();

        /// <summary>The stand-in's own: the id of the element's type, returned by GetTypeId.</summary>
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetTypeId() => TypeId;

        public Parameter LookupParameter(string name) => Parameters.FirstOrDefault(p => p.Definition?.Name == name);

        /// <summary>
        /// The options are ignored, so every call returns a copy of the Geometry list, while the
        /// host uses the options' view, ComputeReferences and IncludeNonVisibleObjects to choose
        /// what geometry it returns.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => new GeometryElement(Geometry);

        public ICollection<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.Elements.Where(e => e.DependsOnId == Id && (filter == null || filter.Passes(e))).Select(e => e.Id).ToList();
    }

    public class ElementType : Element
    {
    }

    /// <summary>Parameters of an element.</summary>
    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items = new List<Parameter>();

        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Definition
    {
        public string Name { get; protected set; }
    }

    public class InternalDefinition : Definition
    {
        public InternalDefinition(string name, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
        {
            Name = name;
            BuiltInParameter = builtInParameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>A parameter holds one value of its storage type.</summary>
    public class Parameter
    {
        private static int _nextId = 1000000;
        private object _value;

        /// <summary>A built-in parameter (the stand-in's own constructor).</summary>
        public Parameter(BuiltInParameter builtInParameter, string name, StorageType storageType)
        {
            Definition = new InternalDefinition(name, builtInParameter);
            Id = new ElementId(builtInParameter);
            StorageType = storageType;
        }

        /// <summary>A project or shared parameter (the stand-in's own constructor).</summary>
        public Parameter(string name, StorageType storageType, Guid? sharedGuid = null)
        {
            Definition = new InternalDefinition(name);
            Id = new ElementId(_nextId++);
            StorageType = storageType;
            IsShared = sharedGuid.HasValue;
            GUID = sharedGuid ?? Guid.Empty;
        }

        public Definition Definition { get; }

        public ElementId Id { get; }

        public bool IsShared { get; }

        public Guid GUID { get; }

        public StorageType StorageType { get; }

        public Element Element { get; internal set; }

        public DisplayUnitType DisplayUnitType { get; set; } = DisplayUnitType.DUT_GENERAL;

        public bool HasValue => _value != null;

        public double AsDouble() => _value is double d ? d : 0;

        public int AsInteger() => _value is int i ? i : 0;

        public string AsString() => StorageType == StorageType.String ? (string)_value : null;

        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;

        /// <summary>The value as the user sees it: a number in display units, or the name of the element an id points at.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    return HasValue ? UnitUtils.ConvertFromInternalUnits(AsDouble(), DisplayUnitType).ToString(System.Globalization.CultureInfo.CurrentCulture) : null;
                case StorageType.Integer:
                    return HasValue ? AsInteger().ToString() : null;
                case StorageType.String:
                    return AsString();
                case StorageType.ElementId:
                    return HasValue ? Element?.Document?.GetElement(AsElementId())?.Name : null;
                default:
                    return null;
            }
        }

        public bool Set(double value) => SetValue(StorageType.Double, value);

        public bool Set(int value) => SetValue(StorageType.Integer, value);

        public bool Set(string value) => SetValue(StorageType.String, value);

        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        private bool SetValue(StorageType storageType, object value)
        {
            if (storageType != StorageType)
                throw new InvalidOperationException("The parameter's storage type is " + StorageType);
            _value = value;
            return true;
        }
    }

    public static class UnitUtils
    {
        /// <summary>Converts a value from internal units (feet) to the given display unit.</summary>
        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit)
        {
            // Only millimetres and metres are converted, so 2 feet gives 609.6 in millimetres and
            // 0.6096 in metres; any other unit, such as inches or degrees, comes back unchanged,
            // unlike the host, which converts every display unit.
            switch (displayUnit)
            {
                case DisplayUnitType.DUT_MILLIMETERS:
                    return value * 304.8;
                case DisplayUnitType.DUT_METERS:
                    return value * 0.3048;
                default:
                    return value;
            }
        }
    }

    /// <summary>A category of elements; a document has one per built-in category.</summary>
    public class Category
    {
        internal Category(BuiltInCategory builtInCategory)
        {
            Id = new ElementId(builtInCategory);
            // The name is the enum name without its OST_ prefix, so OST_Dimensions gives
            // Dimensions, while the host gives the category's localised display name.
            Name = builtInCategory.ToString().Replace("OST_", string.Empty);
            switch (builtInCategory)
            {
                case BuiltInCategory.OST_Dimensions:
                case BuiltInCategory.OST_TextNotes:
                case BuiltInCategory.OST_Grids:
                case BuiltInCategory.OST_Levels:
                case BuiltInCategory.OST_Viewers:
                    CategoryType = CategoryType.Annotation;
                    break;
                case BuiltInCategory.OST_BeamAnalytical:
                    CategoryType = CategoryType.AnalyticalModel;
                    break;
                case BuiltInCategory.OST_Views:
                    CategoryType = CategoryType.Internal;
                    break;
                default:
                    CategoryType = CategoryType.Model;
                    break;
            }

            AllowsBoundParameters = CategoryType == CategoryType.Model || CategoryType == CategoryType.Annotation;
        }

        public ElementId Id { get; }

        public string Name { get; set; }

        public CategoryType CategoryType { get; }

        public bool AllowsBoundParameters { get; }

        public static Category GetCategory(Document document, BuiltInCategory builtInCategory) => document.Settings.Categories.Get(builtInCategory);
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    /// <summary>The document's categories, one per built-in category.</summary>
    public class Categories : IEnumerable<Category>
    {
        private readonly Dictionary<BuiltInCategory, Category> _items = new Dictionary<BuiltInCategory, Category>();

        internal Category Get(BuiltInCategory builtInCategory)
        {
            if (builtInCategory == BuiltInCategory.INVALID || !Enum.IsDefined(typeof(BuiltInCategory), builtInCategory))
                return null;
            if (!_items.TryGetValue(builtInCategory, out var category))
                _items[builtInCategory] = category = new Category(builtInCategory);
            return category;
        }

        /// <summary>
        /// Enumeration yields a category for every defined built-in category and creates any that
        /// has not been asked for yet, whereas a host document holds only the categories it has.
        /// </summary>
        public IEnumerator<Category> GetEnumerator() =>
            Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>().Select(Get).Where(c => c != null).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
