/*
 * Collects planar surface pieces from a Revit 3D view for one export type. GetFlatSurfaceElements
 * runs a CustomExporter with a MeshCreator context over the view, then passes each exported mesh,
 * keyed by its linked element id path, to GetFlatSurfaceElement. For roofs, floors, walls and
 * hosted family instances, that method rebuilds the mesh from the element's own faces, cutout or
 * panel outline, and a fill helper chooses a facing direction and reverse flag through ref
 * parameters. If the rebuilt mesh is still empty, the exported mesh is used instead: it is
 * filtered against the direction and angle, optionally reversed, and then filtered by area. For
 * exterior walls, meshes built from wall sweep solids are appended at the end.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;
using SelsaVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaVex.FlatSurfaceStrategies
{
    /// <summary>
    /// The four constructor values are shared by every call and never change afterwards; each
    /// element starts from the default direction and flag, and a fill helper may replace them for
    /// that element only.
    /// </summary>
    internal class DefaultGetFlatSurfaceElementsStrategy : IGetFlatSurfaceElementsStrategy
    {
        /// <summary>
        /// When this stays null and no fill helper sets a direction, the fallback mesh gets neither
        /// the angle filter nor the reverse, only the area filter.
        /// </summary>
        private readonly XYZ defaultDirection = null;
        private readonly bool defaultReverse = false;
        /// <summary>
        /// Given in degrees and converted to radians where it is used, e.g. 10 degrees becomes 10 ×
        /// π/180 ≈ 0.1745.
        /// </summary>
        private readonly double tressholdAngleDegrees = 0.0;
        /// <summary>
        /// Passed unchanged to FilterByZoneAreaThreshold, in square feet, which matches Revit's
        /// internal length unit of feet.
        /// </summary>
        private readonly double tressHoldMinimalAreaSquareFeet = 0.0;

        public DefaultGetFlatSurfaceElementsStrategy(XYZ defaultDirection, bool defaultReverse, double tressholdAngleDegrees, double tressHoldMinimalAreaSquareFeet )
        {
            this.defaultDirection = defaultDirection;
            this.defaultReverse = defaultReverse;
            this.tressholdAngleDegrees = tressholdAngleDegrees;
            this.tressHoldMinimalAreaSquareFeet = tressHoldMinimalAreaSquareFeet;
        }


        /// <summary>
        /// Exports the whole view once and then classifies each exported mesh, so the result holds
        /// at most one element per id path, plus the wall sweeps for exterior walls.
        /// </summary>
        public List<FlatSurfaceElement> GetFlatSurfaceElements(View3D view3d, CoveExportType type) //Create a new 3D export context
        {
            Document doc = view3d.Document;

            MeshCreator meshCreator = new MeshCreator();
            //create custom exporter
            using CustomExporter customExporter = new CustomExporter(doc, meshCreator);
            //export
            customExporter.ShouldStopOnError = false;
            // ShouldStopOnError is false, so an error on one element does not end the export; by
            // the time Export returns, the MeshCreator context has filled MeshByElementIdPath,
            // which the loop below reads.
            customExporter.Export(new List<ElementId>() { view3d.Id });
            //filter
            List<FlatSurfaceElement> flatSurfaceElements = new List<FlatSurfaceElement>();
            foreach (KeyValuePair<LinkedElementIdPath, TriangleMesh> item in meshCreator.MeshByElementIdPath)
            {
                FlatSurfaceElement flatSurfaceElement = GetFlatSurfaceElement(item.Key, item.Value, view3d, type);
                // A null result (skipped category, curtain wall or caught exception) is dropped,
                // and so is a result whose mesh has no vertices.
                if (flatSurfaceElement != null && flatSurfaceElement.Mesh.Vertices.Count > 0)
                {
                    flatSurfaceElements.Add(flatSurfaceElement);
                }
            }

            // Wall sweeps are collected separately by class and are added without direction or
            // area filtering, even when no solid geometry was found for them.
            if (type == CoveExportType.ExteriorWalls)
            {
                flatSurfaceElements.AddRange(GetWallSweep(view3d));
            }

            return flatSurfaceElements;
            
        }


        /// <summary>
        /// Any exception thrown while handling one element is written to the console and turns into
        /// a null result, so one bad element does not stop the rest of the loop.
        /// </summary>
        [Obsolete]
        private FlatSurfaceElement GetFlatSurfaceElement(LinkedElementIdPath idPath, TriangleMesh defaultMesh, View3D view3d, CoveExportType type)
        {
            try
            {
                Document doc = view3d.Document;
                Element element = idPath.GetElement(doc);

                // For these two export types, any element whose category id differs from the
                // listed category is skipped before any geometry work.
                if (type == CoveExportType.Columns && element.Category.Id.IntegerValue != (int)BuiltInCategory.OST_StructuralColumns) return null;
                if (type == CoveExportType.ShaftOpening && element.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ShaftOpening) return null;

                // This transform is passed to every fill helper, so a rebuilt mesh is placed with
                // the link's transform applied.
                Transform linkTransform = idPath.GetLinkTransform(doc);
                Category category = element.Category;
                // A missing category throws; the catch below turns this into a null result.
                if (null == category)
                {
                    throw new Exception($"Element {element} has no category.");
                }

                FlatSurfaceElement flatSurfaceElement = new FlatSurfaceElement();
                flatSurfaceElement.Attach(element);
                HostObject hostObject = element as HostObject;
                // These start from the constructor defaults; FillFromRoof, FillFromFloor,
                // FillFromWall and FillFromFamilyInstance overwrite them through ref.
                XYZ direction = defaultDirection;
                bool revert = defaultReverse;

                // A roof with a non-empty curtain grid is not filled here, so its mesh stays empty
                // and it falls back to the exported mesh with the default direction and flag.
                if (category.Id.IntegerValue == (int)BuiltInCategory.OST_Roofs && null != hostObject)
                {
                    CurtainGridSet curtainGridSet = null;
                    if (hostObject is FootPrintRoof foot) curtainGridSet = foot.CurtainGrids;
                    else if (hostObject is ExtrusionRoof extrusion) curtainGridSet = extrusion.CurtainGrids;

                    if (null == curtainGridSet || curtainGridSet.IsEmpty)
                        FillFromRoof(flatSurfaceElement, hostObject, linkTransform, ref direction, ref revert);
                }
                else if (category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors && null != hostObject)
                {
                    // A floor is rebuilt from its top faces, facing +Z, with reverse set.
                    FillFromFloor(flatSurfaceElement, hostObject, linkTransform, ref direction, ref revert);
                }
                else if (element is Wall wall)
                {
                    // A curtain wall itself yields no element. An instance hosted by a curtain
                    // wall is handled by the curtain branch of FillFromFamilyInstance instead.
                    if (wall.WallType.Kind == WallKind.Curtain) //NOTE: vanilla doesn't work for curtain
                    {
                        return null;
                    }
                    else
                    {
                        FillFromWall(flatSurfaceElement, wall, linkTransform, ref direction, ref revert);
                    }
                }
                else if (category.Id.IntegerValue != (int)BuiltInCategory.OST_Rooms)
                {
                    FamilyInstance instance = element as FamilyInstance;
                    Element host = instance?.Host;
                    if (null != host)
                    {
                        // The host id and element are recorded only when there is a host and that
                        // host is not a Room.
                        if (host as Room == null)
                        {
                            flatSurfaceElement.HostId = host.Id.Value;
                            flatSurfaceElement.element = element;
                        }
                    }

                    // Shading devices and elements that are no family instance skip the geometry
                    // fill, so they always use the exported mesh and the default direction.
                    if (type.Name != "shading_devices" && instance != null)
                        FillFromFamilyInstance(flatSurfaceElement, instance, view3d, linkTransform, ref direction, ref revert);
                }
                


                // Some branches of FillFromFamilyInstance build a new FlatSurfaceElement of their
                // own. In those cases only direction and revert come back, so the mesh here stays
                // empty and the exported mesh is filtered against the direction taken from the
                // panel outline.
                if (flatSurfaceElement.Mesh.Vertices.Count == 0) // Check if mesh is empty
                {
                    flatSurfaceElement.Mesh = defaultMesh; // Treat mesh as default
                    if (null != direction)
                    {
                        // The threshold is converted to radians, e.g. 5 degrees becomes about
                        // 0.0873.
                        flatSurfaceElement.FilterByNormalAndAngle(direction, tressholdAngleDegrees * (Math.PI / 180)); //check how much mesh normal deviates from provided direction
                        // The reverse is applied only inside the non-null direction block, so a
                        // null direction also means no reversal.
                        if (revert && null != flatSurfaceElement.Mesh)
                        {
                            flatSurfaceElement.Mesh.Reverse();
                        }
                    }
                    // The area filter is applied only to the fallback mesh; meshes rebuilt by the
                    // fill helpers skip it.
                    flatSurfaceElement.FilterByZoneAreaThreshold(tressHoldMinimalAreaSquareFeet);
                }


                return flatSurfaceElement;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs only the fallback part of GetFlatSurfaceElement, on an element given directly.
        /// There is no link transform and no category-specific fill, so defaultMesh is used
        /// whenever Attach leaves the mesh empty. Errors are logged and give null.
        /// </summary>
        public FlatSurfaceElement GetFlatSurfaceElementForShaft(Element element, TriangleMesh defaultMesh, View3D view3d, CoveExportType type)
        {
            try
            {
                // Elements outside the listed category are skipped for shaft exports.
                if (type == CoveExportType.ShaftOpening && element.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ShaftOpening) return null;

                Category category = element.Category;
                if (null == category)
                {
                    throw new Exception($"Element {element} has no category.");
                }

                FlatSurfaceElement flatSurfaceElement = new FlatSurfaceElement();
                flatSurfaceElement.Attach(element);
                HostObject hostObject = element as HostObject;
                XYZ direction = defaultDirection;
                bool revert = defaultReverse;

                if (flatSurfaceElement.Mesh.Vertices.Count == 0) // Check if mesh is empty
                {
                    flatSurfaceElement.Mesh = defaultMesh; // Treat mesh as default
                    if (null != direction)
                    {
                        flatSurfaceElement.FilterByNormalAndAngle(direction, tressholdAngleDegrees * (Math.PI / 180)); //check how much mesh normal deviates from provided direction
                        if (revert && null != flatSurfaceElement.Mesh)
                        {
                            flatSurfaceElement.Mesh.Reverse();
                        }
                    }
                    flatSurfaceElement.FilterByZoneAreaThreshold(tressHoldMinimalAreaSquareFeet);
                }


                return flatSurfaceElement;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Get the full direction of a wall's surface based on slope and rotation.
        /// </summary>
        private XYZ GetWallExteriorDirection(Wall wall)
        {
            // Gives the horizontal normal as Z crossed with the wall's direction. For a wall
            // running along +X, BasisZ × BasisX = (0, 1, 0), and a flipped wall gives (0, -1, 0).
            // A wall without a LocationCurve returns BasisZ.
            LocationCurve loc = wall.Location as LocationCurve;
            XYZ wallNormal = XYZ.BasisZ;
            if (null != loc)
            {
                Curve curve = loc.Curve;
                XYZ _axisX = XYZ.BasisX;
                if (curve is Line line)
                {
                    // ComputeDerivatives at normalized parameter 0 gives the line's tangent at its
                    // start in BasisX; for other curves, the chord from start to end point is used
                    // instead.
                    _axisX = curve.ComputeDerivatives(0, true).BasisX.Normalize();
                }
                else
                {
                    _axisX = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
                }
                wallNormal = XYZ.BasisZ.CrossProduct(_axisX);
                if (wall.Flipped)
                {
                    wallNormal = -wallNormal;
                }
            }
            return wallNormal;
        }

        /// <summary>
        /// Triangulates every bottom face that resolves to a Face and appends it into the one mesh
        /// of the element. It then sets the direction to -Z and the reverse flag to true.
        /// </summary>
        private void FillFromRoof(FlatSurfaceElement flatSurfaceElement, HostObject roof, Transform linkTransform, ref XYZ direction, ref bool revert)
        {
            List<Reference> bottomReferences = HostObjectUtils.GetBottomFaces(roof).ToList();
            foreach (Reference reference in bottomReferences)
            {
                if (!(roof.GetGeometryObjectFromReference(reference) is Face face)) continue;
                Mesh mesh = face.Triangulate();

                TriangleMesh triangleMesh = flatSurfaceElement.Mesh;
                triangleMesh.FillFromMesh(mesh, linkTransform, true);
            }

            direction = new XYZ(0, 0, -1);
            revert = true;
        }

        private void FillFromFloor(FlatSurfaceElement flatSurfaceElement, HostObject floor, Transform linkTransform, ref XYZ direction, ref bool revert)
        {
            List<Reference> topReferences = HostObjectUtils.GetTopFaces(floor).ToList();
            foreach (Reference reference in topReferences)
            {
                if (!(floor.GetGeometryObjectFromReference(reference) is Face face)) continue;
                Mesh mesh = face.Triangulate();

                TriangleMesh triangleMesh = flatSurfaceElement.Mesh;
                triangleMesh.FillFromMesh(mesh, linkTransform, true);
            }

            direction = new XYZ(0, 0, 1);
            revert = true;
        }


        /// <summary>
        /// Builds the outline of a hosted instance, with the method depending on the host kind. The
        /// bounding box of the instance geometry in the view, and its center, are used only by the
        /// roof branch to pick a loop.
        /// </summary>
        private void FillFromFamilyInstance(FlatSurfaceElement flatSurfaceElement, FamilyInstance instance, View3D view3d, Transform linkTransform, ref XYZ direction, ref bool revert)
        {
            GeometryElement geom = instance.get_Geometry(new Options { View = view3d, ComputeReferences = true });
            var bbox = geom.GetBoundingBox();
            var cent = (bbox.Max + bbox.Min) / 2;

            Element host = instance.Host;

            if (host is Wall wall) //NOTE: Case for doors and windows exported from hole
            {
                if (wall.WallType.Kind != WallKind.Curtain) //NOTE: vanilla doesn't work for curtain
                {
                    try
                    {
                        XYZ retOffset = null;
                        // The cutout's curves give one point each (their start points) as polygon
                        // corners. If exactly one of FacingFlipped and HandFlipped is set, the XOR
                        // is true and the order is reversed; if both are set, the order is kept.
                        CurveLoop cutout = ExporterIFCUtils.GetInstanceCutoutFromWall(instance.Document, wall, instance, out retOffset);
                        List<XYZ> bbxyz = cutout.Select(x => x.GetEndPoint(0)).ToList();

                        bool handFlipped = instance.FacingFlipped ^ instance.HandFlipped;
                        if (handFlipped)
                        {
                            bbxyz.Reverse();
                        }

                        flatSurfaceElement.Mesh.FillFromPoints(bbxyz, linkTransform);
                    } //NOTE: catch is added to avoid wrongly processed windows with no wall (they exist in the model and are orphaned)
                    catch { }

                    // Set after the try, so even when the cutout fails and the mesh stays empty,
                    // the fallback mesh is filtered against the wall's exterior normal.
                    direction = GetWallExteriorDirection(wall);
                    revert = false;
                }
                else
                {
                    CurtainGrid curtainGrid = wall.CurtainGrid;
                    ICollection<ElementId> panelIds = curtainGrid.GetPanelIds();
                    // A panel is matched to its cell by position, which relies on the panel ids
                    // and the cells being listed in the same order. An instance that is no panel,
                    // such as a mullion, has no cell and keeps the default direction.
                    int index = panelIds.ToList().IndexOf(instance.Id);
                    if (index < 0) return;

                    List<CurtainCell> cells = curtainGrid.GetCurtainCells().ToList();

                    // Only the first curve loop of the matched cell is used; each curve adds its
                    // start point.
                    CurtainCell cell = cells[index];
                    CurveArray curveArray = cell.CurveLoops[0];
                    List<XYZ> points = new List<XYZ>();
                    foreach (Curve c in curveArray)
                    {
                        XYZ startP = c.GetEndPoint(0);
                        points.Add(startP);
                    }

                    flatSurfaceElement = new FlatSurfaceElement();
                    flatSurfaceElement.Mesh.FillFromPoints(points, linkTransform);
                    direction = flatSurfaceElement.Normal;
                    // The reverse flag is the opposite of the wall's Flipped state, so an
                    // unflipped wall gives true.
                    revert = !wall.Flipped;
                }

            }
            else if (host is RoofBase roof)
            {
                CurtainGridSet curtainGrids = null;
                if (roof is FootPrintRoof foot) curtainGrids = foot.CurtainGrids;
                else if (roof is ExtrusionRoof extrusion) curtainGrids = extrusion.CurtainGrids;

                // For each grid that lists the instance as a panel, points is replaced, so the
                // last matching grid wins; if no grid matches, the point list stays empty.
                if (null != curtainGrids && !curtainGrids.IsEmpty)
                {
                    List<XYZ> points = new List<XYZ>();
                    foreach (CurtainGrid cg in curtainGrids)
                    {
                        ICollection<ElementId> panelIds = cg.GetPanelIds();
                        int index = panelIds.ToList().IndexOf(instance.Id);
                        if (index < 0) continue;

                        List<CurtainCell> cells = cg.GetCurtainCells().ToList();
                        CurtainCell cell = cells[index];
                        CurveArray curveArray = cell.CurveLoops[0];
                        List<XYZ> cellPoints = new List<XYZ>();
                        foreach (Curve c in curveArray)
                        {
                            XYZ startP = c.GetEndPoint(0);
                            cellPoints.Add(startP);
                        }
                        points = cellPoints;
                    }

                    flatSurfaceElement = new FlatSurfaceElement();
                    flatSurfaceElement.Mesh.FillFromPoints(points, linkTransform);
                    direction = flatSurfaceElement.Normal;
                    revert = true;
                }
                else
                {
                    // Without curtain grids, a loop is chosen from the roof's bottom faces. This
                    // branch leaves direction and revert at the defaults.
                    List<XYZ> points = new List<XYZ>();
                    double minDistance = double.MaxValue;
                    double minSegmentCount = double.MaxValue;
                    CurveLoop selectedLoop = null;
                    CurveLoop nearestLoop = null;

                    List<Reference> roofBottomReferences = HostObjectUtils.GetBottomFaces(roof).ToList();
                    foreach (Reference reference in roofBottomReferences)
                    {
                        if (!(roof.GetGeometryObjectFromReference(reference) is Face face)) continue;
                        foreach (CurveLoop loop in face.GetEdgesAsCurveLoops())
                        {
                            // A loop counts as legal only if both endpoints of every curve lie
                            // within the instance bounding box, boundaries included.
                            bool legal = true; // Legal loop lies withing panel's bouding box
                            int segmentCount = 0;
                            foreach (Curve c in loop)
                            {
                                segmentCount++;
                                if (legal) // check if the curveloop lies within bounding box 
                                {
                                    var minBBox = bbox.Min;
                                    var maxBBox = bbox.Max;
                                    var p0 = c.GetEndPoint(0);
                                    var p1 = c.GetEndPoint(1);
                                    bool onLowerbound = minBBox.X <= p0.X && minBBox.Y <= p0.Y && minBBox.Z <= p0.Z;
                                    bool onUpperBound = p0.X <= maxBBox.X && p0.Y <= maxBBox.Y && p0.Z <= maxBBox.Z;
                                    bool onLowerbound1 = minBBox.X <= p1.X && minBBox.Y <= p1.Y && minBBox.Z <= p1.Z;
                                    bool onUpperBound1 = p1.X <= maxBBox.X && p1.Y <= maxBBox.Y && p1.Z <= maxBBox.Z;
                                    bool onBounds = onLowerbound && onUpperBound && onLowerbound1 && onUpperBound1;
                                    if (!onBounds) legal = false;
                                }
                                XYZ p = c.GetEndPoint(0);
                                double distance = p.DistanceTo(cent);
                                // Over all loops, this tracks the loop holding the curve start
                                // point nearest the bounding box center, as a fallback when no
                                // loop is legal.
                                if (distance < minDistance)
                                {
                                    minDistance = distance;
                                    nearestLoop = loop;
                                }
                            }
                            // Among legal loops, the one with the fewest segments wins, and
                            // because of <= a later loop wins a tie. For example, with legal loops
                            // of 6, 4 and 4 segments, the third one is selected.
                            if (legal && segmentCount <= minSegmentCount)
                            {
                                minSegmentCount = segmentCount;
                                selectedLoop = loop;
                            }
                        }
                    }

                    if (null == selectedLoop)
                    {
                        selectedLoop = nearestLoop;
                    }

                    // If no face gave any loop, selectedLoop is still null here and Select throws;
                    // GetFlatSurfaceElement catches this and returns null.
                    points = selectedLoop.Select(c => c.GetEndPoint(0)).ToList();
                    // As in the wall cutout case, the point order is reversed when exactly one of
                    // the facing and hand flips is set.
                    bool handFlipped = instance.FacingFlipped ^ instance.HandFlipped;
                    if (handFlipped)
                    {
                        points.Reverse();
                    }

                    flatSurfaceElement.Mesh.FillFromPoints(points, linkTransform);
                }
            }
            else if (host is CurtainSystem curtainSystem)
            {
                // As in the roof grid case, the last grid that lists the instance as a panel
                // supplies the points, and the direction comes from the normal of the new element.
                List<XYZ> points = new List<XYZ>();
                CurtainGridSet curtainGrids = curtainSystem.CurtainGrids;
                foreach (CurtainGrid cg in curtainGrids)
                {
                    ICollection<ElementId> panelIds = cg.GetPanelIds();
                    int index = panelIds.ToList().IndexOf(instance.Id);
                    if (index < 0) continue;

                    List<CurtainCell> cells = cg.GetCurtainCells().ToList();
                    CurtainCell cell = cells[index];
                    CurveArray curveArray = cell.CurveLoops[0];
                    List<XYZ> cellPoints = new List<XYZ>();
                    foreach (Curve c in curveArray)
                    {
                        XYZ startP = c.GetEndPoint(0);
                        cellPoints.Add(startP);
                    }
                    points = cellPoints;
                }

                flatSurfaceElement = new FlatSurfaceElement();
                flatSurfaceElement.Mesh.FillFromPoints(points, linkTransform);
                direction = flatSurfaceElement.Normal;
                revert = true;
            }
        }

        /// <summary>
        /// Only faces of the exterior shell layer are used, and faces with zero or negative area
        /// are skipped. The direction is the wall's exterior normal and reverse is off.
        /// </summary>
        private void FillFromWall(FlatSurfaceElement flatSurfaceElement, Wall wall, Transform linkTransform, ref XYZ direction, ref bool revert)
        {
            List<Reference> sideFacesReferences = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Exterior).ToList();
            foreach (Reference reference in sideFacesReferences)
            {
                if (!(wall.GetGeometryObjectFromReference(reference) is Face wallFace)) continue;
                if (wallFace.Area <= 0) continue;
                Mesh mesh = wallFace.Triangulate();

                TriangleMesh triangleMesh = flatSurfaceElement.Mesh;
                triangleMesh.FillFromMesh(mesh, linkTransform, false);
            }

            direction = GetWallExteriorDirection(wall);
            revert = false;
        }

        /// <summary>
        /// Just to add walls as exterior walls
        /// </summary>
        /// <param name="view3d"></param>
        /// <returns></returns>
        private List<FlatSurfaceElement> GetWallSweep(View3D view3d)
        {
            // Collects WallSweep instances in the view and builds one element per sweep. Attach is
            // not called and the identity transform is used in place of a link transform.
            List<FlatSurfaceElement> flatSurfaceElements = new List<FlatSurfaceElement>();

            IList<Element> wSElems = new FilteredElementCollector(view3d.Document, view3d.Id)
                    .OfClass(typeof(WallSweep))
                    .WhereElementIsNotElementType()
                    .ToElements();

            foreach (Element _elem in wSElems)
            {
                HostObject hostObject = _elem as HostObject;
                WallSweep wallSweep = _elem as WallSweep;
                if (wallSweep != null)
                {
                    FlatSurfaceElement flatSurfaceElement = new FlatSurfaceElement();

                    GeometryElement ge = wallSweep.get_Geometry(new Options());
                    // Only the first geometry object is read; if it is not a Solid, the element is
                    // still added but with an empty mesh.
                    Solid solid = ge.FirstOrDefault() as Solid;
                    if (solid != null)
                    {
                        foreach (Face f in solid.Faces)
                        {
                            if (f.Area <= 0) continue;
                            Mesh mesh = f.Triangulate();

                            Transform linkTransform = Transform.Identity;
                            flatSurfaceElement.Mesh.FillFromMesh(mesh, linkTransform, false);
                        }
                    }

                    flatSurfaceElements.Add(flatSurfaceElement);

                }


            }

            return flatSurfaceElements;
        }
    }
}
