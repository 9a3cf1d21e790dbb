/*
 * Defines a fixed set of fifteen categories of Revit model element to export. Each category is a
 * named instance that carries flags, an area key, a filtered view and a surface strategy for
 * export code to read. The private constructor means the static constructor is the only place
 * instances are made. It assigns every field, then builds the mandatory envelope list from four of
 * them. Last, it derives the non-mandatory list by filtering what the base class GetAll returns.
 */
using Autodesk.Revit.DB;
using SelsaVex.FlatSurfaceStrategies;
using System.Collections.Generic;
using System.Linq;

namespace SelsaVex.Models
{
    /// <summary>
    /// Defines type of model element to export from Revit
    /// </summary>
    public class ExportType : Enumeration
    {
        /// <summary>
        /// Each of these fields is assigned once, in the static constructor below, with a distinct
        /// id from 1 to 15. The name string does not always match the field name: ExteriorWalls is
        /// "walls", ExteriorDoors is "doors" and ShaftOpening is "shafts".
        /// </summary>
        public static readonly ExportType Rooms;
        public static readonly ExportType Roofs;
        public static readonly ExportType Skylights;
        public static readonly ExportType Floors;
        public static readonly ExportType Windows;
        public static readonly ExportType ExteriorWalls;
        public static readonly ExportType InteriorWalls;
        public static readonly ExportType ShadingDevices;
        public static readonly ExportType Spandrels;
        public static readonly ExportType OutdoorFloors;
        public static readonly ExportType Furniture;
        public static readonly ExportType BelowGradeWalls;
        public static readonly ExportType ExteriorDoors;
        public static readonly ExportType Columns;
        public static readonly ExportType ShaftOpening;

        /// <summary>
        /// Holds Roofs, Floors, Windows and ExteriorWalls, in that order.
        /// </summary>
        public static readonly List<ExportType> MANDATORY_ENVELOPE_EXPORT_TYPES;
        /// <summary>
        /// Every type yielded by GetAll that is not in the mandatory list, computed once when the
        /// type is initialised.
        /// </summary>
        public static readonly List<ExportType> NON_MANDATORY_EXPORT_TYPES;

#pragma warning disable IDE0060 // Remove unused parameter
        /// <summary>
        /// Private, so no code outside this class can create further export types; the id and name
        /// go straight to the Enumeration base.
        /// </summary>
        private ExportType(int id, string name) : base(id, name) { }
#pragma warning restore IDE0060 // Remove unused parameter

