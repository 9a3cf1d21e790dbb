/*
 * Collects flat surface geometry for the elements visible in a 3D view, one FlatSurfaceElement per
 * element with a triangle mesh and, for some hosted instances, a host id. A CustomExporter run
 * with MeshCreator first gathers one default mesh per linked element id path. Each path is then
 * resolved to its element. Roofs, floors, non-curtain walls and hosted family instances may get a
 * mesh of their own from host faces or cutout outlines, and their branch returns a reference
 * direction and a reverse flag. When that mesh stays empty, the exported mesh is used instead,
 * filtered by facing angle and minimal area. Exterior wall exports also append meshes taken from
 * wall sweeps.
 */
using Autodesk.Revit.DB;
using SelsaVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;
using SelsaVex.Managers;

namespace SelsaVex.FlatSurfaceStrategies
{
    /// <summary>
    /// Holds the fallback direction, the reverse flag and two thresholds. GetFlatSurfaceElement
    /// applies them to any element whose own mesh comes out empty.
    /// </summary>
    internal class DirectionalStrategy : IGetFlatSurfaceElementsStrategy
    {
        /// <summary>
        /// Direction used when no element branch supplies one. If it is null, the normal/angle
        /// filter and the mesh reversal are both skipped, but the area filter still runs.
        /// </summary>
        private readonly XYZ _defaultDirection;
        private readonly bool _defaultReverse;
        /// <summary>
        /// Given in degrees and converted to radians only where it is passed to
        /// FilterByNormalAndAngle, for example 30 degrees becomes 30 * PI / 180 ≈ 0.5236.
        /// </summary>
        private readonly double _thresholdAngleDegree;
        /// <summary>
        /// Passed unchanged to FilterByZoneAreaThreshold in both fallback paths.
        /// </summary>
        private readonly double _thresholdMinimalAreaSquareFeet;

        public DirectionalStrategy(XYZ DefaultDirection, bool DefaultReverse, double ThresholdAngleDegree, double ThresholdMinimalAreaSquareFeet)
        {
            _defaultDirection = DefaultDirection;
            _defaultReverse = DefaultReverse;
            _thresholdAngleDegree = ThresholdAngleDegree;
            _thresholdMinimalAreaSquareFeet = ThresholdMinimalAreaSquareFeet;
        }

        /// <summary>
        /// Gets list of FlatSurfaceElement from the given view.
        /// </summary>
        /// <param name="view3d"> 3D view. </param>
        /// <param name="type"> Export Type. </param>
        /// <returns> List of FlatSurfaceElement.</returns>
        public List<FlatSurfaceElement> GetFlatSurfaceElements(View3D view3d, ExportType type)
        {
            var document = view3d.Document;
            var meshCreator = new MeshCreator();
            // ShouldStopOnError is false so one element failing during export does not end the
            // whole run. The using declaration disposes the exporter when the method returns.
            using var customExporter = new CustomExporter(document, meshCreator)
            {
                ShouldStopOnError = false
            };
            // Export must run before the loop, because it is what fills
            // meshCreator.MeshByElementIdPath.
            customExporter.Export([view3d.Id]);

            List<FlatSurfaceElement> flatSurfaceElements = [];

            foreach (var meshCreatorMapping in meshCreator.MeshByElementIdPath)
            {
                var idPath = meshCreatorMapping.Key;

                var defaultMesh = meshCreatorMapping.Value;

                // Each element is handled in its own try block. A failure, such as the
                // missing-transform exception thrown in GetFlatSurfaceElement, only logs that
                // element and skips it.
                try
                {
                    var flatSurfaceElement = GetFlatSurfaceElement(idPath, type, defaultMesh, view3d);

                    // Drops filtered-out elements (null) and elements whose mesh is empty after
                    // the angle and area filters.
                    if (flatSurfaceElement != null && flatSurfaceElement.Mesh.Vertices.Count > 0)
                    {
                        flatSurfaceElements.Add(flatSurfaceElement);
                    }
                }
                catch (Exception e)
                {
                    // The full exception text, including the stack trace, is printed only when
                    // IsInternal returns true; otherwise only the message is printed.
                    var message = AuthenticationManager.IsInternal() ? e.ToString() : e.Message;
                    Console.WriteLine("Error while extracting flat surface element " +
                        $"for {meshCreatorMapping.Key}: {message}");
                }
            }

            // Wall sweeps do not come from the exported meshes. They are collected separately and
            // appended after all exported elements.
            if (type == ExportType.ExteriorWalls) flatSurfaceElements.AddRange(GetWallSweep(view3d));

            return flatSurfaceElements;
        }

