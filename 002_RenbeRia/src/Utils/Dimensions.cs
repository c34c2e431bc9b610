namespace RenbeRia.Utils;
#nullable enable

using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

public static class Dimensions {
    public static bool TryRemoveZeroes(Dimension dimension, out ReferenceArray referenceArray) {
        referenceArray = new ReferenceArray();
        Document doc = dimension.Document;
        if (dimension.Segments.IsEmpty) return false;

        bool needToRemoveZero = false;
        for (int i = 0; i < dimension.NumberOfSegments; i++) {
            var dimensionSegment = dimension.Segments[i];
            // A segment counts as zero when its value is below 0.0001 in either direction. A null
            // Value is never treated as zero.
            if (dimensionSegment.Value != null && System.Math.Abs((double)dimensionSegment.Value) < 0.0001) {
                needToRemoveZero = true;
                break;
            }
        }

        if (!needToRemoveZero) return false;
        int segmentIndex = 0;
        while (segmentIndex < dimension.NumberOfSegments) {
            var dimensionSegment = dimension.Segments[segmentIndex];
            if (dimensionSegment.Value != null && System.Math.Abs((double)dimensionSegment.Value) < 0.0001) {
                // skip
            } else {
                // Segment i spans references i and i+1, so the first kept segment adds both ends
                // and each later one adds only its far end. Example: with segments 5, 0, 3 over
                // references A, B, C, D, the result is A, B, D.
                if (referenceArray.IsEmpty) referenceArray.Append(FixReference(dimension.References[segmentIndex], doc));
                referenceArray.Append(FixReference(dimension.References[segmentIndex + 1], doc));
            }

            segmentIndex++;
        }

        // True only if at least one reference was dropped. If every segment is zero, the array
        // stays empty and this still returns true.
        return referenceArray.Size < dimension.References.Size;
    }

    public static Reference FixReference(this Reference reference, Document doc) {
        var referencedElement = doc.GetElement(reference);
        switch (referencedElement) {
            case Grid grid:
                return new Reference(grid);
            case Level level:
                return new Reference(level);
            case MEPCurve mepCurve:
                string repr = reference.ConvertToStableRepresentation(doc);
                if (repr.Contains("LINEAR")) {
                    // When the stable representation ends in "/n", that number is used as the end
                    // index of the pipe or duct line. If no end reference is found, the original
                    // reference is returned unchanged.
                    if (repr.Contains("/") && int.TryParse(repr.Split('/').Last(), out int index)) {
                        var newReference = GetMepCurveEndReference(referencedElement, index);
                        return newReference ?? reference;
                    }

                    // Every ":0" in the representation is stripped before it is parsed back into a
                    // reference.
                    repr = repr.Replace(":0", string.Empty);
                }

                return Reference.ParseFromStableRepresentation(doc, repr);
        }

        return reference;
    }

    private static Reference? GetMepCurveEndReference(Element mepCurve, int endIndex) {
        var doc = mepCurve.Document;
        ElementId? categoryId = null;
        if (mepCurve is Pipe) {
            categoryId = new ElementId(BuiltInCategory.OST_PipeCurves);
        }
        else if (mepCurve is Duct) {
            categoryId = new ElementId(BuiltInCategory.OST_DuctCurves);
        }

        if (categoryId == null) return null;

        // Only the first line whose graphics style belongs to the pipe or duct curve category is
        // used. The geometry is taken in the active view, with non-visible objects included.
        var line = GetCurveLines(mepCurve, doc.ActiveView)
            .FirstOrDefault(line => IsCurveOfCategory(doc, line, categoryId));
        return line?.GetEndPointReference(endIndex);
    }

    private static System.Collections.Generic.IEnumerable<Line> GetCurveLines(Element element, View view) {
        Options opt = new Options {
            View = view,
            ComputeReferences = true,
            IncludeNonVisibleObjects = true
        };

        return element.get_Geometry(opt).OfType<Line>();
    }

    private static bool IsCurveOfCategory(Document doc, GeometryObject line, ElementId curvesCategoryId) {
        // Geometry without a graphics style can never match a category.
        if (line.GraphicsStyleId == ElementId.InvalidElementId) return false;
        var gs = (GraphicsStyle)doc.GetElement(line.GraphicsStyleId);
        return gs.GraphicsStyleCategory?.Id == curvesCategoryId ;
    }
}