        /// <summary>
        /// Order matters here: all instances are assigned before the two lists, and the mandatory
        /// list before the non-mandatory one, because the final filter reads it. Across the
        /// entries, ExportAreaKey is empty exactly where ExportArea is false, and
        /// ExportAreaCardinality is true only where ExportArea is also true.
        /// </summary>
        static ExportType()
        {
            // Rooms is the only type whose SurfaceExportStrategy is null, so any code reading that
            // property must handle null for this entry.
            Rooms = new ExportType(1, "rooms")
            {
                Description = "Rooms",
                ExportWhenExportAll = true,
                ExportArea = false /* Rooms are not included as they are not part of the envelope */,
                ExportAreaKey = "",
                ExportAreaCardinality = false /* Rooms are not included as they are not part of the envelope */,
                SurfaceExportStrategy = null /* Do NOT use .SurfaceExportStrategy! */,
                FilteredView = FilteredView.RoomsView
            };
            // Roofs and Skylights give DirectionalStrategy the negated Z axis with true and 89.
            // Floors and OutdoorFloors below give it the positive Z axis with the same other
            // arguments.
            Roofs = new ExportType(2, "roofs")
            {
                Description = "Roofs",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportAreaKey = "roof_area",
                ExportAreaCardinality = false,
                SurfaceExportStrategy = new DirectionalStrategy(XYZ.BasisZ.Negate(), true, 89),
                FilteredView = FilteredView.RoofView
            };
            Skylights = new ExportType(3, "skylights")
            {
                Description = "Skylights",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportAreaKey = "skylight_area",
                ExportAreaCardinality = false,
                SurfaceExportStrategy = new DirectionalStrategy(XYZ.BasisZ.Negate(), true, 89),
                FilteredView = FilteredView.SkylightsView
            };
            Floors = new ExportType(4, "floors")
            {
                Description = "Floors",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportAreaKey = "floor_area",
                ExportAreaCardinality = false,
                SurfaceExportStrategy = new DirectionalStrategy(XYZ.BasisZ, true, 89),
                FilteredView = FilteredView.FloorsView
            };
            // Windows and ExteriorDoors are the only types that set ExportWallCutArea. The
            // initializer may set it despite the private setter because it runs inside this class.
            // Both use DoorsAndWindowsStrategy with the same arguments the wall types pass to
            // DirectionalStrategy.
            Windows = new ExportType(5, "windows")
            {
                Description = "Windows",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportWallCutArea = true,
                ExportAreaKey = "window_area",
                ExportAreaCardinality = true,
                SurfaceExportStrategy = new DoorsAndWindowsStrategy(null, false, 45, 3),
                FilteredView = FilteredView.WindowsView
            };
            // ExteriorWalls, InteriorWalls, Spandrels, BelowGradeWalls and ShaftOpening all use
            // DirectionalStrategy(null, false, 45, 3).
            ExteriorWalls = new ExportType(6, "walls")
            {
                Description = "Exterior walls",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportAreaKey = "wall_area",
                ExportAreaCardinality = true,
                SurfaceExportStrategy = new DirectionalStrategy(null, false, 45, 3),
                FilteredView = FilteredView.ExteriorWallsView
            };
            // Interior walls get a surface strategy but no area key, so ExportArea is false while
            // the geometry settings match the exterior walls.
            InteriorWalls = new ExportType(7, "interior_walls")
            {
                Description = "Interior walls",
                ExportWhenExportAll = true,
                ExportArea = false,
                ExportAreaKey = "",
                ExportAreaCardinality = false,
                SurfaceExportStrategy = new DirectionalStrategy(null, false, 45, 3),
                FilteredView = FilteredView.InteriorWallsView
            };
            // Shading devices differ from the wall strategy only in the third argument, 360
            // instead of 45.
            ShadingDevices = new ExportType(8, "shading_devices")
            {
                Description = "Shading devices",
                ExportWhenExportAll = true,
                ExportArea = false,
                ExportAreaKey = "",
                ExportAreaCardinality = false,
                SurfaceExportStrategy = new DirectionalStrategy(null, false, 360, 3),
                FilteredView = FilteredView.ShadingDevicesView
            };
            Spandrels = new ExportType(9, "spandrels")
            {
                Description = "Spandrels",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportAreaKey = "spandrel_area",
                ExportAreaCardinality = true,
                SurfaceExportStrategy = new DirectionalStrategy(null, false, 45, 3),
                FilteredView = FilteredView.SpandrelsView
            };
            OutdoorFloors = new ExportType(10, "outdoor_floors")
            {
                Description = "Outdoor floors",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportAreaKey = "outdoor_floor_area",
                ExportAreaCardinality = false,
                SurfaceExportStrategy = new DirectionalStrategy(XYZ.BasisZ, true, 89),
                FilteredView = FilteredView.OutdoorFloorView
            };
            // Furniture and Columns are the two types using BoundingBoxStrategy.
            Furniture = new ExportType(11, "furniture")
            {
                Description = "Furniture",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportAreaKey = "furniture_area",
                ExportAreaCardinality = false,
                SurfaceExportStrategy = new BoundingBoxStrategy(),
                FilteredView = FilteredView.FurnitureView
            };
            BelowGradeWalls = new ExportType(12, "below_grade_walls")
            {
                Description = "Below grade walls",
                ExportWhenExportAll = true,
                ExportArea = true,
                ExportAreaKey = "below_grade_wall_area",
                ExportAreaCardinality = true,
                SurfaceExportStrategy = new DirectionalStrategy(null, false, 45, 3),
                FilteredView = FilteredView.BelowGradeWallsView
            };
            ExteriorDoors = new ExportType(13, "doors")
            {
                Description = "Exterior Doors",
                ExportWhenExportAll = true,
                ExportWallCutArea = true,
                ExportArea = true,
                ExportAreaKey = "door_area",
                ExportAreaCardinality = true,
                SurfaceExportStrategy = new DoorsAndWindowsStrategy(null, false, 45, 3),
                FilteredView = FilteredView.ExteriorDoorsView
            };
            // Columns and ShaftOpening are the only types with ExportWhenExportAll false, and the
            // only ones sharing FilteredView.CombinedView rather than a dedicated view.
            Columns = new ExportType(14, "columns")
            {
                Description = "Columns",
                ExportWhenExportAll = false,
                ExportArea = true,
                ExportAreaKey = "column_area",
                ExportAreaCardinality = true,
                SurfaceExportStrategy = new BoundingBoxStrategy(),
                FilteredView = FilteredView.CombinedView
            };
            ShaftOpening = new ExportType(15, "shafts")
            {
                Description = "Shaft Opening",
                ExportWhenExportAll = false,
                ExportArea = false,
                ExportAreaKey = "",
                ExportAreaCardinality = false,
                SurfaceExportStrategy = new DirectionalStrategy(null, false, 45, 3),
                FilteredView = FilteredView.CombinedView
            };

            // Initialize static member lists
            MANDATORY_ENVELOPE_EXPORT_TYPES =
            [
                Roofs,
                Floors,
                Windows,
                ExteriorWalls
            ];
            // Which types land here depends on what GetAll<ExportType>() yields and on the
            // equality that Contains uses for Enumeration. It runs last so that every instance and
            // the mandatory list are already set when the filter reads them.
            NON_MANDATORY_EXPORT_TYPES = GetAll<ExportType>()
                 .Where(type => !MANDATORY_ENVELOPE_EXPORT_TYPES.Contains(type))
                 .ToList();
        }

        /// <summary>
        /// The required modifier forces every object initializer above to set Description,
        /// ExportWhenExportAll, ExportArea, ExportAreaKey, ExportAreaCardinality and FilteredView;
        /// an entry that omits one does not build.
        /// </summary>
        public required string Description { get; set; }
        public required bool ExportWhenExportAll { get; set; }
        public required bool ExportArea { get; set; }
        public required string ExportAreaKey { get; set; }
        public required bool ExportAreaCardinality { get; set; }
        /// <summary>
        /// Defaults to false and can only be changed inside this class, so only Windows and
        /// ExteriorDoors report true.
        /// </summary>
        public bool ExportWallCutArea { get; private set; } = false;
        public required FilteredView FilteredView { get; set; }
        /// <summary>
        /// Neither required nor non-nullable; among the defined types it is null only for Rooms.
        /// </summary>
        public IGetFlatSurfaceElementsStrategy? SurfaceExportStrategy { get; set; }
    }
}
