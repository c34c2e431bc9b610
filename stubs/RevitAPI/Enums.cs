// Stand-in for the host's API (Autodesk.Revit.DB): the enumerations this project's callers use, with the members
// they name (values are the stand-in's own; built-in ids are negative). It is not the host's API.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_Doors = -2000023,
        OST_Windows = -2000014,
        OST_GenericModel = -2000151,
        OST_StructuralColumns = -2001330,
        OST_StructuralFraming = -2001320,
        OST_StructuralFoundation = -2001300,
        OST_BeamAnalytical = -2009000,
        OST_Rebar = -2009010,
        OST_PipeCurves = -2008044,
        OST_DuctCurves = -2008000,
        OST_Lines = -2000051,
        OST_Dimensions = -2000260,
        OST_TextNotes = -2000300,
        OST_Grids = -2000220,
        OST_Levels = -2000240,
        OST_Viewers = -2000500,
        OST_Views = -2000279,
        OST_RasterImages = -2000560,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        DOOR_HEIGHT = -1001300,
        DOOR_WIDTH = -1001301,
        ELEM_PARTITION_PARAM = -1002067,
        IFC_PARAMETERS = -1002500,
    }

    public enum CategoryType
    {
        Invalid,
        Model,
        Annotation,
        Internal,
        AnalyticalModel,
    }

    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId,
    }

    public enum DisplayUnitType
    {
        DUT_GENERAL,
        DUT_DECIMAL_FEET,
        DUT_METERS,
        DUT_MILLIMETERS,
    }

    public enum ViewType
    {
        Undefined,
        FloorPlan,
        ThreeD,
        DrawingSheet,
        Schedule,
    }
}