        private FlatSurfaceElement GetFlatSurfaceElement(LinkedElementIdPath idPath, ExportType type,
            TriangleMesh defaultMesh, View3D view3d)
        {
            var element = idPath.GetElement(view3d.Document);

            // Rejects unresolved or invalid elements. For Columns and ShaftOpening exports it also
            // rejects every element outside the matching built-in category; other export types
            // accept any category here.
            if (element == null || !element.IsValidObject || (type == ExportType.Columns &&
                element.Category.Id.Value != (int)BuiltInCategory.OST_StructuralColumns) ||
                (type == ExportType.ShaftOpening && element.Category.Id.Value != (int)BuiltInCategory.OST_ShaftOpening))
            {
                return null;
            }

            // The transform maps link coordinates into the host model for every mesh filled below.
            // If it is null, the throw is caught and logged by GetFlatSurfaceElements.
            var linkTransform = idPath.GetFirstLinkTotalTransform(view3d.Document)
                ?? throw new Exception($"Total transform not found for element {element}.");

            var category = element.Category;
            FlatSurfaceElement flatSurfaceElement = new(element);
            var host = element as HostObject;

            // Start from the defaults; each branch below may overwrite both values with its own.
            var direction = _defaultDirection;
            var reverse = _defaultReverse;
            if (category.Id.Value == (int)BuiltInCategory.OST_Roofs && host != null)
            {
                CurtainGridSet curtainGrids = null;
                if (host is FootPrintRoof footPrintRoof) curtainGrids = footPrintRoof.CurtainGrids;
                else if (host is ExtrusionRoof extrusionRoof) curtainGrids = extrusionRoof.CurtainGrids;

                // A roof with curtain grids gets no mesh of its own, so it falls through to the
                // exported mesh with the default direction.
                if (curtainGrids == null || curtainGrids.IsEmpty)
                {
                    (direction, reverse) = FillFromRoof(flatSurfaceElement, host, linkTransform);
                }
            }
            else if (category.Id.Value == (int)BuiltInCategory.OST_Floors && host != null)
            {
                (direction, reverse) = FillFromFloor(flatSurfaceElement, host, linkTransform);
            }
            else if (element is Wall wall)
            {
                // Curtain walls themselves yield nothing. Their panels arrive as family instances
                // and take the curtain wall branch of FillFromFamilyInstance.
                if (wall.WallType.Kind == WallKind.Curtain) return null;
                (direction, reverse) = FillFromWall(flatSurfaceElement, wall, linkTransform);
            }
            else if (category.Id.Value != (int)BuiltInCategory.OST_Rooms)
            {
                // Rooms, and elements that are not FamilyInstance, get no mesh of their own. They
                // use the exported mesh with the default direction.
                if (element is FamilyInstance instance)
                {
                    var hostElement = instance?.Host;
                    // The host id is recorded for any host except a Room.
                    if (hostElement != null && hostElement is not Room)
                    {
                        flatSurfaceElement.HostId = hostElement.Id.Value;
                        flatSurfaceElement.element = element;
                    }

                    // Shading devices keep the defaults and the exported mesh, but still carry the
                    // host id set above.
                    if (type != ExportType.ShadingDevices && instance != null)
                    {
                        (direction, reverse) = FillFromFamilyInstance(flatSurfaceElement, instance,
                        view3d, linkTransform);
                    }
                }
            }

            // A mesh built by a branch takes priority and is returned unfiltered. Only an empty
            // one is replaced by the exported mesh.
            if (flatSurfaceElement.Mesh.Vertices.Count == 0)
            {
                flatSurfaceElement.Mesh = defaultMesh;

                if (direction != null)
                {
                    // Keeps triangles whose normal lies within the threshold angle of the
                    // direction. For a floor the direction is (0,0,1), so with a 10 degree
                    // threshold only near-upward faces remain.
                    flatSurfaceElement.FilterByNormalAndAngle(direction,
                        _thresholdAngleDegree * (Math.PI / 180));

                    if (reverse) flatSurfaceElement.Mesh.Reverse();
                }

                // Applied whether or not a direction was available.
                flatSurfaceElement.FilterByZoneAreaThreshold(_thresholdMinimalAreaSquareFeet);
            }

            return flatSurfaceElement;
        }

