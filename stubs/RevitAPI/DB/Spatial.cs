// Stand-in for the Revit API: rooms and spaces, plan topology, room geometry, host-object faces, IFC cut-outs, stairs. Written from the add-in's callers; not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A room or space: a plan polygon (StandInBoundary) on its level, from the level's elevation
    /// plus the base offset up to the upper limit's elevation plus the limit offset, cut off by the
    /// lowest floor or roof above it.
    /// </summary>
    public class SpatialElement : Element
    {
        string number = "";
        ElementId upperLimitId = ElementId.InvalidElementId;
        double limitOffset = 8;

        public SpatialElement()
        {
            StandInAddParameter(BuiltInParameter.ROOM_NAME, "Room");
            StandInAddParameter(BuiltInParameter.ROOM_LOWER_OFFSET, 0.0);
        }

        IList<XYZ> boundary;

        /// <summary>Stand-in: the plan outline (z ignored; a closing repeat of the first point is dropped); null while unplaced.</summary>
        public IList<XYZ> StandInBoundary
        {
            get => boundary;
            set
            {
                var b = value?.ToList();
                if (b != null && b.Count > 1 && b[b.Count - 1].IsAlmostEqualTo(b[0])) b.RemoveAt(b.Count - 1);
                boundary = b;
            }
        }
        public ElementId StandInPhaseId { get; set; } = ElementId.InvalidElementId;

        public string Number
        {
            get => number;
            set { string old = number; StandInChange(() => number = old); number = value ?? ""; }
        }

        /// <summary>"Name Number", as Revit shows rooms; setting it sets the ROOM_NAME parameter.</summary>
        public override string Name
        {
            get
            {
                string n = get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? "";
                return string.IsNullOrEmpty(number) ? n : n + " " + number;
            }
            set => get_Parameter(BuiltInParameter.ROOM_NAME).Set(value ?? "");
        }

        public Level Level => StandInLookup(LevelId) as Level;

        internal bool StandInPlaced => StandInBoundary != null && StandInBoundary.Count >= 3;

        public double Area => StandInPlaced ? Math.Abs(PlanGeometry.SignedArea(StandInBoundary)) : 0;

        public double Perimeter => StandInPlaced
            ? StandInBoundary.Select((p, i) => PlanGeometry.Flat(p).DistanceTo(PlanGeometry.Flat(StandInBoundary[(i + 1) % StandInBoundary.Count]))).Sum()
            : 0;

        /// <summary>A point inside the outline unless set explicitly; null while unplaced.</summary>
        public override Location Location
        {
            get => base.Location ?? (StandInPlaced ? new LocationPoint(PlanGeometry.InteriorPoint(StandInBoundary, StandInBaseElevation)) : null);
            set => base.Location = value;
        }

        public Level StandInUpperLimit
        {
            get => StandInLookup(upperLimitId) as Level;
            set { var old = upperLimitId; StandInChange(() => upperLimitId = old); upperLimitId = value?.Id ?? ElementId.InvalidElementId; }
        }

        public double StandInLimitOffset
        {
            get => limitOffset;
            set { double old = limitOffset; StandInChange(() => limitOffset = old); limitOffset = value; }
        }

        protected double StandInBaseOffset
        {
            get => get_Parameter(BuiltInParameter.ROOM_LOWER_OFFSET)?.AsDouble() ?? 0;
            set => get_Parameter(BuiltInParameter.ROOM_LOWER_OFFSET).Set(value);
        }

        internal double StandInBaseElevation => (Level?.Elevation ?? 0) + StandInBaseOffset;

        protected double StandInUnboundedHeight =>
            StandInPlaced ? ((StandInUpperLimit ?? Level)?.Elevation ?? 0) + limitOffset - StandInBaseElevation : 0;

        protected double StandInVolume
        {
            get
            {
                var shell = StandInShell(out _);
                return shell == null ? 0 : Area * (shell.GetBoundingBox().Max.Z - StandInBaseElevation);
            }
        }

        /// <summary>Places the element on a level with an outline (as NewRoom does).</summary>
        internal void StandInPlace(Level level, IList<XYZ> boundary)
        {
            var oldLevel = LevelId;
            var oldBoundary = StandInBoundary;
            var oldUpper = upperLimitId;
            StandInChange(() => { LevelId = oldLevel; StandInBoundary = oldBoundary; upperLimitId = oldUpper; });
            LevelId = level.Id;
            StandInBoundary = boundary.ToList();
            if (upperLimitId == ElementId.InvalidElementId) upperLimitId = level.Id;
        }

        /// <summary>The closed prism of the element; faces: bottom, top, then one side per outline edge.</summary>
        internal Solid StandInShell(out Element topBounding)
        {
            topBounding = null;
            if (!StandInPlaced) return null;
            double bottom = StandInBaseElevation;
            double top = bottom + StandInUnboundedHeight;
            XYZ inside = PlanGeometry.InteriorPoint(StandInBoundary, bottom);
            // The lowest floor or roof above the base whose box covers the room's inside point.
            var above = (Document?.AllElements ?? Enumerable.Empty<Element>())
                .Where(e => e is Floor || e is RoofBase)
                .Select(e => new { Element = e, Box = e.get_BoundingBox(null) })
                .Where(c => c.Box != null && c.Box.Min.Z > bottom + 1e-6 && c.Box.Min.Z < top + 1e-6
                    && inside.X >= c.Box.Min.X && inside.X <= c.Box.Max.X && inside.Y >= c.Box.Min.Y && inside.Y <= c.Box.Max.Y)
                .OrderBy(c => c.Box.Min.Z).ThenBy(c => c.Element.Id.Value).FirstOrDefault();
            if (above != null)
            {
                top = Math.Min(top, above.Box.Min.Z);
                topBounding = above.Element;
            }
            if (top - bottom < 1e-6) return null;
            var solid = Solid.CreatePrism(StandInBoundary.Select(p => new XYZ(p.X, p.Y, bottom)).ToList(), new XYZ(0, 0, top - bottom));
            for (int i = 0; i < solid.Faces.Size; i++) solid.Faces[i].Reference = new Reference(Id, i);
            return solid;
        }

        public override BoundingBoxXYZ get_BoundingBox(View view) => StandInShell(out _)?.GetBoundingBox();
    }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public class SpatialElementGeometryCalculator
    {
        readonly Document document;
        readonly SpatialElementBoundaryOptions options;

        public SpatialElementGeometryCalculator(Document document) : this(document, new SpatialElementBoundaryOptions()) { }

        public SpatialElementGeometryCalculator(Document document, SpatialElementBoundaryOptions options)
        {
            // A null document throws this stub's ArgumentException. Revit throws its
            // ArgumentNullException for a null argument; that type derives from ArgumentException,
            // so a catch of ArgumentException still takes both.
            this.document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The document is null.");
            this.options = options ?? new SpatialElementBoundaryOptions();
        }

        /// <summary>Works only on a spatial element of the calculator's own document.</summary>
        public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement)
        {
            if (spatialElement == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The spatial element is null.");
            if (spatialElement.Document != document) throw new Autodesk.Revit.Exceptions.ArgumentException("The spatial element is not in the calculator's document.");
            var shell = spatialElement.StandInShell(out var top)
                ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The spatial element is not placed or not enclosed.");
            return new SpatialElementGeometryResults(spatialElement, shell, top, options.StoreFreeBoundaryFaces);
        }
    }

    public class SpatialElementGeometryResults
    {
        readonly SpatialElement spatial;
        readonly Solid shell;
        readonly Element topBounding;
        readonly bool storeFree;

        internal SpatialElementGeometryResults(SpatialElement spatial, Solid shell, Element topBounding, bool storeFree)
        {
            this.spatial = spatial;
            this.shell = shell;
            this.topBounding = topBounding;
            this.storeFree = storeFree;
        }

        public Solid GetGeometry() => shell;

        /// <summary>
        /// The element faces that bound a face of the geometry: the floor on the room's level for
        /// the bottom, the floor or roof above for the top, for a side the walls whose location line
        /// runs along its bottom edge (within half the wall's width), each over the height it
        /// covers. Unbounded parts are free subfaces when StoreFreeBoundaryFaces is set. Null for a
        /// face that is not one of GetGeometry()'s own (a face of a transformed copy, say).
        /// </summary>
        public IList<SpatialElementBoundarySubface> GetBoundaryFaceInfo(Face face)
        {
            var result = new List<SpatialElementBoundarySubface>();
            int index = IndexOf(face);
            if (index < 0) return null;
            var own = shell.Faces[index];
            var doc = spatial.Document;
            if (index <= 1)
            {
                Element bounding = index == 1 ? topBounding : BottomFloor();
                if (bounding != null)
                    result.Add(new SpatialElementBoundarySubface(face, face, bounding, FaceOf(bounding, index == 1 ? -1 : 1), index == 1 ? SubfaceType.Top : SubfaceType.Bottom));
                else if (storeFree)
                    result.Add(new SpatialElementBoundarySubface(face, face, null, null, index == 1 ? SubfaceType.Top : SubfaceType.Bottom));
                return result;
            }

            var b = spatial.StandInBoundary;
            int k = index - 2;
            XYZ p = PlanGeometry.Flat(b[k]), q = PlanGeometry.Flat(b[(k + 1) % b.Count]);
            double length = p.DistanceTo(q);
            XYZ u = (q - p).Normalize();
            var box = own.Triangulate().Vertices;
            double z0 = box.Min(v => v.Z), z1 = box.Max(v => v.Z);
            XYZ normal = own.ComputeNormal(new UV());

            var pieces = new List<Tuple<double, double, Wall, double, double>>();
            // Every straight wall in the document counts here, whatever its Room Bounding
            // parameter. Revit bounds a room only by room-bounding elements, so a wall set not to
            // bound rooms would still appear as a bounding face in this stub.
            foreach (var wall in doc.AllElements.OfType<Wall>())
            {
                if (!((wall.Location as LocationCurve)?.Curve is Line line)) continue;
                XYZ a = PlanGeometry.Flat(line.GetEndPoint(0)), c = PlanGeometry.Flat(line.GetEndPoint(1));
                double reach = wall.Width / 2 + 1e-6;
                if (PlanGeometry.DistanceToLine(a, p, u) > reach || PlanGeometry.DistanceToLine(c, p, u) > reach) continue;
                var wallBox = wall.get_BoundingBox(null);
                double wz0 = wallBox?.Min.Z ?? wall.StandInBaseElevation, wz1 = wallBox?.Max.Z ?? wz0 + wall.StandInHeight;
                if (wz1 <= z0 + 1e-6 || wz0 >= z1 - 1e-6) continue;
                double ta = (a - p).DotProduct(u), tc = (c - p).DotProduct(u);
                double s = Math.Max(0, Math.Min(ta, tc)), e = Math.Min(length, Math.Max(ta, tc));
                if (e - s > 1e-6) pieces.Add(Tuple.Create(s, e, wall, Math.Max(z0, wz0), Math.Min(z1, wz1)));
            }

            // One band per height range the same walls bound (walls of two storeys split a tall room's side).
            var heights = pieces.SelectMany(t => new[] { t.Item4, t.Item5 }).Concat(new[] { z0, z1 }).Distinct().OrderBy(z => z).ToList();
            for (int h = 0; h + 1 < heights.Count; h++)
            {
                double b0 = heights[h], b1 = heights[h + 1];
                if (b1 - b0 <= 1e-6) continue;
                bool whole = b0 - z0 < 1e-6 && z1 - b1 < 1e-6;
                double cursor = 0;
                foreach (var piece in pieces.Where(t => t.Item4 < b0 + 1e-6 && t.Item5 > b1 - 1e-6).OrderBy(t => t.Item1).ThenBy(t => t.Item3.Id.Value))
                {
                    double s = Math.Max(cursor, piece.Item1), e = piece.Item2;
                    if (e - s <= 1e-6) continue;
                    if (s - cursor > 1e-6 && storeFree) result.Add(Free(face, Strip(p, u, cursor, s, b0, b1, normal)));
                    var sub = whole && s < 1e-6 && e > length - 1e-6 ? face : Strip(p, u, s, e, b0, b1, normal);
                    result.Add(new SpatialElementBoundarySubface(face, sub, piece.Item3, WallFaceToward(piece.Item3, -normal), SubfaceType.Side));
                    cursor = e;
                }
                if (length - cursor > 1e-6 && storeFree)
                    result.Add(Free(face, whole && cursor < 1e-6 ? face : Strip(p, u, cursor, length, b0, b1, normal)));
            }
            return result;
        }

        static SpatialElementBoundarySubface Free(Face spatialFace, Face sub) =>
            new SpatialElementBoundarySubface(spatialFace, sub, null, null, SubfaceType.Side);

        static Face Strip(XYZ p, XYZ u, double s, double e, double z0, double z1, XYZ normal)
        {
            XYZ a = p + u * s, c = p + u * e;
            var pts = new List<XYZ> { new XYZ(a.X, a.Y, z0), new XYZ(c.X, c.Y, z0), new XYZ(c.X, c.Y, z1), new XYZ(a.X, a.Y, z1) };
            var f = new PlanarFace(pts);
            if (f.FaceNormal.DotProduct(normal) < 0) { pts.Reverse(); f = new PlanarFace(pts); }
            return f;
        }

        int IndexOf(Face face)
        {
            for (int i = 0; i < shell.Faces.Size; i++)
                if (ReferenceEquals(shell.Faces[i], face)) return i;
            return -1;
        }

        Element BottomFloor()
        {
            XYZ inside = PlanGeometry.InteriorPoint(spatial.StandInBoundary, 0);
            return spatial.Document.AllElements.OfType<Floor>().FirstOrDefault(f =>
            {
                var box = f.get_BoundingBox(null);
                return f.LevelId == spatial.LevelId && box != null
                    && inside.X >= box.Min.X && inside.X <= box.Max.X && inside.Y >= box.Min.Y && inside.Y <= box.Max.Y;
            });
        }

        /// <summary>The face of the element's solid facing up (+1) or down (-1).</summary>
        static Face FaceOf(Element element, int up) =>
            element.StandInGeometry?.Faces.Where(f => f.ComputeNormal(new UV()).Z * up > 1e-6)
                .OrderByDescending(f => up * f.Triangulate().Vertices.Average(v => v.Z)).FirstOrDefault();

        static Face WallFaceToward(Wall wall, XYZ direction) =>
            wall.StandInGeometry?.Faces.OrderByDescending(f => f.ComputeNormal(new UV()).DotProduct(direction)).FirstOrDefault();
    }

    public class SpatialElementBoundarySubface
    {
        readonly Face spatialFace, subface, boundingFace;

        internal SpatialElementBoundarySubface(Face spatialFace, Face subface, Element bounding, Face boundingFace, SubfaceType type)
        {
            this.spatialFace = spatialFace;
            this.subface = subface;
            this.boundingFace = boundingFace;
            SubfaceType = type;
            SubfaceArisesFromElementFace = bounding != null;
            SpatialBoundaryElement = bounding == null ? new LinkElementId(ElementId.InvalidElementId) : new LinkElementId(bounding.Id);
        }

        public bool SubfaceArisesFromElementFace { get; }
        public LinkElementId SpatialBoundaryElement { get; }
        public SubfaceType SubfaceType { get; }
        public Face GetSubface() => subface;
        public Face GetSpatialElementFace() => spatialFace;
        public Face GetBoundingElementFace() => boundingFace;
    }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostElementId)
        {
            HostElementId = hostElementId;
            LinkInstanceId = ElementId.InvalidElementId;
            LinkedElementId = ElementId.InvalidElementId;
        }

        public LinkElementId(ElementId linkInstanceId, ElementId linkedElementId)
        {
            HostElementId = ElementId.InvalidElementId;
            LinkInstanceId = linkInstanceId;
            LinkedElementId = linkedElementId;
        }

        public ElementId HostElementId { get; }
        public ElementId LinkInstanceId { get; }
        public ElementId LinkedElementId { get; }
    }

    // ---- plan topology ----

    /// <summary>
    /// The enclosed regions of the location lines of the walls on a level: the lines are split
    /// where they cross or where one ends on another, loose ends are dropped, and each minimal
    /// closed region is a circuit. (Islands inside a region are not subtracted from its area.)
    /// </summary>
    public class PlanTopology
    {
        readonly List<PlanCircuit> circuits = new List<PlanCircuit>();

        internal PlanTopology(Document document, Level level, Phase phase)
        {
            if (level == null || level.Document != document)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The level does not belong to the document.");
            Document = document;
            Level = level;
            Phase = phase;
            // Only the location lines of walls whose LevelId is this level count, each regardless
            // of its Room Bounding parameter. Room separation lines add nothing here. Revit builds
            // plan circuits from all room-bounding elements, room separation lines included.
            var segments = document.AllElements.OfType<Wall>()
                .Where(w => w.LevelId == level.Id)
                .Select(w => (w.Location as LocationCurve)?.Curve)
                .Where(c => c != null)
                .Select(c => Tuple.Create(PlanGeometry.Flat(c.GetEndPoint(0)), PlanGeometry.Flat(c.GetEndPoint(1))))
                .ToList();
            var rooms = document.AllElements.OfType<Room>()
                .Where(r => r.LevelId == level.Id && r.Location is LocationPoint
                    && (phase == null || r.StandInPhaseId == ElementId.InvalidElementId || r.StandInPhaseId == phase.Id))
                .Select(r => ((LocationPoint)r.Location).Point).ToList();
            foreach (var loop in PlanGeometry.MinimalCycles(segments))
            {
                var boundary = loop.Select(p => new XYZ(p.X, p.Y, level.Elevation)).ToList();
                circuits.Add(new PlanCircuit(this, boundary, rooms.Any(r => PlanGeometry.Inside(boundary, r))));
            }
        }

        internal Document Document { get; }
        public Level Level { get; }
        public Phase Phase { get; }
        public PlanCircuitSet Circuits => new PlanCircuitSet(circuits);
    }

    public class PlanCircuit
    {
        internal PlanCircuit(PlanTopology topology, List<XYZ> boundary, bool roomLocated)
        {
            Topology = topology;
            StandInBoundary = boundary;
            IsRoomLocated = roomLocated;
        }

        internal PlanTopology Topology { get; }
        /// <summary>Stand-in: the circuit's outline on the level, counter-clockwise.</summary>
        public IList<XYZ> StandInBoundary { get; }
        public bool IsRoomLocated { get; internal set; }
        public double Area => Math.Abs(PlanGeometry.SignedArea(StandInBoundary));
        public int SideNum => StandInBoundary.Count;
    }

    public class PlanCircuitSet : StandInList<PlanCircuit>
    {
        internal PlanCircuitSet(IEnumerable<PlanCircuit> circuits) : base(circuits) { }
    }

    /// <summary>Plan (XY) helpers for the spatial stand-ins.</summary>
    internal static class PlanGeometry
    {
        const double Tol = 1e-6;

        public static XYZ Flat(XYZ p) => new XYZ(p.X, p.Y, 0);

        public static double SignedArea(IList<XYZ> poly)
        {
            double s = 0;
            for (int i = 0; i < poly.Count; i++)
            {
                XYZ a = poly[i], b = poly[(i + 1) % poly.Count];
                s += a.X * b.Y - b.X * a.Y;
            }
            return s / 2;
        }

        public static double DistanceToLine(XYZ point, XYZ origin, XYZ unitDirection)
        {
            XYZ v = point - origin;
            return (v - unitDirection * v.DotProduct(unitDirection)).GetLength();
        }

        public static bool Inside(IList<XYZ> poly, XYZ p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                XYZ a = poly[i], b = poly[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
            }
            return inside;
        }

        /// <summary>The centroid when it lies inside, else the centre of the largest triangle of the polygon.</summary>
        public static XYZ InteriorPoint(IList<XYZ> poly, double z)
        {
            var flat = poly.Select(Flat).ToList();
            double a = SignedArea(flat), cx = 0, cy = 0;
            for (int i = 0; i < flat.Count; i++)
            {
                XYZ p = flat[i], q = flat[(i + 1) % flat.Count];
                double c = p.X * q.Y - q.X * p.Y;
                cx += (p.X + q.X) * c;
                cy += (p.Y + q.Y) * c;
            }
            if (Math.Abs(a) > Tol)
            {
                var centroid = new XYZ(cx / (6 * a), cy / (6 * a), 0);
                if (Inside(flat, centroid)) return new XYZ(centroid.X, centroid.Y, z);
            }
            var mesh = new PlanarFace(flat).Triangulate();
            XYZ best = flat[0];
            double bestArea = -1;
            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                var t = mesh.get_Triangle(i);
                XYZ p0 = t.get_Vertex(0), p1 = t.get_Vertex(1), p2 = t.get_Vertex(2);
                double area = (p1 - p0).CrossProduct(p2 - p0).GetLength();
                if (area > bestArea) { bestArea = area; best = (p0 + p1 + p2) / 3; }
            }
            return new XYZ(best.X, best.Y, z);
        }

        /// <summary>The bounded faces of the plan graph of the segments, each counter-clockwise.</summary>
        public static List<List<XYZ>> MinimalCycles(List<Tuple<XYZ, XYZ>> segments)
        {
            // Split every segment where another crosses it or ends on it.
            var vertices = new List<XYZ>();
            int VertexOf(XYZ p)
            {
                for (int i = 0; i < vertices.Count; i++) if (vertices[i].IsAlmostEqualTo(p, Tol)) return i;
                vertices.Add(p);
                return vertices.Count - 1;
            }
            var edges = new HashSet<Tuple<int, int>>();
            foreach (var s in segments)
            {
                XYZ a = s.Item1, d = s.Item2 - s.Item1;
                double len2 = d.DotProduct(d);
                if (len2 < Tol * Tol) continue;
                var cuts = new List<double> { 0, 1 };
                foreach (var o in segments)
                {
                    if (ReferenceEquals(o, s)) continue;
                    foreach (var p in new[] { o.Item1, o.Item2 })
                    {
                        double t = (p - a).DotProduct(d) / len2;
                        if (t > 0 && t < 1 && (a + d * t).IsAlmostEqualTo(p, Tol)) cuts.Add(t);
                    }
                    XYZ e = o.Item2 - o.Item1;
                    double den = d.X * e.Y - d.Y * e.X;
                    if (Math.Abs(den) < 1e-12) continue;
                    XYZ w = o.Item1 - a;
                    double t1 = (w.X * e.Y - w.Y * e.X) / den, t2 = (w.X * d.Y - w.Y * d.X) / den;
                    if (t1 > 0 && t1 < 1 && t2 >= -1e-9 && t2 <= 1 + 1e-9) cuts.Add(t1);
                }
                var points = cuts.Distinct().OrderBy(t => t).Select(t => VertexOf(a + d * t)).ToList();
                for (int i = 0; i + 1 < points.Count; i++)
                    if (points[i] != points[i + 1])
                        edges.Add(Tuple.Create(Math.Min(points[i], points[i + 1]), Math.Max(points[i], points[i + 1])));
            }

            var neighbours = Enumerable.Range(0, vertices.Count).Select(_ => new HashSet<int>()).ToList();
            foreach (var e in edges) { neighbours[e.Item1].Add(e.Item2); neighbours[e.Item2].Add(e.Item1); }
            // Drop loose ends.
            for (bool changed = true; changed;)
            {
                changed = false;
                for (int v = 0; v < vertices.Count; v++)
                    if (neighbours[v].Count == 1)
                    {
                        int w = neighbours[v].First();
                        neighbours[v].Clear();
                        neighbours[w].Remove(v);
                        changed = true;
                    }
            }

            double Angle(int from, int to) => Math.Atan2(vertices[to].Y - vertices[from].Y, vertices[to].X - vertices[from].X);
            var sorted = neighbours.Select((n, v) => n.OrderBy(w => Angle(v, w)).ToList()).ToList();
            var used = new HashSet<Tuple<int, int>>();
            var cycles = new List<List<XYZ>>();
            for (int v0 = 0; v0 < vertices.Count; v0++)
                foreach (int w0 in sorted[v0])
                {
                    if (used.Contains(Tuple.Create(v0, w0))) continue;
                    var cycle = new List<int>();
                    int u = v0, v = w0;
                    while (used.Add(Tuple.Create(u, v)))
                    {
                        cycle.Add(u);
                        // At v, take the edge next clockwise from the way back to u: the face stays on the left.
                        var around = sorted[v];
                        int back = around.IndexOf(u);
                        int next = around[(back - 1 + around.Count) % around.Count];
                        u = v;
                        v = next;
                    }
                    var poly = cycle.Select(i => vertices[i]).ToList();
                    if (SignedArea(poly) > Tol) cycles.Add(poly);
                }
            return cycles;
        }
    }

    // ---- host faces ----

    public static class HostObjectUtils
    {
        public static IList<Reference> GetTopFaces(HostObject hostObject) => FacesWhere(hostObject, n => n.Z > 1e-6);

        public static IList<Reference> GetBottomFaces(HostObject hostObject) => FacesWhere(hostObject, n => n.Z < -1e-6);

        /// <summary>For a wall: the side face along its orientation (exterior) or against it (interior).</summary>
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType shellLayerType)
        {
            if (!(hostObject is Wall wall)) return new List<Reference>();
            XYZ target = shellLayerType == ShellLayerType.Exterior ? wall.Orientation : -wall.Orientation;
            return FacesWhere(hostObject, n => n.IsAlmostEqualTo(target, 1e-6));
        }

        static IList<Reference> FacesWhere(Element element, Func<XYZ, bool> normalTest)
        {
            var result = new List<Reference>();
            var solid = element?.StandInGeometry;
            if (solid == null) return result;
            for (int i = 0; i < solid.Faces.Size; i++)
                if (normalTest(solid.Faces[i].ComputeNormal(new UV()))) result.Add(new Reference(element.Id, i));
            return result;
        }
    }
}

