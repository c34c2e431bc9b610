namespace RenbeRia.Utils
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Lists of categories to choose from
    /// </summary>
    public class RevitBuiltInCategoryFactory
    {
        private static readonly BuiltInCategory[] HostObjectCategories =
        {
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Roofs,
            BuiltInCategory.OST_Ceilings,
            BuiltInCategory.OST_StructuralFoundation
        };

        /// <summary>
        /// Categories of the elements that host others (walls, floors, roofs, ceilings, foundations)
        /// </summary>
        public List<RevitBuiltInCategory> GetHostObjectsRevitBuiltInCategories() =>
            HostObjectCategories.Select(c => new RevitBuiltInCategory(c)).ToList();

        /// <summary>
        /// The built-in categories of the active document of the chosen kinds
        /// </summary>
        /// <param name="onlyAllowBoundParameters">Only categories that project parameters can be bound to</param>
        /// <param name="model">Model categories</param>
        /// <param name="analyticModel">Analytical model categories</param>
        /// <param name="annotation">Annotation categories</param>
        /// <param name="lines">The lines category</param>
        public List<RevitBuiltInCategory> GetRevitBuiltInCategories(
            bool onlyAllowBoundParameters, bool model, bool analyticModel, bool annotation, bool lines)
        {
            return ModPlus.UiApplication.ActiveUIDocument.Document.Settings.Categories
                .OfType<Category>()
                .Where(c => c.Id.IsNegative() && (!onlyAllowBoundParameters || c.AllowsBoundParameters))
                .Where(c => c.Id.Is(BuiltInCategory.OST_Lines)
                    ? lines
                    : (model && c.CategoryType == CategoryType.Model) ||
                      (analyticModel && c.CategoryType == CategoryType.AnalyticalModel) ||
                      (annotation && c.CategoryType == CategoryType.Annotation))
                .Select(c => new RevitBuiltInCategory(c.Id.ToBuiltInCategory()))
                .ToList();
        }
    }
}
