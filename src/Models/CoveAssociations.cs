/*
 * Links the exported flat-surface elements to one another and defines the list of export types.
 * The export data is a Hashtable of named values. SolveWallAssociations fills each element's Doors
 * and Windows with the ids of the doors and windows hosted on it. SolveMullionsAndPanels takes the
 * elements hosted on a curtain wall and finds which of that wall's mullions and panels have
 * bounding boxes that meet theirs. Both methods only change elements already in the table's
 * flat-surface lists and pass over values of other types. Export types with no cove view add no
 * elements to the search.
 */
using System.Collections;
using Autodesk.Revit.DB;
using SelsaVex.Extensions;
using SelsaVex.FlatSurfaceStrategies;
using SelsaVex.Services;
using SelsaVex.Services.Views;
using Autodesk.Revit.UI.Events;
using Newtonsoft.Json;

namespace SelsaVex.Models
{
    public class CoveAssociations {
        /// <summary>
        /// Returns the union of the elements visible in the cove view of each export type that has
        /// one. A type whose cove view or Revit view is missing adds nothing, so when no view
        /// exists the result is an empty list.
        /// </summary>
        private static List<Element> GetAllExposedElements(Document doc) {
            var exportTypes = CoveViewHelpers.CoveViewCreationInformations
                .Where(z => z.ExportType != null)
                .Select(z => z.ExportType)
                .ToList();

            List<Element> exposedElements = new List<Element>();
            foreach (var exportType in exportTypes) {
                var cv = CoveViewHelpers.GetCoveViewForType(doc, exportType, false);
                if (cv == null || cv.RevitView == null) {
                    continue;
                }
                // Keeps only elements with a category that are shown and can be hidden in that
                // view. Revit links are always left out.
                var located = new FilteredElementCollector(doc, cv.RevitView.Id)
                        .WhereElementIsNotElementType()
                        .Where(x => x.Category != null && x.Category.BuiltInCategory != BuiltInCategory.OST_RvtLinks && !x.IsHidden(cv.RevitView) && x.CanBeHidden(cv.RevitView))
                        .ToList();

                // Except drops elements already gathered from an earlier view, as well as repeats
                // within this view, as LINQ set operations do. As judged by the elements'
                // equality, each element therefore appears at most once.
                exposedElements.AddRange(located.Except(exposedElements));
            }
            return exposedElements;
        }

        /// <summary>
        /// Searches every value of the table that is a List&lt;FlatSurfaceElement&gt; and gathers
        /// the elements whose HostId equals hostId. Values of any other type are passed over, and
        /// elements without a HostId never match.
        /// </summary>
        private static List<FlatSurfaceElement> FindElementsWithHost(long hostId, System.Collections.Hashtable exportSet) {
            var returnValue = new List<FlatSurfaceElement>();
            foreach (var key in exportSet.Keys) {
                var objectAsList = exportSet[key] as List<FlatSurfaceElement>;
                if (objectAsList != null)
                returnValue.AddRange(objectAsList.Where(x => x.HostId != null &&  x.HostId == hostId));
            }
            return returnValue;
        }

        /// <summary>
        /// For every element of every flat-surface list in the table, including the window and door
        /// lists themselves, finds the windows and doors whose HostId is that element's Id. Both
        /// lists are scanned in full for each element.
        /// </summary>
        public static void SolveWallAssociations(Document document, System.Collections.Hashtable exportData)
        {
            // These keys match the names of CoveExportType.Windows and
            // CoveExportType.ExteriorDoors. A missing key, or a value of another type, gives null
            // here.
            var windows = exportData["windows"] as List<FlatSurfaceElement>;
            var doors = exportData["doors"] as List<FlatSurfaceElement>;
            foreach (var key in exportData.Keys) {
                if (exportData[key] is List<FlatSurfaceElement> objectAsList) {
                    for (int i = 0; i < objectAsList.Count; i++) {
                        var windowIds = windows != null ? 
                            windows.Where(x => x?.HostId == objectAsList[i].Id).Select(x => x.Id).ToList():
                            null;

                        var doorIds = doors != null ? 
                            doors.Where(x => x?.HostId == objectAsList[i].Id).Select(x => x.Id).ToList():
                            null;
                        // When no doors or windows match, the empty list leaves Doors or Windows
                        // unchanged. When the door or window list itself is missing, the id list
                        // is null, and because null != 0 is true the property is set to null.
                        // Example: a wall hosting doors 11 and 12 gets Doors = [11, 12], while a
                        // wall hosting none keeps its earlier value.
                        if (doorIds?.Count != 0) objectAsList[i].Doors = doorIds;
                        if (windowIds?.Count != 0) objectAsList[i].Windows = windowIds;
                    }
                }
            }
        }

