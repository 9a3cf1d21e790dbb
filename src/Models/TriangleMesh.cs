using Autodesk.Revit.DB;
using Newtonsoft.Json;
using System.Linq;

namespace SelsaVex.Models
{
    /// <summary>
    /// Mesh kept as a shared vertex list plus index triples, so triangles that touch share the same
    /// vertex index.
    /// </summary>
    public class TriangleMesh
    {
        public List<XYZ> Vertices = new List<XYZ>();
        public List<List<uint>> Triangles = new List<List<uint>>();

        /// <summary>
        /// Copies each triangle of the other mesh by position, so vertices already present are
        /// reused and the other mesh's indices are not carried over.
        /// </summary>
        public void Merge(TriangleMesh other)
        {
            foreach (var triangle in other.Triangles)
            {
                var verts = new List<XYZ>();
                foreach (var index in triangle)
                {
                    var vert = other.Vertices[(int)index];
                    verts.Add(vert);
                }
                AddTriangle(verts);
            }
        }

        /// <summary>
        /// Only the first three points are used; a list with fewer than three adds nothing. Each
        /// point reuses the first vertex within IsAlmostEqualTo tolerance, so the lookup is linear
        /// in the vertex count.
        /// </summary>
        public void AddTriangle(List<XYZ> points)
        {
            var tri = new List<uint>();
            if(points.Count < 3)return;
            foreach (var point in points.Take(3))
            {
                // A point near an existing vertex takes that vertex's index, which welds nearby
                // points and can collapse a thin triangle into repeated indices.
                var i = Vertices.FindIndex(existingPoint => existingPoint.IsAlmostEqualTo(point));
                if (i > -1)
                {
                    tri.Add((uint)i);
                }
                else
                {
                    int index = Vertices.Count;
                    Vertices.Add(point);
                    tri.Add((uint)index);
                }
            }
            Triangles.Add(tri);
        }

        /// <summary>
        /// Each model triangle is moved into place by the transform before vertices are matched, so
        /// matching works in the target coordinates.
        /// </summary>
        public void FillFromMesh(Mesh mesh, Transform transform, bool reverse)
        {
            var triCount = mesh.NumTriangles;
            for (int tri = 0; tri < triCount; tri++)
            {
                var triangle = mesh.get_Triangle(tri);
                var points = new List<XYZ> {
                    transform.OfPoint(triangle.get_Vertex(0)),
                    transform.OfPoint(triangle.get_Vertex(1)),
                    transform.OfPoint(triangle.get_Vertex(2)),
                };
                AddTriangle(points);
                // Reversing the index order flips the triangle's winding and so the sign of its
                // computed normal.
                if(reverse) Triangles.Last().Reverse();
            }
        }

        /// <summary>
        /// Builds a single face from the outline points, triangulates it and adds the result. The
        /// points are expected to form one planar face, and a failed build throws.
        /// </summary>
        public void FillFromPoints(List<XYZ> points, Transform transform)
        {
            using (var builder = new TessellatedShapeBuilder())
            {
                builder.OpenConnectedFaceSet(false);
                builder.AddFace(new TessellatedFace(points, ElementId.InvalidElementId));
                builder.CloseConnectedFaceSet();
                builder.Target = TessellatedShapeBuilderTarget.Solid;
                // Salvage lets the builder return partial geometry rather than nothing when a
                // valid solid can't be made.
                builder.Fallback = TessellatedShapeBuilderFallback.Salvage;
                builder.Build();
                var result = builder.GetBuildResult();
                if (!result.AreObjectsAvailable)
                {
                    throw new System.Exception("Failed to build a tessalated shape.");
                }
                // Only the first built object is used; if it is not a Solid the cast gives null
                // and the next check throws.
                var solid = result.GetGeometricalObjects().First() as Solid;
                if (solid is null)
                {
                    throw new System.Exception("Tessalated shape contains 0 objects.");
                }
                // Only the first face of the built solid is taken.
                var mesh = solid.Faces[0].Triangulate();
                FillFromMesh(mesh, transform, false);
            }
        }

