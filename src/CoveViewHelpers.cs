/*
 * Builds and maintains a set of filtered Revit 3D views, one for each entry in
 * CoveViewCreationInformations, where each entry has a fixed view name, an optional export type
 * and an element predicate. FilterCoveView runs an entry's predicate over every element in its
 * view and hides the elements it rejects. Host ids the predicate collects in a shared set stay
 * visible, so a curtain wall or roof that carries kept windows is not hidden. Views are found by
 * exact name, so renaming a view detaches it from its entry. The combined view is filtered last,
 * from what the other views show. The view-creating and element-changing calls must run inside an
 * open Revit transaction, which only RefreshView opens itself.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using SelsaVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaVex
{
    internal class CoveViewHelpers
    {
        /// <summary>
        /// Static field initializers run in textual order, so this prefix must stay above the list
        /// below; placed after it, the prefix would still be null when the names are built, and
        /// they would start with " roofs" and so on.
        /// </summary>
        private static string COVE_VIEW_NAME_PREFIX = "3D - velvono";

        /// <summary>
        /// Both ids are compared with Parameter.Id.IntegerValue in GetParameterById; the panel one
        /// decides window versus spandrel, and the door one only has to be present on the door
        /// type.
        /// </summary>
        private const int PanelTypeValueParameterId = (int)BuiltInParameter.ANALYTICAL_VISUAL_LIGHT_TRANSMITTANCE;
        private const int DoorTypeParameterId = (int)BuiltInParameter.FUNCTION_PARAM;

        // Create a list to capture the filtering creation information
        public static readonly List<CoveViewCreationInformation> CoveViewCreationInformations = new List<CoveViewCreationInformation>
        {
            new CoveViewCreationInformation
            {
                // Roof view: keeps roof-category elements unless they are footprint or extrusion
                // roofs carrying a non-empty curtain grid; such glazed roofs are left to the
                // skylights view.
                Name = COVE_VIEW_NAME_PREFIX + " roofs",
                ExportType = CoveExportType.Roofs,
                ElementFilter = (element, parentIds) =>
                {
                    // Elements without a category (many internal elements) are rejected and
                    // therefore hidden.
                    Category category = element.Category;
                    if (category == null)
                        return false;
                    if (category.Id.IntegerValue != (int)BuiltInCategory.OST_Roofs)
                        return false;

                    CurtainGridSet curtainGrids = null;
                    FootPrintRoof footPrintRoof = element as FootPrintRoof;
                    ExtrusionRoof extrusionRoof = element as ExtrusionRoof;
                    if (footPrintRoof != null)
                        curtainGrids = footPrintRoof.CurtainGrids;
                    else if (extrusionRoof != null)
                        curtainGrids = extrusionRoof.CurtainGrids;

                    // Roof classes other than footprint and extrusion leave curtainGrids null and
                    // are kept.
                    return curtainGrids == null || curtainGrids.IsEmpty;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " skylights",
                ExportType = CoveExportType.Skylights,
                ElementFilter = (element, parentIds) =>
                {
                    // Skylight view: keeps windows and curtain panels whose host is any roof; a
                    // gridded host roof is also put in parentIds so it is not hidden.
                    Category category = element.Category;
                    if (category == null)
                        return false;

                    RoofBase roof = null;
                    FamilyInstance familyInstance = element as FamilyInstance;
                    int categoryId = category.Id.IntegerValue;
                    // The category test comes first; a matching element that is not a
                    // FamilyInstance gets no host and is rejected at the roof check.
                    if ((categoryId == (int)BuiltInCategory.OST_Windows || categoryId == (int)BuiltInCategory.OST_CurtainWallPanels) && familyInstance != null)
                    {
                        Element host = familyInstance.Host;
                        if (host != null)
                            roof = host as RoofBase;
                    }

                    if (roof == null)
                        return false;

                    CurtainGridSet curtainGrids = null;
                    FootPrintRoof footPrintRoof = roof as FootPrintRoof;
                    ExtrusionRoof extrusionRoof = roof as ExtrusionRoof;
                    if (footPrintRoof != null)
                        curtainGrids = footPrintRoof.CurtainGrids;
                    else if (extrusionRoof != null)
                        curtainGrids = extrusionRoof.CurtainGrids;

                    // A roof without grids is not added, so it is hidden in this view while its
                    // hosted windows remain.
                    if (curtainGrids != null && !curtainGrids.IsEmpty)
                    {
                        ElementId roofId = roof.Id;
                        if (!parentIds.Contains(roofId))
                            parentIds.Add(roofId);
                    }
                    // Reached for every roof-hosted window or panel, whether or not the roof has
                    // grids.
                    return true;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " floors",
                ExportType = CoveExportType.Floors,
                ElementFilter = (element, parentIds) =>
                {
                    // Floor view: keeps only floor-category elements; hosted elements on floors
                    // are hidden.
                    Category category = element.Category;
                    if (category == null)
                        return false;
                    return category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " windows",
                ExportType = CoveExportType.Windows,
                ElementFilter = IsWindowElement
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " exterior walls",
                ExportType = CoveExportType.ExteriorWalls,
                ElementFilter = (element, parentIds) =>
                {
                    // Exterior wall view: keeps non-curtain walls whose type function is Exterior.
                    Wall wall = element as Wall;
                    if (wall == null)
                        return false;

                    WallType wallType = wall.WallType;
                    if (wallType.Kind != WallKind.Curtain && wallType.Function == WallFunction.Exterior)
                    {
                        // A wall that is part of a stacked wall reports its owner here; adding the
                        // owner keeps the stacked wall visible too. The set ignores repeats, so no
                        // Contains check is needed.
                        ElementId stackedWallOwnerId = wall.StackedWallOwnerId;
                        if (stackedWallOwnerId != null && stackedWallOwnerId != ElementId.InvalidElementId)
                            parentIds.Add(stackedWallOwnerId);
                        return true;
                    }
                    return false;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " interior walls",
                ExportType = CoveExportType.InteriorWalls,
                ElementFilter = (element, parentIds) =>
                {
                    // Interior wall view: same test as exterior walls but with the Interior
                    // function; stacked owners are not added here.
                    Wall wall = element as Wall;
                    if (wall == null)
                        return false;

                    WallType wallType = wall.WallType;
                    return wallType.Kind != WallKind.Curtain && wallType.Function == WallFunction.Interior;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " shading devices",
                ExportType = CoveExportType.ShadingDevices,
                ElementFilter = (element, parentIds) =>
                {
                    // Shading device view: keeps curtain wall mullions and also keeps their host
                    // (wall or curtain system), found through FamilyInstance.Host.
                    Category category = element.Category;
                    if (category == null)
                        return false;

                    FamilyInstance familyInstance = element as FamilyInstance;
                    HostObject host = null;
                    if (category.Id.IntegerValue == (int)BuiltInCategory.OST_CurtainWallMullions && familyInstance != null)
                        host = familyInstance.Host as HostObject;

                    // Elements of other categories leave host null and are hidden.
                    if (host == null)
                        return false;

                    ElementId hostId = host.Id;
                    if (!parentIds.Contains(hostId))
                        parentIds.Add(hostId);
                    return true;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " spandrels",
                ExportType = CoveExportType.Spandrels,
                ElementFilter = IsSpandrelElement
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " outdoor floors",
                ExportType = CoveExportType.OutdoorFloors,
                ElementFilter = (element, parentIds) => false
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " exterior doors",
                ExportType = CoveExportType.ExteriorDoors,
                ElementFilter = IsExteriorDoorElement
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " furniture",
                ExportType = CoveExportType.Furniture,
                ElementFilter = (element, parentIds) =>
                {
                    // Furniture view: keeps both loose furniture and furniture system categories.
                    Category category = element.Category;
                    if (category == null)
                        return false;
                    int categoryId = category.Id.IntegerValue;
                    return categoryId == (int)BuiltInCategory.OST_Furniture || categoryId == (int)BuiltInCategory.OST_FurnitureSystems;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " below grade walls",
                ExportType = CoveExportType.BelowGradeWalls,
                ElementFilter = (element, parentIds) =>
                {
                    // Below grade wall view: keeps non-curtain walls typed as Retaining or
                    // Foundation.
                    Wall wall = element as Wall;
                    if (wall == null)
                        return false;

                    WallType wallType = wall.WallType;
                    return wallType.Kind != WallKind.Curtain
                        && (wallType.Function == WallFunction.Retaining || wallType.Function == WallFunction.Foundation);
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " x linked geometry",
                ElementFilter = (element, parentIds) =>
                {
                    // This entry has no export type, so GetCoveViewForType cannot find it;
                    // FilterCoveView handles this view by name through HideElementsInLinks.
                    Category category = element.Category;
                    if (category == null)
                        return false;
                    return category.Id.IntegerValue == (int)BuiltInCategory.OST_RvtLinks;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " x combined",
                ElementFilter = (element, parentIds) => element.Category != null
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " x rooms",
                ExportType = CoveExportType.Rooms,
                ElementFilter = (element, parentIds) =>
                {
                    // Rooms entry: CreateCoveView returns null for this name, so no view is made
                    // from it.
                    Category category = element.Category;
                    if (category == null)
                        return false;
                    return category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms;
                }
            },
            new CoveViewCreationInformation
            {
                Name = COVE_VIEW_NAME_PREFIX + " columns",
                ExportType = CoveExportType.Columns,
                ElementFilter = (element, parentIds) =>
                {
                    // Columns entry: CreateMissingCoveViews skips it, so its view is created only
                    // through GetCoveViewForType with createIfNotExisting.
                    Category category = element.Category;
                    if (category == null)
                        return false;
                    return category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns;
                }
            }
        };

        /// <summary>
        /// Looks up the first entry with the given export type, then the first non-type element
        /// that is a View3D with exactly that entry's name. If no view is found, it returns null
        /// unless createIfNotExisting is set; creating requires an open transaction and may also
        /// return null for the rooms entry.
        /// </summary>
        internal static CoveView GetCoveViewForType(Document document, CoveExportType type, bool createIfNotExisting)
        {
            CoveViewCreationInformation creationInformation = CoveViewCreationInformations.FirstOrDefault(x => x.ExportType == type);
            if (creationInformation == null)
                return null;

            // The collector scans every element instance and tests the type in LINQ rather than
            // with OfClass, so it walks the whole document.
            View3D view3D = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .FirstOrDefault(x => x is View3D && x.Name == creationInformation.Name) as View3D;

            if (view3D == null)
            {
                if (!createIfNotExisting)
                    return null;
                return CreateCoveView(document, creationInformation);
            }

            return new CoveView(view3D, creationInformation);
        }

        /// <summary>
        /// Pairs each 3D view whose name exactly equals an entry name with that entry; views with
        /// other names are ignored.
        /// </summary>
        internal static List<CoveView> GetExistingExportCoveViews(Document document, bool exportTypeOnly)
        {
            List<CoveView> coveViews = new List<CoveView>();
            IEnumerable<View3D> views3D = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(View3D))
                .Cast<View3D>();

            foreach (View3D view in views3D)
            {
                CoveViewCreationInformation creationInformation = CoveViewCreationInformations.FirstOrDefault(x => x.Name == view.Name);
                if (creationInformation == null)
                    continue;
                // ExportType is nullable; with exportTypeOnly set, the linked geometry and
                // combined entries, which have none, are skipped.
                if (exportTypeOnly && creationInformation.ExportType == null)
                    continue;

                coveViews.Add(new CoveView(view, creationInformation));
            }

            return coveViews;
        }

        /// <summary>
        /// Returns null unless the active view is a 3D view whose name exactly equals one of the
        /// entry names.
        /// </summary>
        internal static CoveView GetActiveCoveView(Document document)
        {
            View3D currentView3d = document.ActiveView as View3D;
            if (currentView3d == null)
                return null;

            CoveViewCreationInformation creationInformation = CoveViewCreationInformations.FirstOrDefault(x => x.Name == currentView3d.Name);
            if (creationInformation == null)
                return null;

            return new CoveView(currentView3d, creationInformation);
        }

        /// <summary>
        /// Matches by substring, not equality: a 3D view is included when its name contains an
        /// entry name, for example a view whose name has extra text after an entry name.
        /// </summary>
        internal static List<View> GetCreatedCoveViews(Document document)
        {
            List<View> createdViews = new List<View>();
            List<View3D> views3D = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .Where(element => element is View3D)
                .Cast<View3D>()
                .ToList();

            // Loops over entries outside and views inside, so a view whose name contains several
            // entry names is added once per entry.
            foreach (CoveViewCreationInformation creationInformation in CoveViewCreationInformations)
            {
                string name = creationInformation.Name;
                foreach (View view in views3D)
                {
                    // The check is on the entry name, so the rooms entry is skipped;
                    // CreateRoomBoundary relies on this list to hide room volumes in every other
                    // cove view.
                    if (view.Name.Contains(name) && !name.Contains("rooms"))
                        createdViews.Add(view);
                }
            }

            return createdViews;
        }

        /// <summary>
        /// Returns false when nothing needed creating; otherwise it creates each missing view,
        /// which filters it, and then rebuilds the combined view. The combined view has to come
        /// last because it reads what the other views show.
        /// </summary>
        internal static bool CreateMissingCoveViews(Document document)
        {
            HashSet<string> existingViewNames = new HashSet<string>(new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .Where(element => element is View3D)
                .Select(x => x.Name));

            List<CoveViewCreationInformation> missingViews = new List<CoveViewCreationInformation>();
            foreach (CoveViewCreationInformation creationInformation in CoveViewCreationInformations)
            {
                string name = creationInformation.Name;
                // Names are compared exactly; the columns entry is never created here.
                if (existingViewNames.Contains(name) || name.Contains("columns"))
                    continue;
                missingViews.Add(creationInformation);
            }

            if (missingViews.Count == 0)
                return false;

            foreach (CoveViewCreationInformation creationInformation in missingViews)
            {
                CreateCoveView(document, creationInformation);
            }
            FilterCombinedView(document);
            return true;
        }

        /// <summary>
        /// Opens its own transaction, so the caller must not already have one open on this
        /// document. On any failure it rolls back and rethrows.
        /// </summary>
        internal static void RefreshView(CoveView coveView)
        {
            View3D view3D = coveView.RevitView;
            Document document = view3D.Document;
            using (Transaction transaction = new Transaction(document))
            {
                if (transaction.Start("Refresh velvono active view.") != TransactionStatus.Started)
                    throw new Exception("Revit transaction couldn't be initiated.");

                try
                {
                    // The combined view is rebuilt from all other cove views after the user is
                    // told so; every other view is refiltered with its own predicate.
                    if (view3D.Name == CoveViewsNames.Combined)
                    {
                        TaskDialog.Show("velvono", "Refreshing the combined view will update the view to match visible geometry in all velvono views.");
                        FilterCombinedView(document);
                    }
                    else
                    {
                        // Filtering only adds hidden elements, so elements hidden by an earlier
                        // pass stay hidden.
                        FilterCoveView(coveView);
                    }
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.RollBack();
                    throw;
                }
            }
        }

        /// <summary>
        /// True when some entry carries this export type; entries without an export type never
        /// match.
        /// </summary>
        internal static bool TypeIsViewSpecific(CoveExportType type)
        {
            CoveViewCreationInformation creationInformation = CoveViewCreationInformations.FirstOrDefault(x => x.ExportType == type);
            return creationInformation != null;
        }

        /// <summary>
        /// Creates an isometric view with the first 3D view family type in the document, gives it
        /// the entry name and filters it at once. Setting Name throws if another view already uses
        /// that name, so callers check for an existing view first.
        /// </summary>
        private static CoveView CreateCoveView(Document document, CoveViewCreationInformation creationInformation)
        {
            ElementId viewFamilyTypeId = new FilteredElementCollector(document)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .Where(vft => vft.ViewFamily == ViewFamily.ThreeDimensional)
                .FirstOrDefault()?.Id;

            if (viewFamilyTypeId == null)
                throw new Exception("No suitable View3D type could be found in the document.");

            // The rooms entry gets no view, but only after the view type lookup, so a document
            // without a 3D type still throws for it.
            if (creationInformation.Name == "3D - velvono x rooms")
                return null;

            View3D view3D = View3D.CreateIsometric(document, viewFamilyTypeId);
            view3D.Name = creationInformation.Name;
            CoveView coveView = new CoveView(view3D, creationInformation);
            FilterCoveView(coveView);
            return coveView;
        }

        /// <summary>
        /// Creates one DirectShape per placed room from the room's closed shell, in the Generic
        /// Model category. It colours the shape's projection lines in the given view by area and
        /// then hides all the shapes in every created cove view. This needs an open transaction.
        /// </summary>
        public static void CreateRoomBoundary(Document doc, View view)
        {
            List<Element> rooms = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Rooms)
                .ToList();
            List<ElementId> roomVolumeIds = new List<ElementId>();
            ElementId genericModelCategoryId = new ElementId(BuiltInCategory.OST_GenericModel);

            foreach (Element element in rooms)
            {
                Room room = element as Room;
                // Rooms with zero perimeter are skipped; those are unplaced or unenclosed rooms
                // with no shell to copy.
                if (room.Perimeter == 0d)
                    continue;

                Color color;
                // Area is compared in the document's internal units: a room with area 40 gets red
                // lines, one with area 50 gets green.
                if (room.Area <= 43.0556)
                    color = new Color(255, 0, 0);
                else
                    color = new Color(0, 255, 0);

                // Failures for one room, such as a shell that DirectShape rejects, are swallowed
                // so the other rooms still get volumes; a failed room adds no id.
                try
                {
                    GeometryElement closedShell = room.ClosedShell;
                    DirectShape directShape = DirectShape.CreateElement(doc, genericModelCategoryId);
                    directShape.ApplicationId = doc.Application.ActiveAddInId.ToString();
                    directShape.SetShape(closedShell.ToList());
                    directShape.Name = "Room volume for " + room.Name;
                    OverrideGraphicSettings overrideGraphicSettings = new OverrideGraphicSettings();
                    overrideGraphicSettings.SetProjectionLineColor(color);
                    view.SetElementOverrides(directShape.Id, overrideGraphicSettings);
                    roomVolumeIds.Add(directShape.Id);
                }
                catch (Exception)
                {
                }
            }

            if (roomVolumeIds.Count == 0)
                return;

            // Uses the substring-based list, so the given view is affected only if its name
            // matches an entry.
            foreach (View coveView in GetCreatedCoveViews(doc))
            {
                coveView.HideElements(roomVolumeIds);
            }
        }

        /// <summary>
        /// Draws a single coloured model line from p to q on a new sketch plane and returns it, or
        /// null when the points are too close together for a bound line.
        /// </summary>
        private static ModelCurve CreateModelLine(Document doc, XYZ p, XYZ q, Color color, View view)
        {
            XYZ normal;
            // The plane normal is picked so the segment lies in the sketch plane: equal X means
            // the segment sits in a constant-X plane, equal Y in a constant-Y plane, otherwise the
            // Z-normal plane through p is used, which holds the segment only when p and q share Z.
            if (p.X == q.X)
                normal = XYZ.BasisX;
            else if (p.Y == q.Y)
                normal = XYZ.BasisY;
            else
                normal = XYZ.BasisZ;

            Plane plane = Plane.CreateByNormalAndOrigin(normal, p);
            // The sketch plane is created before the line is validated, so it remains in the
            // document even when null is returned.
            SketchPlane sketchPlane = SketchPlane.Create(doc, plane);
            Line line = null;
            try
            {
                line = Line.CreateBound(p, q);
            }
            catch (Exception)
            {
            }

            if (line == null)
                return null;

            ModelCurve modelCurve = doc.Create.NewModelCurve(line, sketchPlane);
            OverrideGraphicSettings overrideGraphicSettings = new OverrideGraphicSettings();
            overrideGraphicSettings.SetProjectionLineColor(color);
            view.SetElementOverrides(modelCurve.Id, overrideGraphicSettings);
            return modelCurve;
        }

        /// <summary>
        /// Runs the entry predicate over all element instances in the view and hides those it
        /// rejects that can be hidden, apart from host ids the predicate collected. The linked
        /// geometry and combined views are then handled by name, and the windows view gets extra
        /// category settings. Callers must have a transaction open.
        /// </summary>
        public static void FilterCoveView(CoveView coveV)
        {
            View3D view3D = coveV.RevitView;
            Document document = view3D.Document;
            CoveViewCreationInformation creationInformation = coveV.CreationInformation;
            HashSet<ElementId> parentIds = new HashSet<ElementId>();

            // The predicate fills parentIds as a side effect while ToList runs, so this query must
            // be fully evaluated before the filter below reads the set.
            List<ElementId> idsToHide = new FilteredElementCollector(document, view3D.Id)
                .WhereElementIsNotElementType()
                .Where(element => !creationInformation.ElementFilter(element, parentIds) && element.CanBeHidden(view3D))
                .Select(element => element.Id)
                .ToList();
            // Example: a window in an exterior curtain wall adds the wall's id, and the wall,
            // rejected by the window predicate, is removed from the hide list here.
            idsToHide = idsToHide.Where(id => !parentIds.Contains(id)).ToList();

            // For the linked geometry view the predicate result is dropped and hiding is done by
            // category name instead.
            if (view3D.Name == CoveViewsNames.LinkedGeometry)
            {
                HideElementsInLinks(document, view3D);
                return;
            }

            // The combined view is only ever changed by FilterCombinedView.
            if (view3D.Name == CoveViewsNames.Combined)
                return;

            if (idsToHide.Count > 0)
                view3D.HideElements(idsToHide);

            // The remaining steps run only for the view whose name equals the windows name in
            // CoveViewsNames.
            if (view3D.Name != CoveViewsNames.Windows)
                return;

            SetVisibilityInWindows(document, view3D);
            List<Category> handledCategories = new List<Category>();
            foreach (ElementId id in idsToHide)
            {
                Element element = document.GetElement(id);
                Category category = element.Category;
                // Looks at hidden elements whose model category is named windows, in any letter
                // case, and handles each such category only once.
                if (category == null || category.CategoryType != CategoryType.Model || category.Name.ToLower() != "windows")
                    continue;
                if (handledCategories.Contains(category))
                    continue;

                handledCategories.Add(category);
                foreach (Category subCategory in category.SubCategories)
                {
                    if (subCategory == null || subCategory.Id == ElementId.InvalidElementId)
                        continue;
                    // Unhides every subcategory of that category, which affects only window
                    // elements still shown in the view.
                    view3D.SetCategoryHidden(subCategory.Id, false);
                }
            }
        }

        /// <summary>
        /// Hides the mullion and curtain system categories in the windows view, then makes the
        /// window glass projection subcategory visible.
        /// </summary>
        private static void SetVisibilityInWindows(Document document, View3D view3D)
        {
            Category windowsCategory = Category.GetCategory(document, BuiltInCategory.OST_Windows);
            IEnumerable<int> visibleSubCategories = new List<int> { (int)BuiltInCategory.OST_WindowsGlassProjection };
            view3D.SetCategoryHidden(new ElementId(BuiltInCategory.OST_CurtainWallMullions), true);
            view3D.SetCategoryHidden(new ElementId(BuiltInCategory.OST_CurtaSystem), true);
            SetVisibilityBySubCatWindows(view3D, windowsCategory, visibleSubCategories);
        }

        /// <summary>
        /// Only unhides: subcategories in subCatVisibles are set visible, and all others keep their
        /// current state, because the hide branch is never taken.
        /// </summary>
        private static void SetVisibilityBySubCatWindows(View3D view3D, Category category, IEnumerable<int> subCatVisibles)
        {
            foreach (Category subCategory in category.SubCategories)
            {
                if (subCategory == null || subCategory.Id == ElementId.InvalidElementId)
                    continue;

                bool hidden = !subCatVisibles.Contains(subCategory.Id.IntegerValue);
                if (!hidden)
                    view3D.SetCategoryHidden(subCategory.Id, hidden);
            }
        }

        /// <summary>
        /// Turns controllable, currently visible categories on or off by whether their name is in
        /// the CategoriesVisiblesInLinks list. It then hides every hideable categorized element
        /// whose category name does not contain Link, which leaves link instances and their
        /// contents in the view.
        /// </summary>
        private static void HideElementsInLinks(Document document, View view)
        {
            CategoriesVisiblesInLinks categoriesVisiblesInLinks = new CategoriesVisiblesInLinks(document);
            IEnumerable<Category> visibleCategories = GetAllCategoriesVisible(document, view);

            foreach (Category category in visibleCategories)
            {
                if (category.get_AllowsVisibilityControl(view))
                {
                    // The names are compared with Category.Name, which follows the Revit display
                    // language.
                    bool visible = categoriesVisiblesInLinks.CategoriesVisibles().Contains(category.Name);
                    category.set_Visible(view, visible);
                }
            }

            // This collector runs after the category changes, so it sees only elements in
            // categories that are still visible.
            List<ElementId> idsToHide = new FilteredElementCollector(document, view.Id)
                .WhereElementIsNotElementType()
                .Where(e => e.Category != null && e.CanBeHidden(view))
                .Where(e => !e.Category.Name.Contains("Link"))
                .Select(element => element.Id)
                .ToList();

            if (idsToHide.Any())
                view.HideElements(idsToHide);
        }

        /// <summary>
        /// Collects the document's categories that are visible in the view; categories whose
        /// visibility query throws are skipped silently.
        /// </summary>
        private static IEnumerable<Category> GetAllCategoriesVisible(Document document, View view)
        {
            List<Category> visibleCategories = new List<Category>();
            foreach (Category category in document.Settings.Categories)
            {
                try
                {
                    bool visible = category.get_Visible(view);
                    if (category.Id != null && visible)
                        visibleCategories.Add(category);
                }
                catch
                {
                }
            }
            return visibleCategories;
        }

        /// <summary>
        /// Rebuilds the combined view: an element stays visible there when it is visible in any
        /// other cove view, or is a structural column or shaft opening anywhere in the document.
        /// Every other hideable element in the combined view is hidden. Returns without changes if
        /// no combined view exists.
        /// </summary>
        private static void FilterCombinedView(Document document)
        {
            ViewsHelpers viewsHelpers = new ViewsHelpers(document);
            List<Element> visibleElements = new List<Element>();
            List<CoveView> coveViews = GetExistingExportCoveViews(document, false);
            CoveView combinedView = coveViews.FirstOrDefault(cView => cView.CreationInformation.Name == CoveViewsNames.Combined);
            if (combinedView == null)
                return;

            foreach (CoveView coveView in coveViews)
            {
                string name = coveView.CreationInformation.Name;
                if (name == CoveViewsNames.Combined || name == CoveViewsNames.LinkedGeometry)
                    continue;
                // The linked geometry view is left out, so link contents shown only there do not
                // count as visible here.
                visibleElements.AddRange(viewsHelpers.GetAllElementsByViewExceptLinks(coveView.RevitView));
            }

            List<Element> columns = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_StructuralColumns)
                .ToElements()
                .ToList();
            visibleElements.AddRange(columns);

            List<Element> additionalElements = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfCategoryId(new ElementId(BuiltInCategory.OST_ShaftOpening))
                .ToElements()
                .ToList();
            visibleElements.AddRange(additionalElements);

            View3D combinedRevitView = combinedView.RevitView;
            // Distinct keeps each id once, since the same element can be visible in several views.
            List<ElementId> visibleIds = visibleElements.Select(e => e.Id).Distinct().ToList();
            List<ElementId> hideableIds = new FilteredElementCollector(document, combinedRevitView.Id)
                .WhereElementIsNotElementType()
                .Where(element => element.CanBeHidden(combinedRevitView))
                .Select(e => e.Id)
                .ToList();

            List<ElementId> idsToUnhide = new List<ElementId>();
            // The collector overload that takes an id list rejects an empty list, hence this
            // guard.
            if (visibleIds.Any())
            {
                // Only ids already hidden in the combined view are unhidden, so elements hidden
                // earlier but now visible elsewhere reappear.
                idsToUnhide = new FilteredElementCollector(document, visibleIds)
                    .WhereElementIsNotElementType()
                    .Where(element => element.IsHidden(combinedRevitView))
                    .Select(e => e.Id)
                    .ToList();
            }
            if (idsToUnhide.Count > 0)
                combinedRevitView.UnhideElements(idsToUnhide);

            // Example: if the combined view can hide ids {1,2,3} and ids {2,5} are visible
            // elsewhere, ids 1 and 3 are hidden, and 5 is ignored because it is not in that view.
            List<ElementId> idsToHide = hideableIds.Except(visibleIds).ToList();
            if (idsToHide.Count > 0)
                combinedRevitView.HideElements(idsToHide);
        }

        /// <summary>
        /// Linear scan of the element's parameters for one whose id matches a built-in parameter
        /// value; returns the first match, or null.
        /// </summary>
        private static Parameter GetParameterById(Element element, int parameterId)
        {
            foreach (Parameter parameter in element.Parameters)
            {
                if (parameter.Id.IntegerValue == parameterId)
                    return parameter;
            }
            return null;
        }

        /// <summary>
        /// True for exterior curtain walls and for any curtain system; such hosts are kept visible
        /// alongside the windows, spandrels or doors they carry.
        /// </summary>
        private static bool IsExteriorCurtainHost(Wall wall, CurtainSystem curtainSystem)
        {
            return (wall != null && wall.WallType.Function == WallFunction.Exterior && wall.WallType.Kind == WallKind.Curtain)
                || curtainSystem != null;
        }

        /// <summary>
        /// Keeps windows and curtain panels hosted by an exterior wall of any kind or by a curtain
        /// system. Curtain panels whose type parameter holds a value at or below zero are rejected
        /// here and handled as spandrels instead.
        /// </summary>
        private static bool IsWindowElement(Element element, HashSet<ElementId> parentIds)
        {
            Category category = element.Category;
            if (category == null)
                return false;

            HostObject host = null;
            FamilyInstance familyInstance = element as FamilyInstance;
            int categoryId = category.Id.IntegerValue;
            if ((categoryId == (int)BuiltInCategory.OST_Windows || categoryId == (int)BuiltInCategory.OST_CurtainWallPanels) && familyInstance != null)
                host = familyInstance.Host as HostObject;

            // A panel with no such parameter, or no value in it, passes this check, so it can
            // count as a window while never counting as a spandrel.
            if (categoryId == (int)BuiltInCategory.OST_CurtainWallPanels)
            {
                Panel panel = element as Panel;
                if (panel == null)
                    return false;
                PanelType panelType = panel.PanelType;
                if (panelType == null)
                    return false;
                Parameter parameter = GetParameterById(panelType, PanelTypeValueParameterId);
                if (parameter != null && parameter.HasValue)
                {
                    // Example: a panel type holding 0.6 continues to the host check; one holding 0
                    // is rejected and hidden in this view.
                    if (parameter.AsDouble() <= 0d)
                        return false;
                }
            }

            // Windows or panels hosted by floors, roofs or interior walls stop here; roof-hosted
            // ones are covered by the skylights entry.
            if (host == null)
                return false;

            Wall wall = host as Wall;
            CurtainSystem curtainSystem = host as CurtainSystem;
            if (IsExteriorCurtainHost(wall, curtainSystem))
            {
                // The host is kept only when it is a curtain host; a window in a plain exterior
                // wall is kept while the wall itself is hidden.
                ElementId hostId = host.Id;
                if (!parentIds.Contains(hostId))
                    parentIds.Add(hostId);
            }

            return (wall != null && wall.WallType.Function == WallFunction.Exterior) || curtainSystem != null;
        }

        /// <summary>
        /// Keeps curtain panels whose type parameter holds a value at or below zero, the mirror of
        /// the window test. Unlike windows, a spandrel is kept even without a host or with an
        /// interior host; only curtain hosts are added to parentIds.
        /// </summary>
        private static bool IsSpandrelElement(Element element, HashSet<ElementId> parentIds)
        {
            Category category = element.Category;
            if (category == null)
                return false;
            if (category.Id.IntegerValue != (int)BuiltInCategory.OST_CurtainWallPanels)
                return false;

            Panel panel = element as Panel;
            if (panel == null)
                return false;
            PanelType panelType = panel.PanelType;
            if (panelType == null)
                return false;
            Parameter parameter = GetParameterById(panelType, PanelTypeValueParameterId);
            if (parameter == null || !parameter.HasValue)
                return false;
            if (parameter.AsDouble() > 0d)
                return false;

            HostObject host = panel.Host as HostObject;
            if (host != null)
            {
                Wall wall = host as Wall;
                CurtainSystem curtainSystem = host as CurtainSystem;
                if (IsExteriorCurtainHost(wall, curtainSystem))
                {
                    ElementId hostId = host.Id;
                    if (!parentIds.Contains(hostId))
                        parentIds.Add(hostId);
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps doors whose type has the function parameter and a Function value shown as
        /// Exterior, when they sit in an exterior wall or a curtain system.
        /// </summary>
        private static bool IsExteriorDoorElement(Element element, HashSet<ElementId> parentIds)
        {
            Category category = element.Category;
            if (category == null)
                return false;

            HostObject host = null;
            FamilyInstance familyInstance = element as FamilyInstance;
            if (category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
                // The type is read from Globals.DbDoc, not from the element's own document, so it
                // depends on that global pointing at the document being filtered.
                Element doorType = Globals.DbDoc.GetElement(element.GetTypeId());
                Parameter parameter = GetParameterById(doorType, DoorTypeParameterId);
                Parameter functionParameter = doorType.LookupParameter("Function");
                // AsValueString gives the display text, so the comparison depends on that text
                // being exactly Exterior.
                if (parameter != null && functionParameter != null && functionParameter.AsValueString() == "Exterior")
                    host = familyInstance.Host as HostObject;
            }

            if (host == null)
                return false;

            Wall wall = host as Wall;
            CurtainSystem curtainSystem = host as CurtainSystem;
            if (IsExteriorCurtainHost(wall, curtainSystem))
            {
                ElementId hostId = host.Id;
                if (!parentIds.Contains(hostId))
                    parentIds.Add(hostId);
            }

            // Same return rule as windows: an exterior wall of any kind or any curtain system;
            // curtain hosts were also added to parentIds above.
            return (wall != null && wall.WallType.Function == WallFunction.Exterior) || curtainSystem != null;
        }
    }
}