namespace Autodesk.Revit.DB.IFC
{
    public static class ExporterIFCUtils
    {
        /// <summary>
        /// The rectangle that the instance's bounding box cuts in the wall's exterior face (a closed
        /// loop of lines facing out of the wall); cutDir is the wall's orientation.
        /// </summary>
        public static CurveLoop GetInstanceCutoutFromWall(Document document, Wall wall, FamilyInstance instance, out XYZ cutDir)
        {
            cutDir = null;
            var line = (wall?.Location as LocationCurve)?.Curve as Line
                ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The wall has no straight location line.");
            var box = instance?.get_BoundingBox(null)
                ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The instance has no geometry.");
            XYZ d = wall.StandInDirection, n = wall.Orientation;
            XYZ start = PlanGeometry.Flat(line.GetEndPoint(0));
            double length = start.DistanceTo(PlanGeometry.Flat(line.GetEndPoint(1)));
            var along = new List<double>();
            foreach (double x in new[] { box.Min.X, box.Max.X })
                foreach (double y in new[] { box.Min.Y, box.Max.Y })
                    along.Add((new XYZ(x, y, 0) - start).DotProduct(d));
            double s0 = Math.Max(0, along.Min()), s1 = Math.Min(length, along.Max());
            if (s1 - s0 < 1e-6 || box.Max.Z - box.Min.Z < 1e-6)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The instance does not cut the wall.");
            XYZ face = start + n * (wall.Width / 2);
            XYZ P(double s, double z) => new XYZ(face.X + d.X * s, face.Y + d.Y * s, z);
            var pts = new List<XYZ> { P(s0, box.Min.Z), P(s1, box.Min.Z), P(s1, box.Max.Z), P(s0, box.Max.Z) };
            if (d.CrossProduct(XYZ.BasisZ).DotProduct(n) < 0) pts.Reverse();
            var loop = new CurveLoop();
            for (int i = 0; i < pts.Count; i++) loop.Append(Line.CreateBound(pts[i], pts[(i + 1) % pts.Count]));
            cutDir = n;
            return loop;
        }

