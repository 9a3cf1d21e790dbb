/*
 * Links exported surface elements to the doors, windows, curtain mullions and curtain panels they
 * host, writing the ids back onto FlatSurfaceElement objects held in the context's ExportData
 * lists. Handle first matches doors and windows to hosts by HostId, then walks the curtain walls
 * visible in the export 3D views. For each curtain wall it finds the flat elements that wall hosts
 * and uses their bounding boxes in the active view to pick out intersecting grid members. Both
 * steps edit the objects in ExportData in place and find nothing when it holds no
 * FlatSurfaceElement lists.
 */
using Autodesk.Revit.DB;
using SelsaVex.Models;

namespace SelsaVex.Managers.Export;

internal class AssociationHandler : IBaseDocumentHandler
{
    public void Handle(Document document, ExportContext context)
    {
        SolveWallAssociations(context);
        SolveMullionsAndPanels(document, context);
    }

    private static void SolveWallAssociations(ExportContext context)
    {
        // The default list applies only when the key is missing. The as cast yields null when the
        // stored value is another type, which is the only way both lists can be null.
        var windows = context.ExportData.GetValueOrDefault("windows", new List<FlatSurfaceElement>()) as List<FlatSurfaceElement>;
        var doors = context.ExportData.GetValueOrDefault("doors", new List<FlatSurfaceElement>()) as List<FlatSurfaceElement>;
        if (windows == null && doors == null)
            return;

        foreach (var data in context.ExportData.Values)
            if (data is List<FlatSurfaceElement> flatElements)
                foreach (var element in flatElements)
                {
                    // Every element in every list is checked, so a door with HostId 42 is listed
                    // on whichever element has Id 42. When the doors list exists, no match leaves
                    // Doors unchanged.
                    var doorsHost = doors?.Where(x => x.Id.HasValue && x.HostId == element.Id).Select(x => x.Id.Value).ToList();
                    if (doorsHost?.Count != 0)
                        element.Doors = doorsHost;
                    var windowsHost = windows?.Where(x => x.Id.HasValue && x.HostId == element.Id).Select(x => x.Id.Value).ToList();
                    if (windowsHost?.Count != 0)
                        element.Windows = windowsHost;
                }
    }

    private static void SolveMullionsAndPanels(Document document, ExportContext context)
    {
        var elementsInView = GetAllExposedElements(document);
        var walls = elementsInView.OfType<Wall>().ToList();
        foreach (var wall in walls)
        {
            // Only walls with a curtain grid can own mullions or panels.
            if (wall.CurtainGrid is not CurtainGrid curtainGrid)
                continue;
            var hostElements = FindElementsWithHost(wall.Id.Value, context);
            if (hostElements == null || hostElements.Count == 0)
                continue;
            var panels = curtainGrid.GetPanelIds().ToList();
            var mullions = curtainGrid.GetMullionIds().ToList();
            foreach (var flatElement in hostElements)
                if (flatElement.Id.HasValue)
                {
                    // Any element whose bounding box touches the hosted element's box in the
                    // active view becomes a candidate.
                    var outline = document.GetElement(new ElementId(flatElement.Id.Value)).get_BoundingBox(document.ActiveView);
                    var outlineFilter = new BoundingBoxIntersectsFilter(new Outline(outline.Min, outline.Max));
                    var elementIds = elementsInView.Select(x => x.Id).ToHashSet();
                    var intersections = new FilteredElementCollector(document)
                        .WhereElementIsNotElementType()
                        .WherePasses(outlineFilter)
                        .Select(x => x.Id)
                        .Where(elementIds.Contains)
                        .Where(x => x.Value != flatElement.Id)
                        .ToList();
                    var intersectionElementsValues = intersections.Select(x => x.Value).ToHashSet();
                    // Intersecting ids are narrowed to this wall's own grid members, so a
                    // neighbouring wall's mullions are ignored. Empty results leave Mullions and
                    // Panels as they were.
                    var intersectionsMullions = mullions.Where(m => intersectionElementsValues.Contains(m.Value)).ToList();
                    var intersectionsPanel = panels.Where(p => intersectionElementsValues.Contains(p.Value)).ToList();
                    if (intersectionsMullions.Count > 0)
                        flatElement.Mullions = intersectionsMullions.Select(z => z.Value).ToList();
                    if (intersectionsPanel.Count > 0)
                        flatElement.Panels = intersectionsPanel.Select(z => z.Value).ToList();
                }
        }
    }

    private static List<Element> GetAllExposedElements(Document doc)
    {
        // Collects elements from the filtered view of every export type that exists as a 3D view
        // in the document.
        var existingView3Ds = Enumeration.GetAll<ExportType>().Select(t => t.FilteredView).GetExistingView3Ds(doc).ToList();
        var exposedElements = new List<Element>();
        foreach (var view in existingView3Ds)
        {
            // Get all visible elements in the view
            var checkedIn3DViewList = new FilteredElementCollector(doc, view.Id)
                 .WhereElementIsNotElementType()
                 .Where(x => x.Category is not null &&
                     x.Category.BuiltInCategory != BuiltInCategory.OST_Toposolid &&
                     x.IsHidden(view) == false &&
                     x.CanBeHidden(view) == true
                 ).ToList();
            // Except skips elements already gathered from earlier views under default equality, so
            // overlapping views do not add the same entry again.
            exposedElements.AddRange(checkedIn3DViewList.Except(exposedElements));
        }
        return exposedElements;
    }

    private static List<FlatSurfaceElement> FindElementsWithHost(long hostId, ExportContext context)
    {
        List<FlatSurfaceElement> results = new();
        // Searches every FlatSurfaceElement list, whatever its key, for elements whose HostId
        // matches the wall.
        foreach (var data in context.ExportData.Values)
            if (data is List<FlatSurfaceElement> flatElements)
                results.AddRange(flatElements.Where(x => x.HostId == hostId));

        return results;
    }
}
