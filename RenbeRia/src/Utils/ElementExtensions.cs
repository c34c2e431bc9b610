namespace RenbeRia.Utils
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;
    using Autodesk.Revit.DB;
    using mprColorizer.Enums;
    using Color = System.Windows.Media.Color;

    /// <summary>Расширения для работы с элементами Revit</summary>
    public static class ElementExtensions
    {
        private static readonly Dictionary<int, ElementId> _patternForColorize;

        static ElementExtensions()
        {
            _patternForColorize = new Dictionary<int, ElementId>();
        }

        /// <summary>Приводимость элемента к указанному типу</summary>
        /// <typeparam name="T">Тип, в котором проверяется наш класс</typeparam>
        /// <param name="element">Элемент</param>
        public static bool Is<T>(this Element element) => element is T;

        /// <summary>Совпадает ли категория элемента с указанной категорией BuiltInCategory</summary>
        public static bool Is(this Element element, BuiltInCategory builtInCategory)
        {
            // Elements without a category never match.
            return element.Category != null && element.Category.Is(builtInCategory);
        }

        /// <summary>The element's category is one of the given categories</summary>
        public static bool IsAnyOf(this Element element, IEnumerable<BuiltInCategory> builtInCategories)
        {
            return builtInCategories.Any(element.Is);
        }

        /// <summary>Совпадает ли категория элемента с указанной категорией BuiltInCategory</summary>
        public static bool Is(this Category category, BuiltInCategory builtInCategory)
        {
            if (category == null)
                return false;
            return category.Id.Is(builtInCategory);
        }

        /// <summary>Совпадает ли элемент c указанной категорией BuiltInCategory</summary>
        public static bool Is(this ElementId elementId, BuiltInCategory builtInCategory)
        {
            // Built-in category ids are negative, so walls match -2000011. Any id with the same
            // integer value also matches, category or not.
            return elementId.IntegerValue == (int)builtInCategory;
        }

        /// <summary>Совпадает ли идентификатор c указанным идентификаторм</summary>
        public static bool Is(this ElementId elementId, int id)
        {
            return elementId.IntegerValue == id;
        }

        /// <summary>Совпадает ли идентификатор c указанным идентификаторм</summary>
        public static bool Is(this ElementId elementId, long id)
        {
            // The int value is widened to long before comparing.
            return elementId.IntegerValue == id;
        }

        /// <summary>Элемент соответствует указанной категории и приводим к указанному типу</summary>
        public static bool Is<T>(this Element element, BuiltInCategory builtInCategory) => element.Is<T>() && element.Is(builtInCategory);

        /// <summary>Совпадает ли идентификатор элемента с указанным идентификатором</summary>
        /// <param name="element">Элемент</param>
        /// <param name="elementId">Идентификатор</param>
        public static bool Is(this Element element, ElementId elementId)
        {
            // A null id returns false. The element itself must not be null.
            return elementId != null && elementId.Equals(element.Id);
        }

        /// <summary>Преобразует ElementId в BuiltInCategory с помощью простого приведения (int)BuiltInCategory</summary>
        /// <param name="elementId">ElementId</param>
        /// <returns>BuiltInCategory</returns>
        public static BuiltInCategory ToBuiltInCategory(this ElementId elementId)
        {
            // No check is made; a non-category id yields an enum value that names no category.
            return (BuiltInCategory)elementId.IntegerValue;
        }

        /// <summary>IntegerValue > 0</summary>
        public static bool IsPositive(this ElementId elementId)
        {
            // Zero is neither positive nor negative. Built-in categories and parameters have
            // negative ids.
            return elementId.IntegerValue > 0;
        }

        /// <summary>IntegerValue &lt; 0</summary>
        public static bool IsNegative(this ElementId elementId)
        {
            return elementId.IntegerValue < 0;
        }

        /// <summary>Converts System.Windows.Media.Color to Autodesk.Revit.DB.Color.</summary>
        /// <param name="color">System.Windows.Media.Color</param>
        public static Autodesk.Revit.DB.Color ToRevitColor(this Color color) => new Autodesk.Revit.DB.Color(color.R, color.G, color.B);

        /// <summary>Converts Autodesk.Revit.DB.Color to System.Windows.Media.Color.</summary>
        /// <param name="color">Autodesk.Revit.DB.Color</param>
        public static Color ToMediaColor(this Autodesk.Revit.DB.Color color) => Color.FromRgb(color.Red, color.Green, color.Blue);

        /// <summary>Сброс раскраски</summary>
        public static void ColorizeReset(this Element element)
        {
            // Requires an open document with an active graphical view.
            element.ColorizeReset(ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView);
        }

        /// <summary>Сброс раскраски</summary>
        /// <param name="element">Элемент</param>
        /// <param name="view">Вид</param>
        public static void ColorizeReset(this Element element, View view)
        {
            // A fresh settings object clears every override on the element in this view, not only
            // the colours. Changing view overrides needs an open transaction.
            view.SetElementOverrides(element.Id, new OverrideGraphicSettings());
        }

        /// <summary>Раскраска элемента в текущем виде</summary>
        /// <param name="element">Элемент для покраски</param>
        /// <param name="colorizeZone">Зона покраски</param>
        /// <param name="color">Цвет покраски</param>
        public static void Colorize(this Element element, ColorizeZone colorizeZone, Autodesk.Revit.DB.Color color)
        {
            // Requires an open document with an active graphical view.
            element.Colorize(ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView, colorizeZone, color);
        }

        /// <summary>Раскраска элемента на указанном виде</summary>
        /// <param name="element">Элемент для покраски</param>
        /// <param name="view">Вид</param>
        /// <param name="colorizeZone">Зона покраски</param>
        /// <param name="color">Цвет покраски</param>
        public static void Colorize(this Element element, View view, ColorizeZone colorizeZone, Autodesk.Revit.DB.Color color)
        {
            // Reads the current overrides first so that only colour and pattern fields change and
            // any other overrides on the element in this view survive.
            OverrideGraphicSettings ogs = view.GetElementOverrides(element.Id);
            ogs.Colorize(element.Document, colorizeZone, color);
            view.SetElementOverrides(element.Id, ogs);
        }

        /// <summary>Раскраска OverrideGraphicSettings</summary>
        /// <param name="overrideGraphicSettings">Элемент для покраски</param>
        /// <param name="doc">Ревит документ</param>
        /// <param name="colorizeZone">Зона покраски</param>
        /// <param name="color">Цвет покраски</param>
        public static void Colorize(this OverrideGraphicSettings overrideGraphicSettings, Document doc, ColorizeZone colorizeZone, Autodesk.Revit.DB.Color color)
        {
            // The cache is keyed by the document's hash code and never cleared, so the pattern id
            // is looked up once per document for the process lifetime and reused afterwards.
            int id = doc.GetHashCode();
            if (!_patternForColorize.TryGetValue(id, out var solidPattern))
            {
                // Takes the first solid fill pattern element; a document without one yields a null
                // id, and that null is cached as well.
                solidPattern = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement)).OfType<FillPatternElement>().FirstOrDefault(p => p.GetFillPattern().IsSolidFill)?.Id;
                _patternForColorize.Add(id, solidPattern);
            }

            // All combines Faces and Edges. Any other zone value leaves the settings unchanged.
            if (colorizeZone == ColorizeZone.All)
            {
                overrideGraphicSettings.SetSurfaceForegroundPatternColor(color);
                overrideGraphicSettings.SetSurfaceForegroundPatternId(solidPattern);
                overrideGraphicSettings.SetCutForegroundPatternColor(color);
                overrideGraphicSettings.SetCutForegroundPatternId(solidPattern);
                overrideGraphicSettings.SetCutLineColor(color);
                overrideGraphicSettings.SetProjectionLineColor(color);
            }
            else if (colorizeZone == ColorizeZone.Edges)
            {
                overrideGraphicSettings.SetCutLineColor(color);
                overrideGraphicSettings.SetProjectionLineColor(color);
            }
            else if (colorizeZone == ColorizeZone.Faces)
            {
                overrideGraphicSettings.SetSurfaceForegroundPatternColor(color);
                overrideGraphicSettings.SetSurfaceForegroundPatternId(solidPattern);
                overrideGraphicSettings.SetCutForegroundPatternColor(color);
                overrideGraphicSettings.SetCutForegroundPatternId(solidPattern);
            }
        }
    }
}