        /// <summary>The area of planar loops: the largest loop less the others (its holes).</summary>
        public static double ComputeAreaOfCurveLoops(IList<CurveLoop> curveLoops)
        {
            var areas = (curveLoops ?? new List<CurveLoop>()).Select(loop =>
            {
                var pts = loop.Select(c => c.GetEndPoint(0)).ToList();
                XYZ sum = XYZ.Zero;
                for (int i = 1; i + 1 < pts.Count; i++) sum = sum + (pts[i] - pts[0]).CrossProduct(pts[i + 1] - pts[0]);
                return sum.GetLength() / 2;
            }).ToList();
            return areas.Count == 0 ? 0 : 2 * areas.Max() - areas.Sum();
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        public Room() { StandInCategory = BuiltInCategory.OST_Rooms; }

        public Level UpperLimit { get => StandInUpperLimit; set => StandInUpperLimit = value; }
        public double LimitOffset { get => StandInLimitOffset; set => StandInLimitOffset = value; }
        public double BaseOffset { get => StandInBaseOffset; set => StandInBaseOffset = value; }
        public double UnboundedHeight => StandInUnboundedHeight;
        /// <summary>
        /// This always gives Area times the height from the base up to the shell's top. Revit's
        /// Room.Volume is 0 while volume computation is turned off in the area and volume settings.
        /// </summary>
        public double Volume => StandInVolume;

        /// <summary>The room's closed solid (empty when unplaced).</summary>
        public GeometryElement ClosedShell
        {
            get
            {
                var shell = StandInShell(out _);
                return new GeometryElement(shell == null ? new GeometryObject[0] : new GeometryObject[] { shell });
            }
        }
    }