        /// <summary>
        /// Appends the eight corners of the box without welding, so they are never merged with
        /// existing vertices, then adds twelve triangles, two per side.
        /// </summary>
        public void FillFromBounds(XYZ min, XYZ max, Transform transform)
        {
            List<XYZ> filledVerts = new List<XYZ> {
                new XYZ(min.X, min.Y, min.Z),
                new XYZ(max.X, min.Y, min.Z),
                new XYZ(max.X, max.Y, min.Z),
                new XYZ(min.X, max.Y, min.Z),
                new XYZ(min.X, min.Y, max.Z),
                new XYZ(max.X, min.Y, max.Z),
                new XYZ(max.X, max.Y, max.Z),
                new XYZ(min.X, max.Y, max.Z)
            };
            // Captured before the corners are added, so the local indices 0 to 7 map onto the new
            // vertices. For example, with 5 existing vertices, corner 0 becomes index 5.
            var vertexCount = (uint)Vertices.Count;
            foreach (var vert in filledVerts)
            {
                Vertices.Add(transform.OfPoint(vert));
            }
            List<List<uint>> triangles = new List<List<uint>> {
                new List<uint> { 0, 2, 1 },
                new List<uint> { 0, 3, 2 },
                new List<uint> { 4, 5, 6 },
                new List<uint> { 4, 6, 7 },
                new List<uint> { 0, 1, 5 },
                new List<uint> { 0, 5, 4 },
                new List<uint> { 2, 3, 6 },
                new List<uint> { 3, 7, 6 },
                new List<uint> { 0, 4, 7 },
                new List<uint> { 0, 7, 3 },
                new List<uint> { 1, 2, 6 },
                new List<uint> { 1, 6, 5 }
            };
            // Offset the indices of the new triangles by the vertex count before the box was added
            foreach (var triangle in triangles)
            {
                Triangles.Add(triangle.Select(index => index + vertexCount).ToList());
            }
        }

        /// <summary>
        /// Flips every triangle's winding, which negates CalculateNormal's result.
        /// </summary>
        public void Reverse()
        {
            foreach (var triangle in Triangles)
            {
                triangle.Reverse();
            }
        }

        // Calculate the average normal of the mesh by weighting each triangle's normal by its area
        public XYZ CalculateNormal()
        {
            double area = 0; // Total area of all valid triangles
            XYZ normalWeighted = XYZ.Zero; // Sum of weighted normals

            foreach (var tri in Triangles)
            {
                // A triangle with fewer than three indices is skipped; with more than three, only
                // the first three are used.
                if (tri.Count >= 3) // Ensure the triangle has at least 3 vertices
                {
                    try
                    {
                        // Extract triangle vertices
                        var p1 = Vertices[(int)tri[0]];
                        var p2 = Vertices[(int)tri[1]];
                        var p3 = Vertices[(int)tri[2]];
                        // Calculate the area of the triangle
                        double triangleArea = CalculateTriangleArea(p1, p2, p3);
                        // Degenerate triangles are left out so they add nothing to the area or the
                        // direction.
                        if (triangleArea <= 0 || double.IsNaN(triangleArea)) continue;
                        // Accumulate total area
                        area += triangleArea;
                        // Compute the normal of the triangle using cross product
                        var edge1 = p2 - p1;
                        var edge2 = p3 - p1;
                        // The cross product's length is already twice the area, so scaling it by
                        // the area again weights larger triangles quadratically. Only the final
                        // direction matters after the unit scaling below.
                        var normal = edge1.CrossProduct(edge2);
                        // Weight the normal by the triangle's area
                        normalWeighted += normal * triangleArea;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Skip triangles with invalid indices
                    }
                }
            }
            // Normalize by total area only if the area is positive
            if (area > 0)
            {
                // Dividing by the area doesn't change the direction, since the vector is scaled to
                // unit length afterwards.
                try
                {
                    normalWeighted /= area;
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    // Keep the unnormalized sum if the division fails
                }
            }
            // Finally, normalize the resulting vector to unit length using GetLength and division
            var normalLength = normalWeighted.GetLength();
            if (normalLength > 0)
            {
                try
                {
                    normalWeighted /= normalLength;
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    // Keep the current vector if the division fails
                }
            }
            // Returns XYZ.Zero for an empty or fully degenerate mesh, so callers should check the
            // length before using it as a direction.
            return normalWeighted;
        }