        /// <summary>
        /// Same fallback as GetFlatSurfaceElement, but only the shaft category is checked. It
        /// applies no link transform and has no element-specific branch, so the direction is always
        /// the default.
        /// </summary>
        public FlatSurfaceElement GetFlatSurfaceElementForShaft(Element element, TriangleMesh defaultMesh, ExportType type)
        {
            if (type == ExportType.ShaftOpening && element.Category.Id.Value != (int)BuiltInCategory.OST_ShaftOpening)
            {
                return null;
            }

            FlatSurfaceElement flatSurfaceElement = new FlatSurfaceElement(element);
            var direction = _defaultDirection;
            var reverse = _defaultReverse;
           
            if (flatSurfaceElement.Mesh.Vertices.Count == 0)
            {
                flatSurfaceElement.Mesh = defaultMesh;

                if (direction != null)
                {
                    flatSurfaceElement.FilterByNormalAndAngle(direction,
                        _thresholdAngleDegree * (Math.PI / 180));

                    if (reverse) flatSurfaceElement.Mesh.Reverse();
                }

                flatSurfaceElement.FilterByZoneAreaThreshold(_thresholdMinimalAreaSquareFeet);
            }

            return flatSurfaceElement;
        }

        /// <summary>
        /// Calculates the exterior normal direction of a wall.
        /// </summary>
        /// <remarks>
        /// Obtains the tangent of the wall's location curve (derivative at the start for lines,
        /// start-to-end direction otherwise), then computes the normal by cross-product with Z-axis.
        /// Applies flip adjustment if wall is flipped.
        /// </remarks>
        /// <param name="wall">The wall element to analyze.</param>
        /// <returns>
        /// The exterior normal vector of the wall, or BasisZ if the location is not a LocationCurve.
        /// </returns>
        private static XYZ GetWallExteriorDirection(Wall wall)
        {
            // BasisZ is returned when the wall has no location curve.
            XYZ direction = XYZ.BasisZ;
            if (wall.Location is not LocationCurve locCurve) return direction;

            var curve = locCurve.Curve;
            // For a line the tangent is the normalized first derivative at parameter 0. For any
            // other curve it is the chord from the start point to the end point.
            XYZ tangent = curve is Line ? curve.ComputeDerivatives(0.0, true).BasisX.Normalize()
                : (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();

            // Z cross tangent turns the tangent 90 degrees counterclockwise in plan. For a tangent
            // of (1,0,0) the result is (0,1,0), and if the wall is flipped it becomes (0,-1,0).
            direction = XYZ.BasisZ.CrossProduct(tangent);

            if (wall.Flipped) direction = -direction;

            return direction;
        }

        private static (XYZ, bool) FillFromRoof(FlatSurfaceElement flatSurfaceElement, HostObject roof, Transform linkTransform)
        {
            // Triangulates each bottom face of the roof into the element mesh, mapped by the link
            // transform. The reported direction is -Z with reverse set to true; these only take
            // effect if the mesh stays empty.
            var faceRefs = HostObjectUtils.GetBottomFaces(roof).ToList();
            foreach (var faceRef in faceRefs)
            {
                var geometryObject = roof.GetGeometryObjectFromReference(faceRef);
                if (geometryObject is not Face face) continue;

                var faceMesh = face.Triangulate();
                flatSurfaceElement.Mesh.FillFromMesh(faceMesh, linkTransform, true);
            }

            var direction = new XYZ(0, 0, -1);
            var reverse = true;
            return (direction, reverse);
        }

        private static (XYZ, bool) FillFromFloor(FlatSurfaceElement flatSurfaceElement, HostObject floor, Transform linkTransform)
        {
            // Mirrors FillFromRoof but uses the top faces and reports +Z.
            var faceRefs = HostObjectUtils.GetTopFaces(floor).ToList();
            foreach (var faceRef in faceRefs)
            {
                var geometryObject = floor.GetGeometryObjectFromReference(faceRef);
                if (geometryObject is not Face face) continue;

                var faceMesh = face.Triangulate();
                flatSurfaceElement.Mesh.FillFromMesh(faceMesh, linkTransform, true);
            }

            var direction = new XYZ(0, 0, 1);
            var reverse = true;
            return (direction, reverse);
        }

        /// <summary>
        /// Populates FlatSurfaceElement with boundary points and returns normal direction for various hosted elements.
        /// </summary>
        /// <remarks>
        /// Obtains curve points, normal directions, and reverse flags from curtain walls, curtain systems, 
        /// and generic wall/roof faces; falls back to default directions if no valid geometry found.
        /// </remarks>
        /// <param name="flatSurfaceElement">Target element to fill with point data.</param>
        /// <param name="instance">Instance containing geometry information.</param>
        /// <param name="view3d">3D view context for geometry computation.</param>
        /// <param name="linkTransform">Transform to apply to point coordinates.</param>
        /// <returns>
        /// Tuple containing normal direction and reverse flag indicating whether mesh is flipped.
        /// </returns>
        private (XYZ, bool) FillFromFamilyInstance(FlatSurfaceElement flatSurfaceElement, FamilyInstance instance, View3D view3d, Transform linkTransform)
        {
            // The bounding box of the instance geometry in this view is used by the roof branch to
            // pick the outline loop nearest the instance.
            var boundingBox = instance.get_Geometry(new Options() { View = view3d, ComputeReferences = true })
                .GetBoundingBox();
            var centerPoint = (boundingBox.Max + boundingBox.Min) / 2;

            var wallOrRoof = instance.Host;
            if (wallOrRoof is Wall wall)
            {
                if (wall.WallType.Kind != WallKind.Curtain)
                {
                    try
                    {
                        // The start point of each cutout curve forms the opening outline in order.
                        var points = ExporterIFCUtils.GetInstanceCutoutFromWall(instance.Document, wall, instance, out XYZ plane)
                            .Select(x => x.GetEndPoint(0)).ToList();
                        // Exactly one of the two flips mirrors the instance, so the point order is
                        // reversed. When both flips are set they cancel and the order is kept.
                        if (instance.FacingFlipped ^ instance.HandFlipped) points.Reverse();
                        flatSurfaceElement.Mesh.FillFromPoints(points, linkTransform);

                    }
                    catch { }

                    // Reached whether or not the cutout succeeded. On failure the mesh stays empty
                    // and the caller filters the exported mesh by this exterior direction.
                    var direction = GetWallExteriorDirection(wall);
                    var reverse = false;
                    return (direction, reverse);
                }
                else
                {
                    // The cell outline is built in a temporary element only to read its Normal.
                    // The target mesh stays empty, so the exported mesh is filtered by that
                    // normal.
                    var curtainGrid = wall.CurtainGrid;
                    var panelIds = curtainGrid.GetPanelIds().ToList();
                    var curtainCells = curtainGrid.GetCurtainCells().ToList();

                    // This assumes the panel ids and the curtain cells come back in the same
                    // order, so a panel's index picks its cell. An instance that is no panel, such
                    // as a mullion, has no cell and keeps the default direction.
                    var cellIndex = panelIds.IndexOf(instance.Id);
                    if (cellIndex < 0) return (_defaultDirection, _defaultReverse);
                    var cell = curtainCells[cellIndex];
                    // Only the first curve loop of the cell is used, taking the start point of
                    // each curve.
                    var curveArray = cell.CurveLoops[0];

                    var points = new List<XYZ>();
                    foreach (var curveObject in curveArray)
                    {
                        if (curveObject is Curve curve)
                        {
                            XYZ point = curve.GetEndPoint(0);
                            points.Add(point);
                        }
                    }

                    var flatSurfaceElement2 = new FlatSurfaceElement();
                    flatSurfaceElement2.Mesh.FillFromPoints(points, linkTransform);
                    var direction = flatSurfaceElement2.Normal;
                    // Reverse is the opposite of the wall's Flipped flag.
                    var reverse = !wall.Flipped;
                    return (direction, reverse);
                }
            }
            else if (wallOrRoof is RoofBase roof)
            {
                CurtainGridSet curtainGrids = null;
                if (roof is FootPrintRoof footPrintRoof) curtainGrids = footPrintRoof.CurtainGrids;
                else if (roof is ExtrusionRoof extrusionRoof) curtainGrids = extrusionRoof.CurtainGrids;

                // Each grid is searched for the panel, and a later grid that also contains it
                // replaces the points found earlier.
                if (curtainGrids != null && !curtainGrids.IsEmpty)
                {
                    var points = new List<XYZ>();
                    foreach (var curtainGridObject in curtainGrids)
                    {
                        if (curtainGridObject is CurtainGrid curtainGrid)
                        {
                            var panelIds = curtainGrid.GetPanelIds().ToList();
                            var cellIndex = panelIds.IndexOf(instance.Id);

                            if (cellIndex >= 0)
                            {
                                var curtainCells = curtainGrid.GetCurtainCells().ToList();
                                var cell = curtainCells[cellIndex];
                                var curveArray = cell.CurveLoops[0];

                                points = new List<XYZ>();
                                foreach (var curveObject in curveArray)
                                {
                                    if (curveObject is Curve curve)
                                    {
                                        XYZ point = curve.GetEndPoint(0);
                                        points.Add(point);
                                    }
                                }
                            }
                        }
                    }

                    // As with curtain walls, the temporary element only supplies a normal, and
                    // reverse is always true here.
                    var flatSurfaceElement2 = new FlatSurfaceElement();
                    flatSurfaceElement2.Mesh.FillFromPoints(points, linkTransform);
                    var direction = flatSurfaceElement2.Normal;
                    var reverse = true;
                    return (direction, reverse);

                }
                else
                {
                    // For a roof without curtain grids, an outline of the opening is chosen from
                    // the loops of the roof's bottom faces.
                    CurveLoop selectedCurveLoop = null;

                    List<XYZ> points = [];

                    var minDist = double.MaxValue;
                    var minCount = double.MaxValue;
                    CurveLoop fallbackCurveLoop = null;
                    foreach (var faceRef in HostObjectUtils.GetBottomFaces(wallOrRoof as HostObject))
                    {
                        if (wallOrRoof.GetGeometryObjectFromReference(faceRef) is Face face)
                        {
                            foreach (var curveLoop in face.GetEdgesAsCurveLoops())
                            {
                                // A loop counts as contained only if every curve's start and end
                                // lie inside the instance bounding box on all three axes,
                                // inclusive.
                                var isContained = true;
                                var i = 0;
                                foreach (var curve in curveLoop)
                                {
                                    i++;
                                    if (isContained)
                                    {
                                        var bbMin = boundingBox.Min;
                                        var bbMax = boundingBox.Max;
                                        var curMin = curve.GetEndPoint(0);
                                        var curMax = curve.GetEndPoint(1);

                                        var case1 = bbMin.X <= curMin.X && bbMin.Y <= curMin.Y && bbMin.Z <= curMin.Z;
                                        var case2 = curMin.X <= bbMax.X && curMin.Y <= bbMax.Y && curMin.Z <= bbMax.Z;
                                        var case3 = bbMin.X <= curMax.X && bbMin.Y <= curMax.Y && bbMin.Z <= curMax.Z;
                                        var case4 = curMax.X <= bbMax.X && curMax.Y <= bbMax.Y && curMax.Z <= bbMax.Z;
                                        if (!(case1 && case2 && case3 && case4)) isContained = false;
                                    }

                                    // Tracked over every curve of every loop, so the fallback is
                                    // the loop holding the curve start nearest the bounding box
                                    // center.
                                    var diff = curve.GetEndPoint(0).DistanceTo(centerPoint);
                                    if (diff < minDist)
                                    {
                                        minDist = diff;
                                        fallbackCurveLoop = curveLoop;
                                    }
                                }

                                // Among contained loops the one with the fewest curves wins, and
                                // later ties replace earlier ones. For contained loops of 12 and 4
                                // curves, the 4-curve loop is chosen.
                                if (isContained && i <= minCount)
                                {
                                    minCount = i;
                                    selectedCurveLoop = curveLoop;
                                }
                            }
                        }
                    }

                    // The nearest-curve loop is used only when no loop is fully contained.
                    if (selectedCurveLoop == null) selectedCurveLoop = fallbackCurveLoop;

                    if (selectedCurveLoop != null)
                    {
                        points = selectedCurveLoop.Select(c => c.GetEndPoint(0)).ToList();
                        if (instance.FacingFlipped ^ instance.HandFlipped) points.Reverse();
                        flatSurfaceElement.Mesh.FillFromPoints(points, linkTransform);
                        // If no face yields any loop, this return is skipped and the defaults are
                        // returned at the end.
                        return (_defaultDirection, _defaultReverse);
                    }
                }
            }
            else if (wallOrRoof is CurtainSystem curtainSystem)
            {
                // Same panel lookup as for curtain roofs, applied to each grid of the curtain
                // system.
                var points = new List<XYZ>();
                foreach (var curtainGridObject in curtainSystem.CurtainGrids)
                {
                    if (curtainGridObject is CurtainGrid curtainGrid)
                    {
                        var panelIds = curtainGrid.GetPanelIds().ToList();
                        var cellIndex = panelIds.IndexOf(instance.Id);

                        if (cellIndex >= 0)
                        {
                            var curtainCells = curtainGrid.GetCurtainCells().ToList();
                            var cell = curtainCells[cellIndex];
                            var curveArray = cell.CurveLoops[0];

                            points = new List<XYZ>();
                            foreach (var curveObject in curveArray)
                            {
                                if (curveObject is Curve curve)
                                {
                                    XYZ point = curve.GetEndPoint(0);
                                    points.Add(point);
                                }
                            }
                        }
                    }
                }

                var flatSurfaceElement2 = new FlatSurfaceElement();
                flatSurfaceElement2.Mesh.FillFromPoints(points, linkTransform);
                var direction = flatSurfaceElement2.Normal;
                var reverse = true;
                return (direction, reverse);
            }

            return (_defaultDirection, _defaultReverse);
        }

        private static (XYZ, bool) FillFromWall(FlatSurfaceElement flatSurfaceElement, Wall wall, Transform linkTransform)
        {
            // Uses the interior-shell side faces. References that do not resolve to a face, and
            // faces with no area, are skipped.
            var faceRefs = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Interior);
            foreach (var faceRef in faceRefs)
            {
                if (faceRef is not Reference reference) continue;
                var geometryObject = wall.GetGeometryObjectFromReference(reference);
                if (geometryObject is not Face face || face.Area <= 0) continue;

                var faceMesh = face.Triangulate();

                flatSurfaceElement.Mesh.FillFromMesh(faceMesh, linkTransform, false);
            }

            // Unlike the instance branches, the wall mesh is returned as built, and this direction
            // only matters if no face produced triangles.
            var direction = GetWallExteriorDirection(wall);
            var reverse = false;
            return (direction, reverse);
        }