        /// <summary>
        /// Works wall by wall over the exposed walls that have a curtain grid. For each exported
        /// element hosted on such a wall, it searches the document for elements whose bounding box
        /// meets the element's box in the active view. It keeps only exposed hits other than the
        /// element itself and sorts them into the grid's mullions and panels. Mullions and Panels
        /// are replaced only when something was found.
        /// </summary>
        public static void SolveMullionsAndPanels(Document document, System.Collections.Hashtable exportData)
        {
            // Computed once and used twice: to pick the walls, and in the join below to keep only
            // exposed hits.
            var allElements = GetAllExposedElements(document); 
            var wallsInDocument = allElements.OfType<Wall>().ToList();
            
            foreach (var wall in wallsInDocument) {
                var curtainGrid = wall.CurtainGrid;
                if (curtainGrid == null) {
                    continue;
                }
                List<FlatSurfaceElement> elementsWithCurtainWallHost = FindElementsWithHost(wall.Id.Value, exportData);
                if (elementsWithCurtainWallHost == null || elementsWithCurtainWallHost.Count == 0) {
                    continue;
                }

                // Fetched once per wall and shared by every element hosted on that wall.
                var panelIds = curtainGrid.GetPanelIds().ToList();
                var mullionIds = curtainGrid.GetMullionIds().ToList();
                foreach (var flatElement in elementsWithCurtainWallHost)
                {
                    if ( flatElement.Id == 0) continue;
                    Element element = document.GetElement(new ElementId(flatElement.Id));
                     
                    // The box is taken in the active view, so the search area depends on which
                    // view is current when this runs.
                    BoundingBoxXYZ b = element.get_BoundingBox(document.ActiveView);
                    var outline = new Outline(b.Min, b.Max);
                    var filter = new BoundingBoxIntersectsFilter(outline);
                    var filteredElements = new FilteredElementCollector(document);
                    // The filter runs over the whole document rather than one view, so until the
                    // join that follows, the hits can include elements outside the exported views.
                    var intersectingIds = filteredElements.WherePasses(filter).Select(x => x.Id).ToList();
                    // Joining on Id keeps a hit only if it is among the exposed elements. Because
                    // allElements holds no repeats, each hit survives at most once.
                    intersectingIds = intersectingIds.Join(allElements, a => a, 
                                                      b => b.Id, 
                                                      (a, b) => a)
                                         .ToList();
                    // Removes the element's own id, because its box always meets itself.
                    intersectingIds = intersectingIds.Where(x => x.Value != flatElement.Id).ToList();
                    // Ids are matched by their numeric Value and the grid's ids are the ones kept,
                    // so every id found is one of this grid's mullions. Example: hits [501, 502,
                    // 900] with grid mullions [501, 502] give Mullions = [501, 502].
                    var mullionIdsFound = intersectingIds.Join(mullionIds, a => a.Value, 
                                                                        b => b.Value, 
                                                                        (a, b) => b)
                                                    .ToList();
                    var panelIdsFound = intersectingIds.Join(panelIds, a => a.Value, 
                                                                        b => b.Value, 
                                                                        (a, b) => b)
                                                    .ToList();
                    if (mullionIdsFound.Count  > 0) flatElement.Mullions = mullionIdsFound.Select(z => z.Value).ToList();
                    if (panelIdsFound.Count  > 0) flatElement.Panels= panelIdsFound.Select(z => z.Value).ToList();
                }
            }                    
        }    
    }
    /// <summary>
    /// Each static instance carries an id and a name passed to Enumeration, a Description, export
    /// flags, an area key and a SurfaceExportStrategy. BuildingHeight and Rooms are the only two
    /// whose strategy is null.
    /// </summary>
    internal class CoveExportType : Enumeration 
    {
        public string Description { get; set; }
        public bool ExportWhenExportAll { get; set; }
        public bool ExportArea { get; set; }
        public string ExportAreaKey { get; set; }
        public bool ExportAreaCardinality { get; set; }
        /// <summary>
        /// Defaults to false, and only Windows and ExteriorDoors set it to true.
        /// </summary>
        public bool ExportWallCutArea { get; set; } = false;
        public IGetFlatSurfaceElementsStrategy SurfaceExportStrategy { get; set; }
        public CoveExportType(int id, string name) : base(id, name) { }

