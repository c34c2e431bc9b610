namespace RenbeRia.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;

    /// <summary>
    /// Finds the bar shapes of a document that are of a named kind
    /// </summary>
    public class RebarShapeSearchService
    {
        private readonly Document _document;

        /// <summary>
        /// Initializes a new instance of the <see cref="RebarShapeSearchService"/> class
        /// </summary>
        /// <param name="document">Document</param>
        public RebarShapeSearchService(Document document) => _document = document;

        /// <summary>
        /// The shapes of the kind, sorted by name: stirrups by their style, the other kinds by their number of
        /// segments
        /// </summary>
        public IEnumerable<RebarShape> GetRebarShapes(RebarNamedShape rebarNamedShape)
        {
            return new FilteredElementCollector(_document)
                .OfClass(typeof(RebarShape))
                .Cast<RebarShape>()
                .Where(s => rebarNamedShape == RebarNamedShape.Stirrup
                    ? s.RebarStyle == RebarStyle.StirrupTie
                    : s.RebarStyle == RebarStyle.Standard &&
                      s.GetRebarShapeDefinition() is RebarShapeDefinitionBySegments d &&
                      d.NumberOfSegments == (int)rebarNamedShape + 1)
                .OrderBy(s => s.Name);
        }
    }
}
