// Stand-in for the Revit API: enumerations. Written from the add-in's callers; not Autodesk's code.
// BuiltInCategory and BuiltInParameter carry the numbers of the public Revit API listings.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only a few of Revit's categories appear here, so any other category cannot be named.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_WindowsGlassProjection = -2000016,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Lines = -2000051,
        OST_Furniture = -2000080,
        OST_Stairs = -2000120,
        OST_GenericModel = -2000151,
        OST_Rooms = -2000160,
        OST_CurtainWallPanels = -2000170,
        OST_CurtainWallMullions = -2000171,
        OST_Cornices = -2000220,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_CurtaSystem = -2000340,
        OST_ShaftOpening = -2000996,
        OST_Toposolid = -2001079,
        OST_FurnitureSystems = -2001100,
        OST_BuildingPad = -2001263,
        OST_ProjectBasePoint = -2001271,
        OST_SharedBasePoint = -2001272,
        OST_StructuralColumns = -2001330,
        OST_RvtLinks = -2001352,
        OST_Mass = -2003400,
        OST_MEPSpaces = -2003600,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        // Not found in the public listings; the add-in names it, so it gets an unused number.
        DOOR_CURTAIN_WALL_TYPE_PARAM = -1999001,
        GENERIC_HEIGHT = -1001300,
        ALL_MODEL_TYPE_MARK = -1001405,
        FLOOR_HEIGHTABOVELEVEL_PARAM = -1001951,
        FUNCTION_PARAM = -1001006,
        ANALYTICAL_VISUAL_LIGHT_TRANSMITTANCE = -1005433,
        ROOM_NAME = -1006900,
        ROOM_LOWER_OFFSET = -1006925,
        VIEW_PHASE = -1012102,
        BASEPOINT_ANGLETON_PARAM = -1150194,
    }

    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Error }
    public enum WallKind { Unknown = -1, Basic = 0, Curtain = 1, Stacked = 2 }
    public enum WallFunction { Interior = 0, Exterior = 1, Foundation = 2, Retaining = 3, Soffit = 4, CoreShaft = 5 }
    public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, CeilingPlan, Section, Elevation, Drafting, Schedule, Sheet, Legend }
    /// <summary>
    /// Revit's ViewType has more members than this list, such as area and engineering plans, so
    /// members here are not guaranteed to carry Revit's numbers.
    /// </summary>
    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, ProjectBrowser, Report, DraftingView, Legend, Section }
    public enum ShellLayerType { Interior, Exterior }
    public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }
    public enum SubfaceType { Top, Bottom, Side }
    public enum RenderNodeAction { Proceed, Skip }
}