        // Calculate the average center of the mesh by weighting each triangle's center by its area
        public XYZ CalculateCenter()
        {
            double area = 0; // Total area of all valid triangles
            XYZ center = XYZ.Zero; // Sum of weighted centers

            foreach (var tri in Triangles)
            {
                if (tri.Count >= 3) // Ensure the triangle has at least 3 vertices
                {
                    try
                    {
                        // Extract triangle vertices
                        var p1 = Vertices[(int)tri[0]];
                        var p2 = Vertices[(int)tri[1]];
                        var p3 = Vertices[(int)tri[2]];
                        // Calculate the area of the triangle
                        var triangleArea = CalculateTriangleArea(p1, p2, p3);
                        // Skip invalid or zero-area triangles
                        if (triangleArea <= 0 || double.IsNaN(triangleArea)) continue;
                        // Accumulate total area
                        area += triangleArea;
                        // Calculate the centroid of the triangle (average of vertices)
                        var centroid = (p1 + p2 + p3) / 3;
                        // Weight the centroid by the triangle's area
                        center += centroid * triangleArea;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Skip triangles with invalid indices
                    }
                }
            }
            // Normalize by total area only if the area is positive
            if (area > 0)
            {
                try
                {
                    center /= area;
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    // Keep the weighted sum if the division fails
                }
            }
            // Returns XYZ.Zero when no triangle has a positive area, which can't be told apart
            // from a real centre at the origin.
            return center;
        }

        public double CalculateArea()
        {
            double area = 0; // Total area of all valid triangles
            foreach (var tri in Triangles)
            {
                if (tri.Count >= 3) // Ensure the triangle has at least 3 vertices
                {
                    try
                    {
                        // Extract triangle vertices
                        var p1 = Vertices[(int)tri[0]];
                        var p2 = Vertices[(int)tri[1]];
                        var p3 = Vertices[(int)tri[2]];
                        // Calculate the area of the triangle
                        var triangleArea = CalculateTriangleArea(p1, p2, p3);
                        // Skip invalid or zero-area triangles
                        if (triangleArea <= 0 || double.IsNaN(triangleArea)) continue;
                        // Accumulate total area
                        area += triangleArea;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Skip triangles with invalid indices
                    }
                }
            }
            // Zero when there are no valid triangles.
            return area;
        }

        /// <summary>
        /// Groups triangles into zones by shared vertices in a single pass. A triangle joins the
        /// first zone holding any vertex within tolerance, so two zones later bridged by one
        /// triangle are not merged, and the result depends on triangle order.
        /// </summary>
        public List<TriangleMesh> SplitZones()
        {
            var zones = new List<TriangleMesh>();
            foreach (var triangle in Triangles)
            {
                if (triangle.Count >= 3)
                {
                    try
                    {
                        var p1 = Vertices[(int)triangle[0]];
                        var p2 = Vertices[(int)triangle[1]];
                        var p3 = Vertices[(int)triangle[2]];
                        var points = new List<XYZ> { p1, p2, p3 };
                        var added = false;
                        foreach (var zone in zones)
                        {
                            added = zone.Vertices.Where(vertex => points.Where(p => p.IsAlmostEqualTo(vertex)).Any()).Any();
                            if (added)
                            {
                                zone.AddTriangle(points);
                                break;
                            }
                        }
                        if (!added)
                        {
                            var zone = new TriangleMesh();
                            zone.AddTriangle(points);
                            zones.Add(zone);
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Skip triangles with invalid indices
                    }
                }
            }
            return zones;
        }

        private static double CalculateTriangleArea(XYZ p1, XYZ p2, XYZ p3)
        {
            // Heron's formula for triangle area
            double a = p1.DistanceTo(p2);
            double b = p2.DistanceTo(p3);
            double c = p3.DistanceTo(p1);
            double s = (a + b + c) / 2.0; // Semi-perimeter
            // Heron's formula. Rounding can make the product slightly negative for a near-flat
            // triangle, and Math.Sqrt then returns NaN, which callers skip.
            return Math.Sqrt(s * (s - a) * (s - b) * (s - c));
        }

    }
}
