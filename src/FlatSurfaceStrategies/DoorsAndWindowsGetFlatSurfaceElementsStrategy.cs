/*
 * Builds one flat surface element per door or window seen in an exported 3D view, with a triangle
 * mesh, a projected area and, on request, the area of the opening cut in its host.
 * GetFlatSurfaceElements runs a CustomExporter with a MeshCreator context and passes each
 * collected mesh, keyed by its linked element path, to GetFlatSurfaceElement. That method asks
 * FillFromFamilyInstance to rebuild the opening outline from the host and to choose a facing
 * direction and reverse flag. It then filters the exported mesh by that direction, the angle
 * threshold and the minimal area. A failure on one element gives null, and that element is left
 * out.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Clipper2Lib;
using SelsaVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaVex.FlatSurfaceStrategies
{
    class DoorsAndWindowsGetFlatSurfaceElementsStrategy : IGetFlatSurfaceElementsStrategy
    {

        /// <summary>
        /// Starting filter direction, which a host branch in FillFromFamilyInstance may replace;
        /// when it stays null no angle filtering is done.
        /// </summary>
        readonly XYZ defaultDirection = null;
        /// <summary>
        /// Starting value of the reverse flag; a direction set by a host branch comes with its own
        /// flag.
        /// </summary>
        readonly bool defaultReverse = false;
        /// <summary>
        /// Kept in degrees and turned into radians at each use, so 30 becomes 30 × π / 180 ≈ 0.5236
        /// rad.
        /// </summary>
        readonly double tressholdAngleDegrees = 0;
        /// <summary>
        /// Minimal area passed to FilterByZoneAreaThreshold each time the exported mesh is
        /// filtered.
        /// </summary>
        readonly double tressHoldMinimalAreaSquareFeet = 0;

        public DoorsAndWindowsGetFlatSurfaceElementsStrategy(XYZ defaultDirection, bool defaultReverse, double tressholdAngleDegrees, double tressHoldMinimalAreaSquareFeet)
        {
            this.defaultDirection = defaultDirection;
            this.defaultReverse = defaultReverse;
            this.tressholdAngleDegrees = tressholdAngleDegrees;
            this.tressHoldMinimalAreaSquareFeet = tressHoldMinimalAreaSquareFeet;
        }

        /// <summary>
        /// Collects all meshes first and builds elements afterwards, so no Revit geometry is read
        /// during the export itself.
        /// </summary>
        public  List<FlatSurfaceElement> GetFlatSurfaceElements(View3D view3d,CoveExportType type)
        {
            // Only the Windows and ExteriorDoors export types are accepted; any other type throws
            // before anything is exported.
            if (type != CoveExportType.Windows && type != CoveExportType.ExteriorDoors)
                throw new Exception("Exporter is designed for doors and windows only");

            Document doc = view3d.Document;
            MeshCreator meshCreator = new MeshCreator();

            using CustomExporter exporter = new CustomExporter(doc, meshCreator);
            // Lets the export run on past an element whose processing fails.
            exporter.ShouldStopOnError = false;
            exporter.Export(new List<ElementId> { view3d.Id });

            List<FlatSurfaceElement> elements = new List<FlatSurfaceElement>();

            foreach (var mesh in meshCreator.MeshByElementIdPath)
            {
                var element = GetFlatSurfaceElement(mesh.Key, mesh.Value, view3d, type);
                // Elements that failed (null) or whose final mesh has no vertices are dropped, so
                // the list can be shorter than the number of exported meshes.
                if (element != null && element.Mesh.Vertices.Count > 0)
                {
                    elements.Add(element);
                }
            }

            return elements;
        }

        /// <summary>
        /// Works in three steps: an optional host cut area, a projected area from the exported
        /// mesh, then the final mesh. Every exception, including those thrown inside
        /// FillFromFamilyInstance, is caught at the end and turned into null.
        /// </summary>
        FlatSurfaceElement GetFlatSurfaceElement(LinkedElementIdPath idPath, TriangleMesh defaultMesh, View3D view3d, CoveExportType type)
        {
            try
            {
                var element = idPath.GetElement(view3d.Document);
                // The link transform is handed to FillFromFamilyInstance so that points taken from
                // the host can be placed where the exported mesh lies.
                var transform = idPath.GetLinkTransform(view3d.Document);

                if (!(element is FamilyInstance instance))
                    throw new ArgumentException("Expected a family instance");

                Category category = element.Category;

                if (category == null)
                {
                    throw new Exception($"Element {element} has no category.");
                }

                FlatSurfaceElement flatSurfaceElement = new FlatSurfaceElement();
                flatSurfaceElement.Attach(element);

                // These start from the strategy defaults and are passed by ref, so a host branch
                // can replace them for both filtering steps below.
                XYZ direction = defaultDirection;
                bool revert = defaultReverse;
                // Records that the exported mesh was already filtered in the cut-area step, so the
                // later step does not filter it a second time.
                bool tresholdFiltered = false;

                if (type.ExportWallCutArea)
                {
                    FillFromFamilyInstance(flatSurfaceElement, instance, view3d, transform, ref direction, ref revert);

                    // If nothing was added from instance to the flatsurface then try  and use default mesh
                    if (flatSurfaceElement.Mesh.Vertices.Count == 0)
                    {
                        // No outline came from the host, for example when the wall cutout call
                        // failed or the host is a curtain grid, so the exported mesh stands in for
                        // it.
                        tresholdFiltered = true;
                        flatSurfaceElement.Mesh = defaultMesh;

                        if (direction != null)
                        {
                            flatSurfaceElement.FilterByNormalAndAngle(direction, tressholdAngleDegrees * (Math.PI / 180.0));

                            if (revert && flatSurfaceElement.Mesh != null)
                                flatSurfaceElement.Mesh.Reverse();
                        }

                        flatSurfaceElement.FilterByZoneAreaThreshold(tressHoldMinimalAreaSquareFeet);

                    }

                    // HostCutArea is the area of whichever mesh the element now holds: the host
                    // outline if one was found, else the filtered exported mesh.
                    flatSurfaceElement.HostCutArea = flatSurfaceElement.Mesh.CalculateArea();
                }

                if (defaultMesh != null)
                {
                    // Calculate Area as mesh2d

                    Plane plane = Plane.CreateByNormalAndOrigin(flatSurfaceElement.Normal, flatSurfaceElement.Center);

                    // Stays null until the first triangle, which is taken as is; each later
                    // triangle is unioned into it.
                    Clipper2Lib.PathsD mesh2d = null;

                    foreach (List<uint> meshTriangle in defaultMesh.Triangles)
                    {
                        Clipper2Lib.PathsD meshTriangleIn2d = new Clipper2Lib.PathsD();
                        Clipper2Lib.PathD meshPointsIn2d = new Clipper2Lib.PathD();
                        
                        foreach (var pointIndex in meshTriangle)
                        {
                            var point = defaultMesh.Vertices[(int)pointIndex];
                            double distance;
                            UV uv;
                            // Each vertex is projected onto the plane through the element's center
                            // with its normal, and the plane's UV coordinates become the 2D point.
                            plane.Project(point, out uv, out distance);
                            
                            meshPointsIn2d.Add(new Clipper2Lib.PointD(uv.U, uv.V));
                        }

                        meshTriangleIn2d.Add(meshPointsIn2d);
                        
                        if (mesh2d == null)
                            mesh2d = meshTriangleIn2d; 
                        else
                            mesh2d = Clipper2Lib.Clipper.Union(mesh2d, meshTriangleIn2d, FillRule.EvenOdd, 8);
                        
                        meshTriangleIn2d = new Clipper2Lib.PathsD();
                    }

                    // Area is the projected area of the whole unfiltered exported mesh, whatever
                    // filtering is applied to the mesh afterwards.
                    flatSurfaceElement.Area = Clipper2Lib.Clipper.Area(mesh2d);

                    // A second element wraps the exported mesh so it can be filtered without
                    // touching the outline that may already sit in flatSurfaceElement.
                    FlatSurfaceElement flatSurfaceElement2 = new FlatSurfaceElement();
                    flatSurfaceElement2.Mesh = defaultMesh;

                    // When the cut-area step already used and filtered the exported mesh, the
                    // element keeps it as it is.
                    if (!tresholdFiltered )
                    {
                        if (direction != null)
                        {
                            flatSurfaceElement2.FilterByNormalAndAngle(direction, tressholdAngleDegrees * (Math.PI / 180.0));

                            if (revert && flatSurfaceElement2.Mesh != null)
                            {
                                flatSurfaceElement2.Mesh.Reverse();
                            }
                        }

                        flatSurfaceElement2.FilterByZoneAreaThreshold(tressHoldMinimalAreaSquareFeet);

                        // The element's final mesh is the filtered exported mesh, even when a host
                        // outline was found; that outline only served for HostCutArea.
                        flatSurfaceElement.Mesh = flatSurfaceElement2.Mesh;
                    }
                }

                return flatSurfaceElement;
            }
            catch (Exception ex)
            {
                // The error is only written to the console; the caller then skips this element.
                Console.WriteLine(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the horizontal direction perpendicular to the wall's location curve. A wall
        /// running along +X gives BasisZ × BasisX = +Y, and -Y when the wall is flipped. A wall
        /// with no location curve gets BasisZ.
        /// </summary>
        XYZ GetWallExteriorDirection(Wall wall)
        {
            if (wall.Location is LocationCurve locationCurve)
            {

                Curve curve = locationCurve.Curve;
                XYZ basisX = XYZ.BasisX;

                if (curve is Line)
                {
                    // For a straight wall the first derivative at the normalized start parameter
                    // is the line's direction.
                    basisX = curve.ComputeDerivatives(0, true).BasisX.Normalize();
                }
                else
                {
                    // For a curved wall the chord from the start point to the end point stands in
                    // for the direction.
                    basisX = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
                }

                XYZ basisZ = XYZ.BasisZ;
                XYZ basisY = basisZ.CrossProduct(basisX);

                if (wall.Flipped)
                {
                    basisY = -basisY;
                }

                return basisY;

            }

            return XYZ.BasisZ; // Generic normal
        }


        /// <summary>
        /// Fills the element's mesh from the host geometry around the opening and sets the facing
        /// direction and reverse flag used by the caller. Hosts that are neither walls, roofs nor
        /// curtain systems leave the mesh, direction and flag as they are.
        /// </summary>
        private void FillFromFamilyInstance(FlatSurfaceElement flatSurfaceElement, FamilyInstance instance, View3D view3d, Transform linkTransform, ref XYZ direction, ref bool revert)
        {
            GeometryElement geometry = instance.get_Geometry(new Options { View = view3d, ComputeReferences = true });

            BoundingBoxXYZ bbox = geometry.GetBoundingBox();

            // The center of the instance's bounding box serves as the reference point for choosing
            // the nearest roof loop below.
            XYZ centerPoint = (bbox.Max + bbox.Min) / 2;

            Element host = instance.Host;

            // Wall is very easy to find vertices, etc.
            if (host is Wall wall)
            {
                if (wall.WallType.Kind != WallKind.Curtain)
                {

                    CurveLoop cutout = null;
                    try
                    {
                        cutout = ExporterIFCUtils.GetInstanceCutoutFromWall(instance.Document, wall, instance, out XYZ normal);
                        var points = cutout.Select(x => x.GetEndPoint(0)).ToList();

                        // The outline is reversed when exactly one of the facing and hand flips is
                        // set; with both or none set the order is kept.
                        bool hasFlip = (instance.FacingFlipped ^ instance.HandFlipped);

                        if (hasFlip)
                        {
                            points.Reverse();
                        }

                        flatSurfaceElement.Mesh.FillFromPoints(points, linkTransform);
                    }
                    catch
                    {
                    }

                    direction = GetWallExteriorDirection(wall); // BasisY is default.
                    revert = false; // BasisY is exterior, already. So false.
                }
                else
                {
                    // Special case: Curtain Wall, with Panel being a window or a door

                    CurtainGrid curtainGrid = wall.CurtainGrid;

                    var ids = curtainGrid.GetPanelIds();
                    // The panel's position in the panel id list is used as its position in the
                    // cell list. If the instance is not a panel here, IndexOf gives -1 and the
                    // indexing below throws, so the caller returns null.
                    int indexOfPanel = ids.ToList().IndexOf(instance.Id);

                    List<CurtainCell> cells = curtainGrid.GetCurtainCells().ToList();
                    CurtainCell cell = cells[indexOfPanel];
                    CurveArray curvesCell = cell.CurveLoops[0];

                    List<XYZ> xyzs = new List<XYZ>();

                    foreach (Curve curve in curvesCell)
                    {
                        XYZ point = curve.GetEndPoint(0);
                        xyzs.Add(point);
                    }

                    // The cell outline goes into a separate element, used only to read its normal;
                    // the element being filled gets no vertices from this branch.
                    var mesh = new FlatSurfaceElement();

                    mesh.Mesh.FillFromPoints(xyzs, linkTransform);

                    direction = mesh.Normal; // Should be default.
                    revert = wall.Flipped == false; // Should revert when wall is not flipped.
                }

            }
            else if (host is RoofBase roofBase)
            {
                CurtainGridSet curtainGridSet = null;

                // Check if RoofType has curtain
                if (roofBase is FootPrintRoof footPrintRoof)
                    curtainGridSet = footPrintRoof.CurtainGrids;
                else if (roofBase is ExtrusionRoof extrusionRoof)
                    curtainGridSet = extrusionRoof.CurtainGrids;

                // If has curtain grid attached
                if (curtainGridSet != null && !curtainGridSet.IsEmpty)
                {
                    // Special Case.

                    List<XYZ> xyzs = new List<XYZ>();

                    // When several grids hold the instance, the last one found supplies the
                    // outline.
                    foreach (CurtainGrid curtainGrid in curtainGridSet)
                    {

                        var ids = curtainGrid.GetPanelIds();
                        int indexOfPanel = ids.ToList().IndexOf(instance.Id);

                        if (indexOfPanel < 0)
                            continue; // The instance is not in that curtain grid.

                        List<CurtainCell> cells = curtainGrid.GetCurtainCells().ToList();
                        CurtainCell cell = cells[indexOfPanel];
                        CurveArray curvesCell = cell.CurveLoops[0];

                        List<XYZ> cellPoints = new List<XYZ>();

                        foreach (Curve curve in curvesCell)
                        {
                            XYZ point = curve.GetEndPoint(0);

                            cellPoints.Add(point);
                        }

                        xyzs = cellPoints;
                    }

                    var mesh = new FlatSurfaceElement();
                    mesh.Mesh.FillFromPoints(xyzs, linkTransform);

                    direction = mesh.Normal; // Should be default.
                    revert = true;
                }
                else
                {

                    // Plain roof: picks the loop of the roof's bottom faces that matches the
                    // opening.
                    List<XYZ> vertices = new List<XYZ>();

                    double minCenterDistance = Double.MaxValue;
                    double minEdgeCount = Double.MaxValue;

                    CurveLoop selected = null, nearest = null;

                    IList<Reference> bottomFaces = HostObjectUtils.GetBottomFaces(host as HostObject);

                    foreach (Reference faceReference in bottomFaces)
                    {
                        Face face = host.GetGeometryObjectFromReference(faceReference) as Face;

                        if (null == face)
                        {
                            continue;
                        }

                        foreach (CurveLoop loop in face.GetEdgesAsCurveLoops())
                        {
                            bool isCandidate = true;

                            int count = 0;

                            foreach (Curve curve in loop)
                            {
                                count++;
                                // A loop stays a candidate only if both end points of every edge
                                // lie inside the instance's bounding box, bounds included; one
                                // point outside rules it out.
                                if (isCandidate)
                                {
                                    XYZ min = bbox.Min;
                                    XYZ max = bbox.Max;

                                    XYZ p0 = curve.GetEndPoint(0);
                                    XYZ p1 = curve.GetEndPoint(1);

                                    var p0min = min.X <= p0.X && min.Y <= p0.Y && min.Z <= p0.Z;
                                    var p0max = p0.X <= max.X && p0.Y <= max.Y && p0.Z <= max.Z;

                                    var p1min = min.X <= p1.X && min.Y <= p1.Y && min.Z <= p1.Z;
                                    var p1max = p1.X <= max.X && p1.Y <= max.Y && p1.Z <= max.Z;

                                    if (!(p0min && p0max && p1min && p1max))
                                    {
                                        isCandidate = false;
                                    }
                                }

                                XYZ curveEndPoint = curve.GetEndPoint(0);
                                double distance = curveEndPoint.DistanceTo(centerPoint);

                                // Tracks, over all loops, the loop whose edge start point lies
                                // closest to the bounding box center.
                                if (distance < minCenterDistance)
                                {
                                    minCenterDistance = distance; //Save distance
                                    nearest = loop; // Save Curve
                                }
                            }

                            // Among candidates the one with the fewest edges wins, and ties go to
                            // the later loop.
                            if (isCandidate && count <= minEdgeCount)
                            {
                                minEdgeCount = count;
                                selected = loop;
                            }
                        }
                    }

                    // If no loop lies fully inside the bounding box, the nearest loop is used.
                    // With no usable bottom face both stay null, the next line throws, and the
                    // caller returns null.
                    if (selected == null)
                    {
                        selected = nearest;
                    }

                    vertices = selected.Select(c => c.GetEndPoint(0)).ToList();

                    bool hasFlip = (instance.FacingFlipped ^ instance.HandFlipped);
                    if (hasFlip)
                    {
                        vertices.Reverse();
                    }

                    flatSurfaceElement.Mesh.FillFromPoints(vertices, linkTransform);
                }
            }
            else if (host is CurtainSystem curtainSystem)
            {
                List<XYZ> xyzs = new List<XYZ>();

                // This is particularly frequent with window or doors that were in Curtain Roof
                // We need to find the curtainSystems as well (similar to wall's CurtainGrid) to find the right panel here.
                // There might be some instances where there is not always a convenient mesh in exterior or interior,
                // unfortunately.


                CurtainGridSet curtainGridSet = curtainSystem.CurtainGrids;

                // Same panel lookup as for curtain roofs; grids that do not hold the instance are
                // skipped.
                foreach (CurtainGrid curtainGrid in curtainGridSet)
                {
                    var ids = curtainGrid.GetPanelIds();
                    int indexOfPanel = ids.ToList().IndexOf(instance.Id);

                    if (indexOfPanel < 0)
                        continue; // The instance is not in that curtain grid.

                    List<CurtainCell> cells = curtainGrid.GetCurtainCells().ToList();
                    CurtainCell cell = cells[indexOfPanel];
                    CurveArray curvesCell = cell.CurveLoops[0];

                    List<XYZ> cellPoints = new List<XYZ>();

                    foreach (Curve curve in curvesCell)
                    {
                        XYZ point = curve.GetEndPoint(0);

                        cellPoints.Add(point);
                    }

                    xyzs = cellPoints;
                }

                var mesh = new FlatSurfaceElement();
                mesh.Mesh.FillFromPoints(xyzs, linkTransform);

                direction = mesh.Normal; // Should be default.
                // As in the curtain roof branch, the mesh is always reversed for a curtain system
                // host.
                revert = true;

            }
        }
    }
}
