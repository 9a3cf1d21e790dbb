/*
 * Builds and maintains a set of named Revit 3D views, each showing one group of building elements
 * for energy analysis. The table CoveViewCreationInformations pairs each view kind with an element
 * filter. FilterCoveView runs that filter over a view's elements and hides the rejected ones,
 * except the host elements the filter records as parents. The lookup methods find these views by
 * exact name, or by substring in GetCreatedCoveViews. The create methods make any views that are
 * missing and then rebuild the Combined view, which shows the union of what the other export views
 * show.
 */
namespace SelsaVex.Services.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using SelsaVex.Models;

class CoveViewHelpers
{
	/// <summary>
	/// Table of per-view rules. FilterCoveView calls each ElementFilter once per element in the
	/// view: true keeps the element visible, and false hides it unless its id was added to
	/// parentIds. A filter adds a host's id there so the host stays visible even though the filter
	/// rejected the host itself. The lookups use FirstOrDefault, so the first entry matching a view
	/// type or export type wins.
	/// </summary>
	public static readonly List<CoveViewCreationInformation> CoveViewCreationInformations = new()
	{

		new()
		{
			ViewType = CoveViewEnum.Roofs,
			ExportType = CoveExportType.Roofs,
			ElementFilter = (element, parentIds) =>
			{
				var category = element.Category;
				if (category is null) return false;

				// A roof is kept only when it has no curtain grid. A glazed roof is hidden here,
				// but the Skylights view keeps it visible as a parent of its panels.
				if (category.Id.IntegerValue == (int)BuiltInCategory.OST_Roofs)
				{
					CurtainGridSet? curtainGrids = null;
					// Only footprint and extrusion roofs are checked for grids. Any other roof
					// class leaves curtainGrids null and is accepted.
					if (element is FootPrintRoof footprint) curtainGrids = footprint.CurtainGrids;
					if (element is ExtrusionRoof extrusion) curtainGrids = extrusion.CurtainGrids;

					if (curtainGrids != null && !curtainGrids.IsEmpty)
						return false;
					else return true;
				}
				else return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.SkyLights,
			ExportType = CoveExportType.Skylights,
			ElementFilter = (element, parentIds) =>
			{
				var category = element.Category;
				if (category is null) return false;

				RoofBase? host = null;
				// Only windows and curtain wall panels whose FamilyInstance host is a roof count
				// as skylights. Any other host leaves host null and the element is rejected.
				if (
					(category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows || category.Id.IntegerValue == (int)BuiltInCategory.OST_CurtainWallPanels)
				&& element is FamilyInstance fi)
				{
					Element? fiHost = fi.Host;
					if (fiHost != null) host = fiHost as RoofBase;
				}

				if (host != null)
				{
					CurtainGridSet? curtainGrids = null;
					if (host is FootPrintRoof footprint) curtainGrids = footprint.CurtainGrids;
					if (host is ExtrusionRoof extrusion) curtainGrids = extrusion.CurtainGrids;
					// The roof is kept visible only when it carries a curtain grid, because a
					// gridded roof is rejected by its own filter when this view is filtered.
					if (curtainGrids != null && !curtainGrids.IsEmpty)
					{
						ElementId hostId = host.Id;
						if (!parentIds.Contains(hostId)) parentIds.Add(hostId);
					}

					// Every roof-hosted window or panel is accepted, whether or not its roof was
					// recorded as a parent.
					return true;
				}
				else return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.Floors,
			ExportType = CoveExportType.Floors,
			ElementFilter = (element, parentIds) => {
				var category = element.Category;
				if(category is null) return false;

				// Floors, shaft openings and building pads all count as floors. Every other
				// category is hidden.
				if(category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors)
				{
					return true;
				}
				else if(category.Id.IntegerValue == (int)BuiltInCategory.OST_ShaftOpening)
				{
					return true;
				}
				else if(category.Id.IntegerValue == (int)BuiltInCategory.OST_BuildingPad)
				{
					return true;
				}
				else return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.Windows,
			ExportType = CoveExportType.Windows,
			ElementFilter = (element, parentIds) =>
			{
				var category = element.Category;
				if (category is null) return false;

				Autodesk.Revit.DB.HostObject? host = null;
				if ((
                    category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows
                    || category.Id.IntegerValue == (int)BuiltInCategory.OST_CurtainWallPanels)
                    && element is FamilyInstance fi)
				{
					host = fi.Host as Autodesk.Revit.DB.HostObject;
				}

				// A curtain panel is rejected when its type height has a value of zero or less.
				// Those panels are the ones the Spandrels filter accepts. A panel with no height
				// value passes this check.
				if (category.Id.IntegerValue == (int)BuiltInCategory.OST_CurtainWallPanels)
				{
					if (element is not Panel panel) return false;
					PanelType panelType = panel.PanelType;
					if (panelType is null) return false;
					Parameter height = panelType.get_Parameter(BuiltInParameter.GENERIC_HEIGHT);
					if (height is not null && height.HasValue)
					{
						double heightValue = height.AsDouble();
						if (heightValue <= 0) return false;
					}
				}


				if (host is not null)
				{
					/// Because of weird Revit behaviours with regards to windows in glass curtain walls, only
					/// windows that are not in glass curtain walls will be exported for the app.
					///
					/// Windows inside Glass curtain walls behave in a very weird way compared to 
					/// normal windows in Revit and are therefore excluded by default. Be careful with this!
					Wall? wall = host as Wall;
					CurtainSystem? curtainSystem = host as CurtainSystem;

					// && binds tighter than ||, so this reads (exterior, non-curtain wall) ||
					// curtain system. Only those hosts are kept visible as parents.
					if (wall is not null && wall.WallType.Function == WallFunction.Exterior && wall.WallType.Kind != WallKind.Curtain || curtainSystem is not null)
					{
						ElementId id = host.Id;
						if (!parentIds.Contains(id))
						{
							parentIds.Add(id);
						}
					}

					// This test differs from the one above: a window in an exterior curtain wall
					// is accepted, but its curtain wall host is not added to parentIds and so gets
					// hidden.
					if (wall is not null && wall.WallType.Function == WallFunction.Exterior || curtainSystem is not null)
					{
						return true;
					}
				}

				return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.ExteriorWalls,
			ExportType = CoveExportType.ExteriorWalls,
			ElementFilter = (element, parentIds) => {
				if(element is not Wall wall) return false;

				WallType type = wall.WallType;
				if (type.Kind != WallKind.Curtain && type.Function == WallFunction.Exterior)
				{
					// A wall that belongs to a stacked wall also keeps its owner visible. The
					// HashSet in FilterCoveView ignores a second Add of the same id.
					ElementId stackedOwnerId = wall.StackedWallOwnerId;
					if (null != stackedOwnerId && ElementId.InvalidElementId != stackedOwnerId)
					{
						parentIds.Add(stackedOwnerId);
					}
					return true;
				}
				else return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.InteriorWalls,
			ExportType = CoveExportType.InteriorWalls,
			ElementFilter = (element, parentIds) => {
				if(element is not Wall wall) return false;

				WallType type = wall.WallType;
				// Only non-curtain walls whose type function is Interior are accepted.
				if (type.Kind != WallKind.Curtain && type.Function == WallFunction.Interior) return true;
				else return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.ShadingDevices,
			ExportType = CoveExportType.ShadingDevices,
			ElementFilter = (element, parentIds) => {
				var category = element.Category;
				if(category is null) return false;

				FamilyInstance? instance = element as FamilyInstance;
				HostObject? host = null;
				// Curtain wall mullions with a HostObject host count as shading devices, and their
				// host is kept visible. A mullion with no host object is hidden.
				if(category.Id.IntegerValue == (int)BuiltInCategory.OST_CurtainWallMullions && instance is not null)
				{
					host = instance.Host as HostObject;
				}

				if(host is null)
				{
					return false;
				}
				else
				{
					ElementId id = host.Id;
					if (!parentIds.Contains(id)) parentIds.Add(id);
					return true;
				}
			}
		},


		new()
		{
			ViewType = CoveViewEnum.Spandrels,
			ExportType = CoveExportType.Spandrels,
			ElementFilter = (element, parentIds) => {
				var category = element.Category;
				if(category is null) return false;
				if(category.Id.IntegerValue != (int)BuiltInCategory.OST_CurtainWallPanels) return false;
				if(element is not Panel panel) return false;
				PanelType panelType = panel.PanelType;
				if (panelType is null) return false;
				// Spandrels are curtain panels whose type has a height value of zero or less. A
				// missing parameter or an empty value rejects the panel. For example, a height of
				// 0.0 passes, and 3.5 is rejected here but accepted by the Windows filter.
				Parameter height = panelType.get_Parameter(BuiltInParameter.GENERIC_HEIGHT);
				if (height is null) return false;
				if (!height.HasValue) return false;
				double heightValue = height.AsDouble();
				if (heightValue > 0) return false;

				HostObject? host = panel.Host as HostObject;
				if (host is not null)
				{
					Wall? wall = host as Wall;
					CurtainSystem? curtainSystem = host as CurtainSystem;
					if (wall is not null && wall.WallType.Function == WallFunction.Exterior && wall.WallType.Kind != WallKind.Curtain || curtainSystem is not null)
					{
						ElementId id = host.Id;
						if (!parentIds.Contains(id))
						{
							parentIds.Add(id);
						}
					}
				}

				return true;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.OutdoorFloor,
			ExportType = CoveExportType.OutdoorFloors,
			ElementFilter = (element, parentIds) => {
                // Accepts no element, so every hideable element is hidden when this view is
                // filtered.
                return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.ExteriorDoors,
			ExportType = CoveExportType.ExteriorDoors,
			ElementFilter = (element, parentIds) =>
			{
			    var category = element.Category;
				if(category is null) return false;

				HostObject? host = null;
				if(category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors && element is FamilyInstance fi)
				{
				    // The door's type is fetched from Globals.DbDoc rather than from a parameter
				    // of this filter. A type without a type-mark parameter rejects the door.
				    var param = Globals.DbDoc.GetElement(element.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
					if (param is null)
					{
						return false;
					}
					else if (Globals.DbDoc.GetElement(element.GetTypeId()).LookupParameter("Function") != null &&
						Globals.DbDoc.GetElement(element.GetTypeId()).LookupParameter("Function").AsValueString() == "Exterior")
					{
						host = fi.Host as HostObject;                        
                    }
				}

				if(host is not null)
				{
					/// Because of weird Revit behaviours with regards to windows in glass curtain walls, only
					/// windows that are not in glass curtain walls or upwards curtain system will be exported for the app.
					///
					/// Windows inside Glass curtain walls behave in a very weird way compared to 
					/// normal windows in Revit and are therefore excluded by default. Be careful with this!
					Wall? wall = host as Wall;
					CurtainSystem? curtainSystem = host as CurtainSystem;

					// Same precedence as in the Windows filter: an exterior non-curtain wall or a
					// curtain system is kept visible as the door's host.
					if (wall is not null && wall.WallType.Function == WallFunction.Exterior && wall.WallType.Kind != WallKind.Curtain || curtainSystem is not null)
					{
						ElementId id = host.Id;
						if (!parentIds.Contains(id))
						{
							parentIds.Add(id);
						}
					}

					if (wall is not null && wall.WallType.Function == WallFunction.Exterior || curtainSystem is not null)
					{
						return true;
					}
				}

				return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.Furniture,
			ExportType = CoveExportType.Furniture,
			ElementFilter = (element, parentIds) => {
				var category = element.Category;
				if (category is null) return false;

				// Both loose furniture and furniture systems are accepted.
				if (category.Id.IntegerValue == (int)BuiltInCategory.OST_Furniture 
                 || category.Id.IntegerValue == (int)BuiltInCategory.OST_FurnitureSystems)
				{
					return true;
				}
				else return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.BelowGradeWalls,
			ExportType = CoveExportType.BelowGradeWalls,
			ElementFilter = (element, parentIds) => {
				if(element is not Wall wall) return false;

				WallType type = wall.WallType;
				// Walls whose type function is Foundation or Retaining are accepted, and curtain
				// walls are excluded.
				if (type.Kind != WallKind.Curtain && (type.Function == WallFunction.Foundation || type.Function == WallFunction.Retaining)) return true;
				else return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.LinkedGeometry,
			ElementFilter = (element, parentIds) => {
				var category = element.Category;
				if(category is null) return false;

				// This entry sets no ExportType, so GetExistingExportCoveViews(…, true) drops it.
				// When this view is filtered, FilterCoveView uses HideElementsInLinks instead of
				// hiding by this filter.
				if(category.Id.IntegerValue == (int)BuiltInCategory.OST_RvtLinks)
				{
					return true;
				}

				return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.Combined,
			ElementFilter = (element, parentIds) => {
				var category = element.Category;
				if(category is null) return false;

				// Accepts every categorized element, but FilterCoveView returns before hiding
				// anything in the Combined view. Its contents come from FilterCombinedView
				// instead.
				return true;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.Rooms,
			ExportType = CoveExportType.Rooms,
			ElementFilter = (element, parentIds) => {
				var category = element.Category;
				if(category is null) return false;

				// Rooms have an entry here, but CreateCoveView returns null for this type and
				// CreateMissingCoveViews skips it.
				if(category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms)
				{
					return true;
				}
				return false;
			}
		},


		new()
		{
			ViewType = CoveViewEnum.Columns,
			ExportType = CoveExportType.Columns,
			ElementFilter = (element, parentIds) => {
				var category = element.Category;
				if(category is null) return false;
				// Only structural columns are accepted. CreateMissingCoveViews never creates this
				// view, but FilterCombinedView adds every structural column to the Combined view.
				if(category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns)
				{
					return true;
				}
				return false;
			}
		},
	};

	/// <summary>
	/// Finds the view for an export type by exact name match. It returns null when no table entry
	/// has that export type, or when the view is missing and creation is not allowed.
	/// </summary>
	internal static CoveView? GetCoveViewForType(Document document, CoveExportType type, bool createIfNotExisting)
	{
		var info = CoveViewCreationInformations.FirstOrDefault(x => x.ExportType == type);
        
		if (info == null) 
			return null;

		// The first non-type element that is a View3D with exactly the expected name is used.
		var view = new FilteredElementCollector(document).WhereElementIsNotElementType().FirstOrDefault(x => x is View3D && x.Name == info.ViewType.GetRevitViewname());
		if (view is not View3D v3d)
		{
			if (!createIfNotExisting) return null;
			// else, create the view, if that is allowed.
			return CreateCoveView(document, info);
		}
		return new CoveView(v3d, info);
	}

	internal static List<CoveView> GetExistingExportCoveViews(Document document, bool exportTypeOnly)
	{
		var coveViews = new List<CoveView>();
		var views = new FilteredElementCollector(document).WhereElementIsNotElementType().OfClass(typeof(View3D)).OfType<View3D>().ToList();
		// Joins each 3D view's name to each CoveViewEnum value's Revit name. A view whose name
		// matches no enum value is dropped, and the creation information is the first table entry
		// with that view type.
		coveViews = views.Join(Enum.GetValues<CoveViewEnum>(),
							   a => a.Name,
							   b => b.GetRevitViewname(),
							   (a, b) => new CoveView(a, CoveViewCreationInformations.FirstOrDefault(x => x.ViewType == b)))
		                .ToList();

		// When true, only views whose creation information sets an ExportType are kept, which
		// removes LinkedGeometry and Combined.
		if(exportTypeOnly)
			coveViews = coveViews.Where(z => z.CreationInformation.ExportType is not null).ToList();
            
		return coveViews;
	}

	internal static CoveView? GetActiveCoveView(Document document)
	{
		// Returns null when the active view is not 3D or its name matches no table entry exactly.
		var currentView3d = document.ActiveView as View3D;

		if (currentView3d is null)
			return null;
		else
		{
			var creationInformation = CoveViewCreationInformations.FirstOrDefault(x => x.ViewType.GetRevitViewname() == currentView3d.Name);
			if (creationInformation == null) return null;
			var coveView = new CoveView(currentView3d, creationInformation);
			return coveView;
		}
	}

	internal static List<View> GetCreatedCoveViews(Document document)
	{
		List<View> coveViewsList = new();
		var views = new FilteredElementCollector(document)
			.WhereElementIsNotElementType()
			.Where(element => element is View3D)
			.Cast<View3D>()
			.ToList();

		foreach (var item in CoveViewCreationInformations)
		{
			var coveView = item.ViewType;
			foreach (var view in views)
			{
				// Matches by substring, so a view whose name merely contains a cove view name also
				// counts. Names are never tested against the Rooms entry.
				if (view.Name.Contains(coveView.GetRevitViewname()) && coveView != CoveViewEnum.Rooms)
				{
					coveViewsList.Add(view);
				}
			}
		}

		return coveViewsList;
	}

	/// <summary>
	/// Returns false when nothing was created. Otherwise it creates each missing view and then
	/// rebuilds the Combined view.
	/// </summary>
	internal static bool CreateMissingCoveViews(Document document)
	{
		var existingNames = new HashSet<string>(new FilteredElementCollector(document).WhereElementIsNotElementType().Where(element => element is View3D).Select(x => { return x.Name; }));
		var masterList = new List<CoveViewCreationInformation>();
		foreach (var item in CoveViewCreationInformations)
		{
			var coveView = item.ViewType;
			// Views that already exist by exact name are skipped, and Columns and Rooms views are
			// never created here.
			if (existingNames.Contains(coveView.GetRevitViewname()) || coveView == CoveViewEnum.Columns || coveView == CoveViewEnum.Rooms)
			{
				continue;
			}
			masterList.Add(item);
		}
		if (!(masterList.Count > 0))
			return false;

		else
		{
			foreach (var item in masterList)
			{
				CreateCoveView(document, item);
			}

			// This must run after all views are created, because the Combined view is built from
			// the contents of the other export views.
			FilterCombinedView(document);
			return true;
		}
	}

	internal static void RefreshView(CoveView coveView)
	{
		var view = coveView.RevitView;
		var document = view.Document;
		// Opens its own transaction. Any exception during filtering rolls the transaction back and
		// is rethrown, and a transaction that fails to start also throws.
		using (Transaction transaction = new(document))
		{
			if (transaction.Start("Refresh Energy Analysis active view.") == TransactionStatus.Started)
			{
				try
				{
					// The Combined view is rebuilt from the other views rather than from its own
					// filter, and the user is told so first.
					if (view.Name == CoveViewEnum.Combined.GetRevitViewname())
					{
						TaskDialog.Show("Energy Analysis", "Refreshing the combined view will update the view to match visible geometry in all Energy Analysis views.");
						FilterCombinedView(document);
					}
					else
					{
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
			else
			{
				throw new Exception("Revit transaction couldn't be initiated.");
			}
		}
	}

	/// <summary>
	/// Returns true when any table entry has this export type.
	/// </summary>
	internal static bool TypeIsViewSpecific(CoveExportType type)
	{
		var info = CoveViewCreationInformations.FirstOrDefault(x => x.ExportType == type);
		return info is null ? false : true;
	}

	private static CoveView? CreateCoveView(Document document, CoveViewCreationInformation creationInformation)
	{
		// Uses the first ViewFamilyType of the three-dimensional family. This runs before the
		// Rooms check, so a document without one throws even for Rooms.
		ElementId? id = new FilteredElementCollector(document)
						.OfClass(typeof(ViewFamilyType))
						.Cast<ViewFamilyType>()
						.Where(vft => vft.ViewFamily == ViewFamily.ThreeDimensional)
						.FirstOrDefault()?.Id;

		if (null == id)
			throw new Exception("No suitable View3D type could be found in the document.");

		if (creationInformation.ViewType == CoveViewEnum.Rooms)
		{
			return null;
		}

		View3D view = View3D.CreateIsometric(document, id);
		// The view is named with the enum's Revit name, which is how every lookup in this class
		// finds it again.
		view.Name = creationInformation.ViewType.GetRevitViewname();
		CoveView coveView = new CoveView(view, creationInformation);
		FilterCoveView(coveView);
		return coveView;
	}

	/// <summary>
	/// Creates a Generic Model DirectShape from each placed room's closed shell and colours its
	/// projection lines in the given view. It then hides these shapes in every view from
	/// GetCreatedCoveViews.
	/// </summary>
	public static void CreateRoomBoundary(Document doc, View view)
	{
		List<Element> collection = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Rooms).ToList();
		List<ElementId?> allDirectShapes = new List<ElementId?>();
		ElementId directShapeCatId = new ElementId(BuiltInCategory.OST_GenericModel);
		foreach (Element e in collection)
		{
			var room = e as Room;
			// A room with zero perimeter has no boundary and is skipped.
			if (room!.Perimeter == 0) continue;

			var area = room.Area;

			Color color = null;
			// Rooms with an area of 43.0556 or less in internal units get red lines and larger
			// rooms get green. For example, 40.0 is red and 50.0 is green.
			if (area <= 43.0556)
			{
				color = new Color(255, 0, 0);
			}
			else
			{
				color = new Color(0, 255, 0);
			}

			// A failure for one room is swallowed, so the remaining rooms are still processed and
			// only the shapes that succeeded are hidden.
			try
			{
				var closedShell = room.ClosedShell;
				DirectShape ds = DirectShape.CreateElement(doc, directShapeCatId);
				ds.ApplicationId = doc.Application.ActiveAddInId.ToString();
				ds.SetShape(closedShell.ToList());
				ds.Name = "Room volume for " + room.Name;
				OverrideGraphicSettings ogs = new OverrideGraphicSettings();
				ogs.SetProjectionLineColor(color);
				view.SetElementOverrides(ds.Id, ogs);
				allDirectShapes.Add(ds.Id);
            }
            catch(Exception)
            {
			}
		}

		// Nothing is hidden when no shape was created.
		if (allDirectShapes.Count == 0)
			return;

		var views = GetCreatedCoveViews(doc);
		foreach (var item in GetCreatedCoveViews(doc))
		{
			item.HideElements(allDirectShapes);
		}
	}

	/// <summary>
	/// Draws a model line from p to q on a sketch plane through p and colours it in the view. It
	/// returns null when the line cannot be built.
	/// </summary>
	private static ModelCurve? CreateModelLine(Document doc, XYZ p, XYZ q, Color color, View view)
	{
		XYZ normal;
		// The plane normal is chosen so the plane contains the segment. For example, p=(0,0,0) and
		// q=(0,5,2) share X, so the plane x=0 with normal BasisX holds both points. With neither X
		// nor Y shared, a horizontal plane is used.
		if (p.X == q.X)
		{
			normal = XYZ.BasisX;
		}
		else if (p.Y == q.Y)
		{
			normal = XYZ.BasisY;
		}
		else
		{
			normal = XYZ.BasisZ;
		}

		Plane plane = Plane.CreateByNormalAndOrigin(normal, p);
		SketchPlane sketchPlane = SketchPlane.Create(doc, plane);
		Line line = null;
		try
		{
			// Line.CreateBound throws for points that are too close together, and that case
			// returns null.
			line = Line.CreateBound(p, q);
		}
		catch (Exception)
		{
		}

		if (null == line)
		{
			return null;
		}

		ModelCurve modelLine = doc.Create.NewModelCurve(line, sketchPlane);

		OverrideGraphicSettings ogs = new OverrideGraphicSettings();
		ogs.SetProjectionLineColor(color);
		view.SetElementOverrides(modelLine.Id, ogs);
		return modelLine;
	}

	public static void FilterCoveView(CoveView coveV)
	{
		View3D view3D = coveV.RevitView;
		Document document = view3D.Document;
		var creationInformation = coveV.CreationInformation;

		HashSet<ElementId> parentIds = [];
		List<ElementId> elementsToHide = new FilteredElementCollector(document, view3D.Id)
			.WhereElementIsNotElementType()
			.Where(element => !creationInformation.ElementFilter(element, parentIds) && element.CanBeHidden(view3D))
			.Select(element => element.Id).ToList();

		// Removes parent hosts from the hide list. For example, if a window rejects its exterior
		// wall and records it, the wall stays visible.
		elementsToHide = elementsToHide.Where(id => !parentIds.Contains(id)).ToList();

		if (view3D.Name == CoveViewEnum.LinkedGeometry.GetRevitViewname())
		{
			HideElementsInLinks(document, view3D);
		}
		else if (view3D.Name == CoveViewEnum.Combined.GetRevitViewname())
		{
			// The Combined view is never hidden by its own filter; FilterCombinedView manages it.
			return;
		}
		else
		{
			// Only elements are hidden here, and nothing is unhidden, so elements hidden earlier
			// stay hidden on refresh.
			if(elementsToHide.Count > 0)
			{
				view3D.HideElements(elementsToHide);
			}
			if (view3D.Name == CoveViewEnum.Windows.GetRevitViewname())
			{
				// After elements are hidden, window subcategories are adjusted so that window
				// glass projection shows while mullions and curtain systems are hidden.
				SetVisibilityInWindows(document, view3D);

				var handledCategories = new List<Category>();
				if(elementsToHide.Count > 0)
				{
					foreach (var item in elementsToHide)
					{
						var element = document.GetElement(item);

						// For each window-category element that was hidden, every subcategory of
						// that category is unhidden once. handledCategories prevents repeating
						// this for each element of the same category.
						if (element.Category != null && element.Category.CategoryType == CategoryType.Model && element.Category.Name.ToLower() == "windows")
						{
							if (handledCategories.Contains(element.Category))
							{
								continue;
							}

							handledCategories.Add(element.Category);
							foreach (Category subcat in element.Category.SubCategories)
							{
								if (subcat == null || subcat.Id == ElementId.InvalidElementId)
								{
									continue;
								}
								view3D.SetCategoryHidden(subcat.Id, false);
							}
						}
					}
				}
			}
		}
	}

	private static void SetVisibilityInWindows(Document document, View3D view3D)
	{
		// Window Panel Mullions
		Category windowCategory = Category.GetCategory(document, BuiltInCategory.OST_Windows);
		// Only the glass projection subcategory is listed as visible.
		List<int> subcategoriesVisibles = new() { (int)BuiltInCategory.OST_WindowsGlassProjection };
		view3D.SetCategoryHidden(new ElementId(BuiltInCategory.OST_CurtainWallMullions), true);
		view3D.SetCategoryHidden(new ElementId(BuiltInCategory.OST_CurtaSystem), true);

		SetVisibilityBySubCatWindows(view3D, windowCategory, subcategoriesVisibles);
	}

	private static void SetVisibilityBySubCatWindows(View3D view3D, Category category, IEnumerable<int> subCatVisibles)
	{
		foreach (Category subCat in category.SubCategories)
		{
			if (subCat == null || subCat.Id == ElementId.InvalidElementId)
			{
				continue;
			}
			// Subcategories on the list are unhidden. Others are left in whatever state they
			// already have, not hidden.
			bool hidden = subCatVisibles.Contains(subCat.Id.IntegerValue) ? false : true;
			if (!hidden)
			{
				view3D.SetCategoryHidden(subCat.Id, hidden);
			}
		}
	}

	/// <summary>
	/// Shows only categories named by CategoriesVisiblesInLinks among those that are visible now,
	/// then hides every hideable element whose category name does not contain "Link".
	/// </summary>
	private static void HideElementsInLinks(Document document, View view)
	{
		Models.CategoriesVisiblesInLinks categoriesvisibles = new Models.CategoriesVisiblesInLinks(document);
		var allVisibles = GetAllCategoriesVisible(document, view);
		foreach (var item in allVisibles)
		{
			// Categories that do not allow visibility control in this view are skipped, because
			// setting them is not permitted.
			if (!item.get_AllowsVisibilityControl(view))
			{
				continue;
			}
			var isVisible = categoriesvisibles.CategoriesVisibles().Contains(item.Name);
			item.set_Visible(view, isVisible);
		}
		HashSet<ElementId> parentIds = [];
		List<Element> elementsInView = new FilteredElementCollector(document, view.Id)
			.WhereElementIsNotElementType()
			.Where(e => e.Category != null && e.CanBeHidden(view)).ToList();

		List<ElementId> idsToHide = elementsInView.Where(e => !e.Category.Name.Contains("Link")).Select(element => element.Id).ToList();
		idsToHide = idsToHide.Where(id => !parentIds.Contains(id)).ToList();
		if (idsToHide.Any()) view.HideElements(idsToHide);
	}

	private static IEnumerable<Category> GetAllCategoriesVisible(Document document, View view)
	{
		List<Category> categories = new();
		// Reading visibility can throw for some categories. Those are swallowed and left out of
		// the result.
		var catSetting = document.Settings.Categories.GetEnumerator();
		while (catSetting.MoveNext() != false)
		{
			try
			{
				Category category = (Category)catSetting.Current;
				bool visible = category.get_Visible(view);
				if (category.Id != null && visible)
				{
					categories.Add(category);
				}
			}
			catch
			{
			}
		}
		return categories;

	}

	/// <summary>
	/// Makes the Combined view show exactly the elements the other export views show, plus every
	/// structural column and shaft opening in the document. It does nothing when no Combined view
	/// exists.
	/// </summary>
	private static void FilterCombinedView(Document document)
	{
		var viewHelper = new ViewsHelpers(document);
		List<Element> elementsInExportViews = new();
		List<CoveView> exportCoveViews = GetExistingExportCoveViews(document, false);

		CoveView? combinedView = exportCoveViews.FirstOrDefault(cView => cView.CreationInformation.ViewType == CoveViewEnum.Combined);
		if (combinedView is null) return;


		foreach (CoveView cView in exportCoveViews)
		{
			// The Combined and LinkedGeometry views are not sources for the union.
			if (cView.CreationInformation.ViewType == CoveViewEnum.Combined || cView.CreationInformation.ViewType == CoveViewEnum.LinkedGeometry)
			{
				continue;
			}
			elementsInExportViews.AddRange(viewHelper.GetAllElementsByViewExceptLinks(cView.RevitView));
		}

		List<Element> structuralColumns = new FilteredElementCollector(document).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_StructuralColumns).ToElements().ToList();
		elementsInExportViews.AddRange(structuralColumns);
        
		List<Element> shaftOpenings = new FilteredElementCollector(document).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_ShaftOpening).ToElements().ToList();
		elementsInExportViews.AddRange(shaftOpenings);

		// For example, if the sources give {A,B} and the Combined view holds {A,C}: A and B are
		// unhidden if they are hidden there, and C is hidden.
		List<ElementId> visibleIds = elementsInExportViews.Select(e => e.Id).Distinct().ToList();
		List<ElementId> combinedIds = new FilteredElementCollector(document, combinedView.RevitView.Id).WhereElementIsNotElementType().Where(element => element.CanBeHidden(combinedView.RevitView)).Select(e => e.Id).ToList();
		List<ElementId> hiddenIdsInCombined = new List<ElementId>();
		// The id-list collector constructor rejects an empty collection, so it is built only when
		// visibleIds has items.
		if (visibleIds.Any())
			hiddenIdsInCombined = new FilteredElementCollector(document, visibleIds).WhereElementIsNotElementType().Where(element => element.IsHidden(combinedView.RevitView)).Select(e => e.Id).ToList();
        if(hiddenIdsInCombined.Count > 0) combinedView.RevitView.UnhideElements(hiddenIdsInCombined);
		List<ElementId> newIdsToHide = combinedIds.Except(visibleIds).ToList();
		// Only the difference is hidden, so elements already visible and still wanted are left
		// alone.
		if(newIdsToHide.Count > 0) combinedView.RevitView.HideElements(newIdsToHide);
	}
}
