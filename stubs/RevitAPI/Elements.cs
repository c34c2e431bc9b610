// Stand-in for the host's API (Autodesk.Revit.DB): kinds of elements, views and graphic overrides, written from
// this project's callers. It is not the host's API. Settable links (Host, SuperComponent, Beams, ...) are the
// stand-in's own, for building test elements; members are found from the document where the host would.
namespace Autodesk.Revit.DB
{
    using System.Collections.Generic;
    using System.Linq;

    public class View : Element
    {
        private readonly Dictionary<int, OverrideGraphicSettings> _overrides = new Dictionary<int, OverrideGraphicSettings>();

        public virtual ViewType ViewType { get; set; } = ViewType.FloorPlan;

        public SketchPlane SketchPlane { get; set; }

        /// <summary>The host draws the work plane in the view; the stand-in draws nothing.</summary>
        public void ShowActiveWorkPlane()
        {
        }

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) =>
            _overrides.TryGetValue(elementId.IntegerValue, out var o) ? new OverrideGraphicSettings(o) : new OverrideGraphicSettings();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            if (!Document.IsModifiable)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
            _overrides[elementId.IntegerValue] = new OverrideGraphicSettings(overrideGraphicSettings);
        }
    }

    public class View3D : View
    {
        public override ViewType ViewType { get; set; } = ViewType.ThreeD;
    }

    public class ViewSheet : View
    {
        public override ViewType ViewType { get; set; } = ViewType.DrawingSheet;
    }

    public class Viewport : Element
    {
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;

        public ElementId SheetId => OwnerViewId;
    }

    public class ScheduleSheetInstance : Element
    {
        public ElementId ScheduleId { get; set; } = ElementId.InvalidElementId;
    }

    /// <summary>Graphic overrides of an element in a view.</summary>
    public class OverrideGraphicSettings
    {
        public OverrideGraphicSettings()
        {
        }

        internal OverrideGraphicSettings(OverrideGraphicSettings other) => (SurfaceForegroundPatternColor, SurfaceForegroundPatternId,
            CutForegroundPatternColor, CutForegroundPatternId, CutLineColor, ProjectionLineColor) = (other.SurfaceForegroundPatternColor,
            other.SurfaceForegroundPatternId, other.CutForegroundPatternColor, other.CutForegroundPatternId, other.CutLineColor, other.ProjectionLineColor);

        public Color SurfaceForegroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public Color CutForegroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public ElementId CutForegroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public Color CutLineColor { get; private set; } = Color.InvalidColorValue;

        public Color ProjectionLineColor { get; private set; } = Color.InvalidColorValue;

        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) => Set(() => SurfaceForegroundPatternColor = color);

        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) => Set(() => SurfaceForegroundPatternId = id);

        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) => Set(() => CutForegroundPatternColor = color);

        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) => Set(() => CutForegroundPatternId = id);

        public OverrideGraphicSettings SetCutLineColor(Color color) => Set(() => CutLineColor = color);

        public OverrideGraphicSettings SetProjectionLineColor(Color color) => Set(() => ProjectionLineColor = color);

        private OverrideGraphicSettings Set(System.Action set)
        {
            set();
            return this;
        }
    }

    public class FillPatternElement : Element
    {
        /// <summary>The stand-in's own: the pattern the element holds.</summary>
        public FillPattern Pattern { get; set; } = new FillPattern();

        public FillPattern GetFillPattern() => Pattern;
    }

    public class FillPattern
    {
        /// <summary>Settable in the stand-in (the host derives it from the pattern's lines).</summary>
        public bool IsSolidFill { get; set; }
    }

    public class GraphicsStyle : Element
    {
        public Category GraphicsStyleCategory { get; set; }
    }

    /// <summary>Members are the elements whose GroupId is this group.</summary>
    public class Group : Element
    {
        public IList<ElementId> GetMemberIds() => Document.Elements.Where(e => e.GroupId == Id).Select(e => e.Id).ToList();
    }

    /// <summary>Members are the elements whose AssemblyInstanceId is this assembly.</summary>
    public class AssemblyInstance : Element
    {
        public ICollection<ElementId> GetMemberIds() => Document.Elements.Where(e => e.AssemblyInstanceId == Id).Select(e => e.Id).ToList();
    }

    public class BeamSystem : Element
    {
        /// <summary>The stand-in's own: the beams of the system.</summary>
        public List<ElementId> Beams { get; } = new List<ElementId>();

        public ICollection<ElementId> GetBeamIds() => Beams.ToList();
    }

    /// <summary>Sub-components are the instances whose SuperComponent is this one.</summary>
    public class FamilyInstance : Element
    {
        public Element Host { get; set; }

        public Reference HostFace { get; set; }

        public Element SuperComponent { get; set; }

        public ICollection<ElementId> GetSubComponentIds() =>
            Document.Elements.OfType<FamilyInstance>().Where(e => e.SuperComponent == this).Select(e => e.Id).ToList();
    }

    public class HostObject : Element
    {
    }

    public class Wall : HostObject
    {
        public ElementId StackedWallOwnerId { get; set; } = ElementId.InvalidElementId;

        public bool IsStackedWallMember => StackedWallOwnerId != ElementId.InvalidElementId;
    }

    public class Opening : Element
    {
        public Element Host { get; set; }
    }

    public class DividedSurface : Element
    {
        public Element Host { get; set; }
    }

    public class Grid : Element
    {
    }

    public class Level : Element
    {
        public Reference GetPlaneReference() => new Reference(this);
    }

    public class ReferencePlane : Element
    {
        /// <summary>The stand-in's own: the plane the element lies in.</summary>
        public Plane Plane { get; set; }

        public Plane GetPlane() => Plane;
    }

    /// <summary>A work plane made from a reference or a plane.</summary>
    public class SketchPlane : Element
    {
        public Reference Reference { get; private set; }

        public Plane Plane { get; private set; }

        public static SketchPlane Create(Document document, Reference reference) => Create(document, new SketchPlane { Reference = reference });

        public static SketchPlane Create(Document document, Plane plane) => Create(document, new SketchPlane { Plane = plane });

        private static SketchPlane Create(Document document, SketchPlane plane)
        {
            if (!document.IsModifiable)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
            return document.Add(plane);
        }
    }

    public class MEPCurve : Element
    {
    }

    public class Dimension : Element
    {
        public DimensionSegmentArray Segments { get; } = new DimensionSegmentArray();

        public int NumberOfSegments => Segments.Size;

        public ReferenceArray References { get; } = new ReferenceArray();
    }

    public class DimensionSegment
    {
        public DimensionSegment(double? value) => Value = value;

        public double? Value { get; }
    }

    public class DimensionSegmentArray
    {
        private readonly List<DimensionSegment> _items = new List<DimensionSegment>();

        public bool IsEmpty => _items.Count == 0;

        public int Size => _items.Count;

        public void Append(DimensionSegment segment) => _items.Add(segment);

        public DimensionSegment get_Item(int index) => _items[index];
    }

    public class ImportInstance : Element
    {
        public bool IsLinked { get; set; }
    }

    public class RevitLinkInstance : Element
    {
        /// <summary>The stand-in's own: the document the link shows (null when unloaded).</summary>
        public Document LinkDocument { get; set; }

        public Document GetLinkDocument() => LinkDocument;
    }

    /// <summary>A type of linked or imported file that can be reloaded.</summary>
    public abstract class LinkedFileType : ElementType
    {
        public bool Loaded { get; set; } = true;

        /// <summary>As in the host, only in its API context.</summary>
        public void Reload()
        {
            if (!ApplicationServices.Application.InApiContext)
                throw new System.InvalidOperationException("Reload is called outside the API context.");
            // Only the flag is set; no file is read again, as it would be in the host.
            Loaded = true;
        }
    }

    public class RevitLinkType : LinkedFileType
    {
        public static bool IsLoaded(Document document, ElementId typeId) => document.GetElement(typeId) is RevitLinkType t && t.Loaded;
    }

    public class CADLinkType : LinkedFileType
    {
    }

    public class ImageType : LinkedFileType
    {
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) => (Red, Green, Blue, IsValid) = (red, green, blue, true);

        private Color() => IsValid = false;

        public static Color InvalidColorValue { get; } = new Color();

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        public bool IsValid { get; }
    }

    /// <summary>The application's display colours.</summary>
    public class ColorOptions
    {
        /// <summary>
        /// One instance is shared by every caller in the process, and its colours start at the
        /// fixed values below rather than at the user's display options, which the host reads.
        /// </summary>
        private static readonly ColorOptions Current = new ColorOptions();

        public Color BackgroundColor { get; set; } = new Color(255, 255, 255);

        public Color SelectionColor { get; set; } = new Color(0, 59, 189);

        public bool SelectionSemitransparent { get; set; } = true;

        public Color PreselectionColor { get; set; } = new Color(0, 59, 189);

        public Color AlertColor { get; set; } = new Color(255, 128, 0);

        public Color CalculatingColor { get; set; } = new Color(0, 255, 255);

        public Color EditingColor { get; set; } = new Color(128, 255, 64);

        public static ColorOptions GetColorOptions() => Current;
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ModificationOutsideTransactionException : System.InvalidOperationException
    {
        public ModificationOutsideTransactionException()
            : base("The document is modified outside a transaction.")
        {
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve
    {
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve
    {
    }
}
