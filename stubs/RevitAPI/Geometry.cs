// Stand-in for the host's API (Autodesk.Revit.DB): the geometry this project's callers use. It is not the host's API.
namespace Autodesk.Revit.DB
{
    using System.Collections;
    using System.Collections.Generic;

    public class XYZ
    {
        public XYZ(double x, double y, double z) => (X, Y, Z) = (x, y, z);

        public static XYZ Zero { get; } = new XYZ(0, 0, 0);

        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }

    public class Plane
    {
        private Plane(XYZ normal, XYZ origin) => (Normal, Origin) = (normal, origin);

        public XYZ Normal { get; }

        public XYZ Origin { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);
    }

    public class Options
    {
        public View View { get; set; }

        public bool ComputeReferences { get; set; }

        public bool IncludeNonVisibleObjects { get; set; }
    }

    public abstract class GeometryObject
    {
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
    }

    public class GeometryElement : IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _items;

        internal GeometryElement(IEnumerable<GeometryObject> items) => _items = new List<GeometryObject>(items);

        public IEnumerator<GeometryObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Curve : GeometryObject
    {
        /// <summary>The stand-in's own: the references to the curve's ends (index 0 and 1).</summary>
        public Reference[] EndPointReferences { get; } = new Reference[2];

        public Reference GetEndPointReference(int index) => index >= 0 && index < 2 ? EndPointReferences[index] : null;
    }

    public class Line : Curve
    {
        private Line(XYZ start, XYZ end) => (Start, End) = (start, end);

        public XYZ Start { get; }

        public XYZ End { get; }

        public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);
    }

    public abstract class Face : GeometryObject
    {
    }

    public class PlanarFace : Face
    {
        public PlanarFace(XYZ faceNormal, XYZ origin) => (FaceNormal, Origin) = (faceNormal, origin);

        public XYZ FaceNormal { get; }

        public XYZ Origin { get; }
    }

    public class Solid : GeometryObject
    {
        public Solid(double volume) => Volume = volume;

        public double Volume { get; }
    }
}