        private static List<FlatSurfaceElement> GetWallSweep(View3D view3d)
        {
            var flatSurfaceElements = new List<FlatSurfaceElement>();
            // Limited to non-type WallSweep elements visible in this view.
            var wallSweeps = new FilteredElementCollector(view3d.Document, view3d.Id)
                .WhereElementIsNotElementType()
                .OfClass(typeof(WallSweep))
                .ToElements();

            foreach (var wallSweep in wallSweeps)
            {
                if (wallSweep is not WallSweep ws) continue;

                var flatSurfaceElement = new FlatSurfaceElement();
                // Only the first geometry object is read, and a sweep whose first object is not a
                // Solid is skipped.
                if (ws.get_Geometry(new Options()).FirstOrDefault() is not Solid solid) continue;

                foreach (Face face in solid.Faces)
                {
                    if (face.Area <= 0) continue;

                    var faceMesh = face.Triangulate();
                    // Identity transform: sweeps are taken from the view's own document without
                    // link mapping.
                    var linkTransform = Transform.Identity;

                    flatSurfaceElement.Mesh.FillFromMesh(faceMesh, linkTransform, false);
                }

                // Sweeps are added without the direction and area filters that
                // GetFlatSurfaceElement applies to exported elements.
                flatSurfaceElements.Add(flatSurfaceElement);
            }

            return flatSurfaceElements;
        }
    }
}
