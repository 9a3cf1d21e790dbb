// Stand-in for the Revit API (Autodesk.Revit.DB): curves, faces, meshes, solids and geometry containers. Written from the add-in's callers; not Autodesk's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Revit's GeometryObject also has members such as Id and GraphicsStyleId, which this stub does
    /// not have.
    /// </summary>
    public abstract class GeometryObject
    {
    }

    // ---- Curves ----

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        /// <summary>Origin = point at the parameter, BasisX = first derivative (normalized parameter runs 0..1).</summary>
        public abstract Transform ComputeDerivatives(double parameter, bool normalized);
        public abstract Curve CreateTransformed(Transform transform);
    }

    public class Line : Curve
    {
        /// <summary>Curves shorter than this (1/256 ft) cannot be made.</summary>
        internal const double ShortCurveTolerance = 1.0 / 256;

        readonly XYZ start, end;

        // Unchecked: used for face edges, which may be shorter than the short-curve tolerance.
        internal Line(XYZ start, XYZ end) { this.start = start; this.end = end; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null || endpoint2 == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("An end point is null.");
            if (endpoint1.DistanceTo(endpoint2) < ShortCurveTolerance)
                throw new Autodesk.Revit.Exceptions.ArgumentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Direction => (end - start).Normalize();
        public XYZ Origin => start;
        public override double Length => start.DistanceTo(end);

        public override XYZ GetEndPoint(int index)
        {
            if (index == 0) return start;
            if (index == 1) return end;
            throw new Autodesk.Revit.Exceptions.ArgumentException("The index must be 0 or 1.");
        }

        public override Transform ComputeDerivatives(double parameter, bool normalized)
        {
            XYZ d = normalized ? end - start : Direction;
            var t = Transform.Identity;
            t.Origin = start + d * parameter;
            t.BasisX = d;
            t.BasisY = XYZ.Zero;
            t.BasisZ = XYZ.Zero;
            return t;
        }

        public override Curve CreateTransformed(Transform transform) => new Line(transform.OfPoint(start), transform.OfPoint(end));
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        readonly List<Curve> curves = new List<Curve>();

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var c in curves) loop.Append(c);
            return loop;
        }

        /// <summary>
        /// Any curve is appended unchecked here, while Revit's CurveLoop.Append throws when the
        /// curve does not continue from the previous curve's end. A loop built here can be broken
        /// in ways that Revit would reject.
        /// </summary>
        public void Append(Curve curve) => curves.Add(curve);
        public int NumberOfCurves() => curves.Count;
        public bool IsOpen() =>
            curves.Count == 0 || !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curves[0].GetEndPoint(0));

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Stand-in: the list behind the API's sets and arrays (their Size, IsEmpty and enumeration).</summary>
    public abstract class StandInList<T> : IEnumerable<T>
    {
        protected readonly List<T> items;
        protected StandInList() { items = new List<T>(); }
        protected StandInList(IEnumerable<T> items) { this.items = items.ToList(); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray : StandInList<Curve>
    {
        public void Append(Curve curve) => items.Add(curve);
        public Curve this[int index] => items[index];
    }

    public class CurveArrArray : StandInList<CurveArray>
    {
        public void Append(CurveArray curves) => items.Add(curves);
        public CurveArray this[int index] => items[index];
    }

    // ---- Faces ----

    public class Reference
    {
        /// <summary>Stand-in: a reference to face number <paramref name="index"/> of the element's solid.</summary>
        public Reference(ElementId elementId, int index) { ElementId = elementId; StandInIndex = index; }
        public ElementId ElementId { get; }
        public int StandInIndex { get; }
    }

    public abstract class Face : GeometryObject
    {
        public abstract double Area { get; }
        public Mesh Triangulate() => Triangulate(0.5);
        public abstract Mesh Triangulate(double levelOfDetail);
        /// <summary>Outer loop first, then the holes.</summary>
        public abstract IList<CurveLoop> GetEdgesAsCurveLoops();
        public abstract XYZ ComputeNormal(UV point);
        /// <summary>
        /// The setter exists only in this stub, because Revit's Face.Reference is read-only.
        /// </summary>
        public Reference Reference { get; set; }
    }

    public class PlanarFace : Face
    {
        readonly List<XYZ> outer;
        readonly List<List<XYZ>> inner;

        /// <summary>
        /// The normal follows the right-hand rule of the outer loop. Inner loops are holes, in
        /// either winding. Repeated consecutive points and a closing copy of the first point are dropped.
        /// </summary>
        public PlanarFace(IList<XYZ> outerLoop, IList<IList<XYZ>> innerLoops = null)
        {
            outer = Clean(outerLoop);
            inner = (innerLoops ?? new List<IList<XYZ>>()).Select(Clean).Where(l => l.Count >= 3).ToList();
            XYZ n = AreaVector(outer);
            if (outer.Count < 3 || n.GetLength() < 1e-12)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The outer loop does not bound an area.");
            FaceNormal = n.Normalize();
            Origin = outer[0];
            XYZ x = XYZ.Zero;
            for (int i = 1; i < outer.Count && x.IsZeroLength(); i++)
            {
                XYZ e = outer[i] - outer[0];
                x = (e - FaceNormal * e.DotProduct(FaceNormal)).Normalize();
            }
            XVector = x;
            YVector = FaceNormal.CrossProduct(x);
        }

        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        public IList<XYZ> OuterLoop => outer.AsReadOnly();
        public IList<IList<XYZ>> InnerLoops => inner.Select(l => (IList<XYZ>)l.AsReadOnly()).ToList();

        public override double Area => AreaVector(outer).GetLength() / 2 - inner.Sum(l => AreaVector(l).GetLength() / 2);

        public override XYZ ComputeNormal(UV point) => FaceNormal;

        public override IList<CurveLoop> GetEdgesAsCurveLoops()
        {
            var loops = new List<CurveLoop> { LoopOf(outer) };
            foreach (var hole in inner)
            {
                // Holes run clockwise around the normal (reversed keeping the first point).
                var h = new List<XYZ>(hole);
                if (AreaVector(h).DotProduct(FaceNormal) > 0) h.Reverse(1, h.Count - 1);
                loops.Add(LoopOf(h));
            }
            return loops;
        }

        /// <summary>
        /// The level of detail is ignored here. Revit uses this value, from 0 to 1, to choose how
        /// finely a face is tessellated.
        /// </summary>
        public override Mesh Triangulate(double levelOfDetail)
        {
            var points = new List<XYZ>(outer);
            var holes = new List<List<int>>();
            foreach (var hole in inner)
            {
                holes.Add(Enumerable.Range(points.Count, hole.Count).ToList());
                points.AddRange(hole);
            }
            var uv = points.Select(p => { XYZ d = p - Origin; return new P2(d.DotProduct(XVector), d.DotProduct(YVector)); }).ToList();
            var triangles = PolygonTriangulator.Triangulate(uv, Enumerable.Range(0, outer.Count).ToList(), holes);
            return new Mesh(points, triangles);
        }

        /// <summary>Maps every point; a mirroring transform reverses the loops so the normal stays outward.</summary>
        public PlanarFace Transformed(Transform transform)
        {
            bool mirror = transform.Determinant < 0;
            List<XYZ> Map(IList<XYZ> loop)
            {
                var l = loop.Select(transform.OfPoint).ToList();
                if (mirror) l.Reverse();
                return l;
            }
            return new PlanarFace(Map(outer), inner.Select(l => (IList<XYZ>)Map(l)).ToList()) { Reference = Reference };
        }

        static CurveLoop LoopOf(List<XYZ> pts)
        {
            var loop = new CurveLoop();
            for (int i = 0; i < pts.Count; i++) loop.Append(new Line(pts[i], pts[(i + 1) % pts.Count]));
            return loop;
        }

        static List<XYZ> Clean(IList<XYZ> loop)
        {
            var r = new List<XYZ>();
            foreach (var p in loop)
                if (r.Count == 0 || !r[r.Count - 1].IsAlmostEqualTo(p)) r.Add(p);
            while (r.Count > 1 && r[r.Count - 1].IsAlmostEqualTo(r[0])) r.RemoveAt(r.Count - 1);
            return r;
        }

        /// <summary>Newell's vector: twice the area, along the right-hand-rule normal.</summary>
        internal static XYZ AreaVector(IList<XYZ> loop)
        {
            XYZ sum = XYZ.Zero, o = loop.Count > 0 ? loop[0] : XYZ.Zero;
            for (int i = 1; i + 1 < loop.Count; i++) sum = sum + (loop[i] - o).CrossProduct(loop[i + 1] - o);
            return sum;
        }
    }

    internal struct P2
    {
        public readonly double X, Y;
        public P2(double x, double y) { X = x; Y = y; }
    }

    /// <summary>Ear clipping of a 2D polygon with holes; holes are joined to the outline by bridge edges.</summary>
    internal static class PolygonTriangulator
    {
        public static List<int[]> Triangulate(IList<P2> pts, List<int> outer, List<List<int>> holes)
        {
            double size = 0;
            foreach (var p in pts) size = Math.Max(size, Math.Max(Math.Abs(p.X - pts[0].X), Math.Abs(p.Y - pts[0].Y)));
            double eps = 1e-12 * Math.Max(size * size, 1e-6);

            var poly = new List<int>(outer);
            if (SignedArea(pts, poly) < 0) poly.Reverse();
            var pending = holes.Select(h =>
            {
                var l = new List<int>(h);
                if (SignedArea(pts, l) > 0) l.Reverse(); // holes clockwise
                return l;
            }).OrderByDescending(h => h.Max(i => pts[i].X)).ToList();

            while (pending.Count > 0)
            {
                var hole = pending[0];
                pending.RemoveAt(0);
                int mPos = 0;
                for (int k = 1; k < hole.Count; k++) if (pts[hole[k]].X > pts[hole[mPos]].X) mPos = k;
                hole = hole.Skip(mPos).Concat(hole.Take(mPos)).ToList();
                int j = FindBridge(pts, poly, hole, pending, eps);
                var spliced = poly.Take(j + 1).ToList();
                spliced.AddRange(hole);
                spliced.Add(hole[0]);
                spliced.AddRange(poly.Skip(j));
                poly = spliced;
            }

            var tris = new List<int[]>();
            int start = 0;
            while (poly.Count > 3)
            {
                int n = poly.Count, ear = -1;
                for (int s = 0; s < n && ear < 0; s++)
                {
                    int i = (start + s) % n;
                    int a = poly[(i + n - 1) % n], b = poly[i], c = poly[(i + 1) % n];
                    if (Cross(pts[a], pts[b], pts[c]) > eps && !AnyInside(pts, poly, a, b, c, eps)) ear = i;
                }
                if (ear < 0)
                {
                    // Numerically stuck: drop a degenerate (zero-area) corner, or clip the widest corner.
                    double best = double.MinValue;
                    for (int i = 0; i < n; i++)
                    {
                        double cr = Cross(pts[poly[(i + n - 1) % n]], pts[poly[i]], pts[poly[(i + 1) % n]]);
                        if (Math.Abs(cr) <= eps) { ear = i; best = double.MaxValue; break; }
                        if (cr > best) { best = cr; ear = i; }
                    }
                    if (best == double.MaxValue) { poly.RemoveAt(ear); start = ear; continue; }
                }
                tris.Add(new[] { poly[(ear + n - 1) % n], poly[ear], poly[(ear + 1) % n] });
                poly.RemoveAt(ear);
                start = ear % poly.Count;
            }
            if (poly.Count == 3 && Math.Abs(Cross(pts[poly[0]], pts[poly[1]], pts[poly[2]])) > eps)
                tris.Add(new[] { poly[0], poly[1], poly[2] });
            return tris;
        }

        // Position in poly of the vertex that the hole's first (rightmost) vertex joins.
        static int FindBridge(IList<P2> pts, List<int> poly, List<int> hole, List<List<int>> pending, double eps)
        {
            P2 m = pts[hole[0]];
            var order = Enumerable.Range(0, poly.Count).OrderBy(k => Dist2(pts[poly[k]], m)).ToList();
            foreach (int k in order)
            {
                P2 v = pts[poly[k]];
                if (!InWedge(pts, poly, k, m)) continue;
                bool blocked = Edges(poly).Concat(Edges(hole)).Concat(pending.SelectMany(Edges)).Any(e =>
                {
                    P2 p = pts[e.Item1], q = pts[e.Item2];
                    if (Same(p, m) || Same(q, m) || Same(p, v) || Same(q, v)) return false;
                    return SegmentsTouch(m, v, p, q, eps);
                });
                if (!blocked) return k;
            }
            return order[0];
        }

        static IEnumerable<Tuple<int, int>> Edges(List<int> loop) =>
            loop.Select((v, i) => Tuple.Create(v, loop[(i + 1) % loop.Count]));

        // Does the direction from poly[k] towards m point into the polygon's interior there?
        static bool InWedge(IList<P2> pts, List<int> poly, int k, P2 m)
        {
            int n = poly.Count;
            P2 v = pts[poly[k]], a = pts[poly[(k + n - 1) % n]], b = pts[poly[(k + 1) % n]];
            double e1x = b.X - v.X, e1y = b.Y - v.Y, e2x = a.X - v.X, e2y = a.Y - v.Y, dx = m.X - v.X, dy = m.Y - v.Y;
            double c12 = e1x * e2y - e1y * e2x, c1d = e1x * dy - e1y * dx, cd2 = dx * e2y - dy * e2x;
            if (c12 >= 0) return c1d > 0 && cd2 > 0;
            double c2d = e2x * dy - e2y * dx, cd1 = dx * e1y - dy * e1x;
            return !(c2d >= 0 && cd1 >= 0);
        }

        static bool AnyInside(IList<P2> pts, List<int> poly, int a, int b, int c, double eps)
        {
            P2 pa = pts[a], pb = pts[b], pc = pts[c];
            foreach (int i in poly)
            {
                if (i == a || i == b || i == c) continue;
                P2 p = pts[i];
                if (Same(p, pa) || Same(p, pb) || Same(p, pc)) continue;
                if (Cross(pa, pb, p) >= -eps && Cross(pb, pc, p) >= -eps && Cross(pc, pa, p) >= -eps) return true;
            }
            return false;
        }

        static bool SegmentsTouch(P2 p1, P2 p2, P2 q1, P2 q2, double eps)
        {
            double d1 = Cross(q1, q2, p1), d2 = Cross(q1, q2, p2), d3 = Cross(p1, p2, q1), d4 = Cross(p1, p2, q2);
            if (((d1 > eps && d2 < -eps) || (d1 < -eps && d2 > eps)) && ((d3 > eps && d4 < -eps) || (d3 < -eps && d4 > eps)))
                return true;
            return (Math.Abs(d1) <= eps && OnSegment(q1, q2, p1)) || (Math.Abs(d2) <= eps && OnSegment(q1, q2, p2))
                || (Math.Abs(d3) <= eps && OnSegment(p1, p2, q1)) || (Math.Abs(d4) <= eps && OnSegment(p1, p2, q2));
        }

        static bool OnSegment(P2 a, P2 b, P2 p) =>
            p.X >= Math.Min(a.X, b.X) - 1e-12 && p.X <= Math.Max(a.X, b.X) + 1e-12 &&
            p.Y >= Math.Min(a.Y, b.Y) - 1e-12 && p.Y <= Math.Max(a.Y, b.Y) + 1e-12;

        static double Cross(P2 a, P2 b, P2 c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        static double Dist2(P2 a, P2 b) => (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);
        static bool Same(P2 a, P2 b) => Math.Abs(a.X - b.X) <= 1e-9 && Math.Abs(a.Y - b.Y) <= 1e-9;

        static double SignedArea(IList<P2> pts, List<int> loop)
        {
            double s = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                P2 p = pts[loop[i]], q = pts[loop[(i + 1) % loop.Count]];
                s += p.X * q.Y - q.X * p.Y;
            }
            return s / 2;
        }
    }

    public class FaceArray : StandInList<Face>
    {
        public void Append(Face face) => items.Add(face);
        public Face this[int index] => items[index];
    }

    // ---- Meshes ----

    public class Mesh : GeometryObject
    {
        readonly List<XYZ> vertices;
        readonly List<int[]> triangles;

        /// <summary>Stand-in: triangles are index triples into <paramref name="vertices"/>.</summary>
        public Mesh(IList<XYZ> vertices, IList<int[]> triangles)
        {
            this.vertices = new List<XYZ>(vertices);
            this.triangles = triangles.Select(t => new[] { t[0], t[1], t[2] }).ToList();
        }

        public int NumTriangles => triangles.Count;
        public IList<XYZ> Vertices => vertices.AsReadOnly();
        public MeshTriangle get_Triangle(int index) => new MeshTriangle(this, triangles[index]);

        /// <summary>A mirroring transform reverses the triangles so they keep their orientation.</summary>
        public Mesh get_Transformed(Transform transform)
        {
            bool mirror = transform.Determinant < 0;
            return new Mesh(vertices.Select(transform.OfPoint).ToList(),
                triangles.Select(t => mirror ? new[] { t[0], t[2], t[1] } : t).ToList());
        }
    }

    public class MeshTriangle
    {
        readonly Mesh mesh;
        readonly int[] indices;
        internal MeshTriangle(Mesh mesh, int[] indices) { this.mesh = mesh; this.indices = indices; }
        public XYZ get_Vertex(int index) => mesh.Vertices[indices[index]];
        public uint get_Index(int index) => (uint)indices[index];
    }

    // ---- Solids ----

    public class Solid : GeometryObject
    {
        readonly FaceArray faces = new FaceArray();

        /// <summary>Stand-in: a closed solid from its faces, each oriented outward.</summary>
        public Solid(IEnumerable<Face> faces)
        {
            foreach (var f in faces) this.faces.Append(f);
        }

        public FaceArray Faces => faces;
        public double SurfaceArea => faces.Sum(f => f.Area);

        IEnumerable<XYZ[]> Triangles() => faces.Select(f => f.Triangulate()).SelectMany(m =>
            Enumerable.Range(0, m.NumTriangles).Select(i =>
            {
                var t = m.get_Triangle(i);
                return new[] { t.get_Vertex(0), t.get_Vertex(1), t.get_Vertex(2) };
            }));

        XYZ Reference0 => faces.IsEmpty ? XYZ.Zero : faces.Select(f => f.Triangulate().Vertices.FirstOrDefault()).FirstOrDefault(p => p != null) ?? XYZ.Zero;

        /// <summary>Divergence theorem over the triangulated faces.</summary>
        public double Volume
        {
            get
            {
                XYZ r = Reference0;
                return Triangles().Sum(t => (t[0] - r).DotProduct((t[1] - r).CrossProduct(t[2] - r))) / 6;
            }
        }

        public XYZ ComputeCentroid()
        {
            XYZ r = Reference0, sum = XYZ.Zero;
            double vol = 0;
            foreach (var t in Triangles())
            {
                XYZ a = t[0] - r, b = t[1] - r, c = t[2] - r;
                double v = a.DotProduct(b.CrossProduct(c)) / 6;
                vol += v;
                sum = sum + (a + b + c) * (v / 4);
            }
            if (Math.Abs(vol) < 1e-12)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The solid has no volume.");
            return r + sum / vol;
        }

        /// <summary>Axis-aligned box of all face vertices; null for a solid without faces.</summary>
        public BoundingBoxXYZ GetBoundingBox() => GeometryElement.BoxOf(faces.SelectMany(f => f.Triangulate().Vertices));

        public Solid Transformed(Transform transform) =>
            new Solid(faces.Select(f => f is PlanarFace pf ? pf.Transformed(transform)
                : throw new NotSupportedException("The stand-in transforms planar faces only.")));

        /// <summary>
        /// Stand-in: a prism over a base polygon (any winding). Faces: bottom (normal against the
        /// extrusion), top (along it), then one side per base edge in the base's edge order; all outward.
        /// </summary>
        public static Solid CreatePrism(IList<XYZ> baseLoop, XYZ extrusion)
        {
            var b = baseLoop.ToList();
            if (b.Count > 1 && b[b.Count - 1].IsAlmostEqualTo(b[0])) b.RemoveAt(b.Count - 1);
            bool along = PlanarFace.AreaVector(b).DotProduct(extrusion) > 0;
            var ccw = new List<XYZ>(b);
            if (!along) ccw.Reverse();
            var bottom = new List<XYZ>(ccw);
            bottom.Reverse();
            var faces = new List<Face>
            {
                new PlanarFace(bottom),
                new PlanarFace(ccw.Select(p => p + extrusion).ToList()),
            };
            for (int i = 0; i < b.Count; i++)
            {
                XYZ p = b[i], q = b[(i + 1) % b.Count];
                if (!along) { var t = p; p = q; q = t; }
                faces.Add(new PlanarFace(new List<XYZ> { p, q, q + extrusion, p + extrusion }));
            }
            return new Solid(faces);
        }

        /// <summary>Stand-in: an axis-aligned box. Faces: bottom, top, then sides (-Y, +X, +Y, -X).</summary>
        public static Solid CreateBox(XYZ min, XYZ max) => CreatePrism(new List<XYZ>
        {
            new XYZ(min.X, min.Y, min.Z), new XYZ(max.X, min.Y, min.Z),
            new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z),
        }, new XYZ(0, 0, max.Z - min.Z));
    }

    public static class SolidUtils
    {
        /// <summary>
        /// Only solids made entirely of planar faces can be transformed here, since any other face
        /// throws NotSupportedException. Revit's SolidUtils.CreateTransformed transforms any solid.
        /// </summary>
        public static Solid CreateTransformed(Solid solid, Transform transform) => solid.Transformed(transform);
    }

    public enum BooleanOperationsType { Union, Difference, Intersect }

    public static class BooleanOperationsUtils
    {
        /// <summary>
        /// This method always throws in this stub, for every input and operation type. Revit
        /// computes the union, difference or intersection of the two solids.
        /// </summary>
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType) =>
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The Revit API stand-in has no boolean kernel.");
    }

    // ---- Geometry containers ----

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> objects;

        /// <summary>Stand-in: the element's geometry objects.</summary>
        public GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }

        /// <summary>Box over all solids, meshes, curves and instances; null when there are none.</summary>
        public BoundingBoxXYZ GetBoundingBox() => BoxOf(objects.SelectMany(PointsOf));

        public GeometryElement GetTransformed(Transform transform) => new GeometryElement(objects.Select(o =>
        {
            switch (o)
            {
                case Solid s: return s.Transformed(transform);
                case Mesh m: return m.get_Transformed(transform);
                case Curve c: return c.CreateTransformed(transform);
                case PlanarFace f: return f.Transformed(transform);
                case GeometryInstance gi: return new GeometryInstance(gi.SymbolGeometry, transform.Multiply(gi.Transform));
                case GeometryElement ge: return ge.GetTransformed(transform);
                default: return o;
            }
        }));

        static IEnumerable<XYZ> PointsOf(GeometryObject o)
        {
            switch (o)
            {
                case Solid s: return s.Faces.SelectMany(f => f.Triangulate().Vertices);
                case Face f: return f.Triangulate().Vertices;
                case Mesh m: return m.Vertices;
                case Curve c: return new[] { c.GetEndPoint(0), c.GetEndPoint(1) };
                case GeometryInstance gi: return gi.GetInstanceGeometry().SelectMany(PointsOf);
                case GeometryElement ge: return ge.SelectMany(PointsOf);
                default: return Enumerable.Empty<XYZ>();
            }
        }

        internal static BoundingBoxXYZ BoxOf(IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            if (list.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)),
            };
        }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        /// <summary>Stand-in: symbol geometry placed by a transform.</summary>
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            SymbolGeometry = symbolGeometry;
            Transform = transform;
        }

        public GeometryElement SymbolGeometry { get; }
        public Transform Transform { get; }
        public GeometryElement GetInstanceGeometry() => SymbolGeometry.GetTransformed(Transform);
    }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public class Options
    {
        public View View { get; set; }
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Undefined;
    }

    // ---- Tessellated shapes ----

    public enum TessellatedShapeBuilderTarget { AnyGeometry, Solid, Mesh }
    public enum TessellatedShapeBuilderFallback { Abort, Mesh, Salvage }

    public class TessellatedFace
    {
        internal readonly List<XYZ> Vertices;
        internal readonly ElementId MaterialId;

        public TessellatedFace(IList<XYZ> loopVertices, ElementId materialId)
        {
            Vertices = new List<XYZ>(loopVertices);
            MaterialId = materialId;
        }
    }

    public class TessellatedShapeBuilder : IDisposable
    {
        readonly List<TessellatedFace> faces = new List<TessellatedFace>();
        TessellatedShapeBuilderResult result;

        public TessellatedShapeBuilderTarget Target { get; set; } = TessellatedShapeBuilderTarget.AnyGeometry;
        public TessellatedShapeBuilderFallback Fallback { get; set; } = TessellatedShapeBuilderFallback.Mesh;

        /// <summary>
        /// The isSolid argument is ignored and no face set is opened, so AddFace accepts faces at
        /// any time. Revit groups the faces into the open connected face set.
        /// </summary>
        public void OpenConnectedFaceSet(bool isSolid) { }
        public void AddFace(TessellatedFace face) => faces.Add(face);
        /// <summary>
        /// Closing does nothing here, so face sets do not split the faces. All added faces end up
        /// in the one solid that Build makes.
        /// </summary>
        public void CloseConnectedFaceSet() { }

        /// <summary>Stand-in: one Solid made of a PlanarFace per added face.</summary>
        public void Build()
        {
            var objects = new List<GeometryObject>();
            if (faces.Count > 0 && faces.All(f => f.Vertices.Count >= 3))
            {
                try { objects.Add(new Solid(faces.Select(f => new PlanarFace(f.Vertices)).ToList())); }
                catch (System.ArgumentException) { objects.Clear(); }
            }
            result = new TessellatedShapeBuilderResult(objects);
        }

        public TessellatedShapeBuilderResult GetBuildResult() =>
            result ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("Build has not been called.");

        /// <summary>
        /// Disposing does nothing in this stub, while Revit's builder releases its native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }

    public class TessellatedShapeBuilderResult
    {
        readonly List<GeometryObject> objects;
        internal TessellatedShapeBuilderResult(List<GeometryObject> objects) { this.objects = objects; }
        public bool AreObjectsAvailable => objects.Count > 0;
        public IList<GeometryObject> GetGeometricalObjects() => objects.ToList();
    }
}