    public class Stairs : Element
    {
        public Stairs() { StandInCategory = BuiltInCategory.OST_Stairs; }
        public static bool IsByComponent(Document document, ElementId stairsId) => document.GetElement(stairsId) is Stairs;
        public ElementId MultistoryStairsId { get; set; } = ElementId.InvalidElementId;
        public List<ElementId> StandInLandingIds { get; } = new List<ElementId>();
        public List<ElementId> StandInRunIds { get; } = new List<ElementId>();
        public ICollection<ElementId> GetStairsLandings() => StandInLandingIds.ToList();
        public ICollection<ElementId> GetStairsRuns() => StandInRunIds.ToList();
        public int ActualRisersNumber { get; set; }
        public double ActualTreadDepth { get; set; }
    }

    public class StairsLanding : Element
    {
        public CurveLoop StandInFootprint { get; set; } = new CurveLoop();
        public CurveLoop GetFootprintBoundary() => StandInFootprint;
    }

    public class StairsRun : Element
    {
        public double ActualRunWidth { get; set; }
    }

    public class MultistoryStairs : Element
    {
        public List<ElementId> StandInStairsIds { get; } = new List<ElementId>();
        public ISet<ElementId> GetAllStairsIds() => new HashSet<ElementId>(StandInStairsIds);
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        public Space() { StandInCategory = BuiltInCategory.OST_MEPSpaces; }

        public Level UpperLimit { get => StandInUpperLimit; set => StandInUpperLimit = value; }
        public double LimitOffset { get => StandInLimitOffset; set => StandInLimitOffset = value; }
        public double BaseOffset { get => StandInBaseOffset; set => StandInBaseOffset = value; }
        public double UnboundedHeight => StandInUnboundedHeight;
        public double Volume => StandInVolume;
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    /// <summary>Placeholder: the add-in imports this namespace but uses nothing from it.</summary>
    public class AnalysisDisplayStyle : Element { }
}