        /// <summary>
        /// Ids run from 1 to 17, and Envelope holds the last one, 17.
        /// </summary>
        public static CoveExportType Envelope = new CoveExportType(17, "envelope") { Description = "Envelope", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "", ExportAreaCardinality = false, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(new XYZ(0,0,1), true, 89, 3)}; 
        public static CoveExportType BuildingHeight = new CoveExportType(1, "building_height") { Description = "Building height", ExportWhenExportAll = true, ExportArea = false, ExportAreaKey = "", ExportAreaCardinality = false, SurfaceExportStrategy = null}; 
        public static CoveExportType Rooms = new CoveExportType(2, "rooms") { Description = "Rooms", ExportWhenExportAll = true, ExportArea = false, ExportAreaKey = "", ExportAreaCardinality = false, SurfaceExportStrategy = null}; 
        public static CoveExportType Roofs = new CoveExportType(3, "roofs") { Description = "Roofs", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "roof_area", ExportAreaCardinality = false , SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(new XYZ(0,0,-1), true, 89, 3)}; 
        public static CoveExportType Skylights = new CoveExportType(4, "skylights") { Description = "Skylights", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "skylight_area", ExportAreaCardinality = false, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(new XYZ(0,0,-1), true, 89, 3)}; 
        public static CoveExportType Floors = new CoveExportType(5, "floors") { Description = "Floors", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "floor_area", ExportAreaCardinality = false, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(new XYZ(0,0,1), true, 89, 3)}; 
        /// <summary>
        /// The name "windows" is the key SolveWallAssociations reads from the export table, as
        /// "doors" is for ExteriorDoors below.
        /// </summary>
        public static CoveExportType Windows = new CoveExportType(6, "windows") { Description = "Windows", ExportWhenExportAll = true, ExportArea = true, ExportWallCutArea = true, ExportAreaKey = "window_area", ExportAreaCardinality = true, SurfaceExportStrategy = new DoorsAndWindowsGetFlatSurfaceElementsStrategy(null, false, 45, 3)}; 
        /// <summary>
        /// ExteriorWalls, InteriorWalls, Spandrels, BelowGradeWalls and ShaftOpening pass the same
        /// strategy arguments, so they differ only in their flags and area keys.
        /// </summary>
        public static CoveExportType ExteriorWalls = new CoveExportType(7, "walls") { Description = "Exterior walls", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "wall_area", ExportAreaCardinality = true, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(null, false, 45, 3)};
        public static CoveExportType InteriorWalls = new CoveExportType(8, "interior_walls") { Description = "Interior walls", ExportWhenExportAll = true, ExportArea = false, ExportAreaKey = "", ExportAreaCardinality = false, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(null, false, 45, 3)}; 
        public static CoveExportType ShadingDevices = new CoveExportType(9, "shading_devices") { Description = "Shading devices", ExportWhenExportAll = true, ExportArea = false, ExportAreaKey = "", ExportAreaCardinality = false, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(null, false, 360, 3)}; 
        public static CoveExportType Spandrels = new CoveExportType(10, "spandrels") { Description = "Spandrels", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "spandrel_area", ExportAreaCardinality = true, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(null, false, 45, 3)}; 
        public static CoveExportType OutdoorFloors = new CoveExportType(11, "outdoor_floors") { Description = "Outdoor floors", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "outdoor_floor_area", ExportAreaCardinality = false, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(new XYZ(0,0,1), true, 89, 3)}; 
        public static CoveExportType Furniture = new CoveExportType(12, "furniture") { Description = "Furniture", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "furniture_area", ExportAreaCardinality = false, SurfaceExportStrategy = new BoundingBoxGetFlatSurfaceElementsStrategy()}; 
        public static CoveExportType BelowGradeWalls = new CoveExportType(13, "below_grade_walls") { Description = "Below grade walls", ExportWhenExportAll = true, ExportArea = true, ExportAreaKey = "below_grade_wall_area", ExportAreaCardinality = true, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(null, false, 45, 3)}; 
        public static CoveExportType ExteriorDoors = new CoveExportType(14, "doors") { Description = "Exterior Doors", ExportWhenExportAll = true, ExportWallCutArea = true, ExportArea = true, ExportAreaKey = "door_area", ExportAreaCardinality = true, SurfaceExportStrategy = new DoorsAndWindowsGetFlatSurfaceElementsStrategy(null, false, 45, 3)}; 
        /// <summary>
        /// Columns and ShaftOpening are the only two types with ExportWhenExportAll set to false.
        /// </summary>
        public static CoveExportType Columns = new CoveExportType(15, "columns") { Description = "Columns", ExportWhenExportAll = false, ExportArea = true, ExportAreaKey = "column_area", ExportAreaCardinality = true, SurfaceExportStrategy = new BoundingBoxGetFlatSurfaceElementsStrategy()}; 
        public static CoveExportType ShaftOpening = new CoveExportType(16, "shafts") { Description = "Shaft Opening", ExportWhenExportAll = false, ExportArea = true, ExportAreaKey = String.Empty, ExportAreaCardinality = false, SurfaceExportStrategy = new DefaultGetFlatSurfaceElementsStrategy(null, false, 45, 3)}; 
    }
}
