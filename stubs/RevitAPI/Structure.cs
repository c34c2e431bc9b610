// Stand-in for the host's API (Autodesk.Revit.DB.Structure): reinforcement elements and types, written from this
// project's callers. It is not the host's API. HostId, SystemId and the shape's segment count are settable here to
// build test elements; what a host holds is found from the document.
namespace Autodesk.Revit.DB.Structure
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>The stand-in's own base of reinforcement placed in a host element.</summary>
    public abstract class HostedReinforcement : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetHostId() => HostId;
    }

    public class Rebar : HostedReinforcement
    {
    }

    public class RebarContainer : HostedReinforcement
    {
    }

    public class FabricArea : HostedReinforcement
    {
    }

    public class FabricSheet : HostedReinforcement
    {
    }

    /// <summary>Its bars are the RebarInSystem elements whose SystemId is this system.</summary>
    public class AreaReinforcement : HostedReinforcement
    {
        public IList<ElementId> GetRebarInSystemIds() => RebarInSystem.Of(this);
    }

    public class PathReinforcement : HostedReinforcement
    {
        public IList<ElementId> GetRebarInSystemIds() => RebarInSystem.Of(this);
    }

    public class RebarInSystem : Element
    {
        public ElementId SystemId { get; set; } = ElementId.InvalidElementId;

        internal static IList<ElementId> Of(Element system) =>
            new FilteredElementCollector(system.Document).OfClass(typeof(RebarInSystem)).Cast<RebarInSystem>()
                .Where(r => r.SystemId == system.Id).Select(r => r.Id).ToList();
    }

    /// <summary>The reinforcement a host element holds.</summary>
    public class RebarHostData
    {
        private readonly Element _host;

        private RebarHostData(Element host) => _host = host;

        /// <summary>Null for elements that cannot host reinforcement (reinforcement itself and types).</summary>
        public static RebarHostData GetRebarHostData(Element element) =>
            element is HostedReinforcement || element is RebarInSystem || element is ElementType || element.Document == null
                ? null
                : new RebarHostData(element);

        public IList<AreaReinforcement> GetAreaReinforcementsInHost() => InHost<AreaReinforcement>();

        public IList<PathReinforcement> GetPathReinforcementsInHost() => InHost<PathReinforcement>();

        public IList<FabricArea> GetFabricAreasInHost() => InHost<FabricArea>();

        public IList<FabricSheet> GetFabricSheetsInHost() => InHost<FabricSheet>();

        public IList<RebarContainer> GetRebarContainersInHost() => InHost<RebarContainer>();

        public IList<Rebar> GetRebarsInHost() => InHost<Rebar>();

        private IList<T> InHost<T>()
            where T : HostedReinforcement =>
            new FilteredElementCollector(_host.Document).OfClass(typeof(T)).Cast<T>().Where(r => r.GetHostId() == _host.Id).ToList();
    }

    public enum RebarDeformationType
    {
        Deformed,
        Plain,
    }

    public enum RebarStyle
    {
        Standard,
        StirrupTie,
    }

    public class RebarBarType : ElementType
    {
        /// <summary>Bar diameter in feet.</summary>
        public double BarDiameter { get; set; }

        public RebarDeformationType DeformationType { get; set; }

        public static RebarBarType Create(Document document)
        {
            if (!document.IsModifiable)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
            return document.Add(new RebarBarType());
        }
    }

    public class RebarHookType : ElementType
    {
    }

    public class RebarShape : ElementType
    {
        public RebarStyle RebarStyle { get; set; }

        /// <summary>The stand-in's own: how many straight segments the shape has.</summary>
        public int NumberOfSegments { get; set; } = 1;

        public RebarShapeDefinition GetRebarShapeDefinition() => new RebarShapeDefinitionBySegments(NumberOfSegments);
    }

    public abstract class RebarShapeDefinition
    {
    }

    public class RebarShapeDefinitionBySegments : RebarShapeDefinition
    {
        internal RebarShapeDefinitionBySegments(int numberOfSegments) => NumberOfSegments = numberOfSegments;

        public int NumberOfSegments { get; }
    }
}
