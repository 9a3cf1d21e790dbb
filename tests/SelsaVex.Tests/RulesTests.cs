/*
 * Checks, without a running host, the rules the exports rest on: how a direction vector picks a
 * compass-suffixed key, how a triangle mesh yields its area, normal and separate zones, how the
 * floor pieces of a room are folded into one face, how export types and filtered views are found,
 * and how the staging setting is read. Each test builds its inputs in memory, and only the staging
 * test touches disk, through TestSettings, which points the settings folder at a temporary
 * directory for the run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using SelsaVex.Models;
using Xunit;

namespace SelsaVex.Tests
{
    /// <summary>
    /// The rules the exports rest on that need no host run.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// GetDirectionString is called through this derived class with the prefix fixed to
        /// wall_area, so each result reads as that prefix plus a compass suffix.
        /// </summary>
        private class DirectionProbe : ExportHelpers
        {
            public static string Direction(XYZ direction) => GetDirectionString(direction, "wall_area");
        }

        [Fact]
        public void DirectionSectorsAreFortyFiveDegreesWideAndAnEdgeGoesToTheNextKey()
        {
            // (1, 0.3) lies about 16.7 degrees north of east, well inside the east sector.
            Assert.Equal("wall_area_e", DirectionProbe.Direction(new XYZ(1, 0.3, 0)));
            Assert.Equal("wall_area_n", DirectionProbe.Direction(new XYZ(0, 5, 0)));
            // (-1, -1.2) lies at about 230 degrees, within 22.5 degrees of the 225-degree
            // south-west centre.
            Assert.Equal("wall_area_sw", DirectionProbe.Direction(new XYZ(-1, -1.2, 0)));
            // Exactly 22.5 degrees from east fails the strict test for "e" and matches "ne".
            double edge = System.Math.PI / 8;
            Assert.Equal("wall_area_ne", DirectionProbe.Direction(new XYZ(System.Math.Cos(edge), System.Math.Sin(edge), 0)));
            // BasisZ has no horizontal part, so no sector matches and the bare UNKNOWN comes back
            // without the prefix.
            Assert.Equal("UNKNOWN", DirectionProbe.Direction(XYZ.BasisZ));
        }

        /// <summary>
        /// Two triangles wound counter-clockwise as seen from +Z, so the mesh normal is +Z and its
        /// area is size squared.
        /// </summary>
        private static TriangleMesh Square(double x, double size)
        {
            var mesh = new TriangleMesh();
            mesh.AddTriangle(new List<XYZ> { new XYZ(x, 0, 0), new XYZ(x + size, 0, 0), new XYZ(x + size, size, 0) });
            mesh.AddTriangle(new List<XYZ> { new XYZ(x, 0, 0), new XYZ(x + size, size, 0), new XYZ(x, size, 0) });
            return mesh;
        }

        [Fact]
        public void MeshAreaNormalAndZonesComeFromItsTriangles()
        {
            TriangleMesh mesh = Square(0, 2);
            // The areas 4 and 1 give the total of 5, and because the two squares share no vertex,
            // SplitZones returns them as separate zones.
            mesh.Merge(Square(10, 1));

            Assert.Equal(8, mesh.Vertices.Count); // the diagonal corners are shared within each square
            Assert.Equal(5, mesh.CalculateArea(), 6);
            Assert.True(mesh.CalculateNormal().IsAlmostEqualTo(XYZ.BasisZ));
            mesh.Reverse();
            Assert.True(mesh.CalculateNormal().IsAlmostEqualTo(-XYZ.BasisZ));

            List<TriangleMesh> zones = mesh.SplitZones();
            Assert.Equal(new[] { 4.0, 1.0 }, zones.Select(zone => System.Math.Round(zone.CalculateArea(), 6)));

            var element = new FlatSurfaceElement { Mesh = mesh };
            // A threshold of 3 keeps the 4-unit zone and drops the 1-unit one.
            element.FilterByZoneAreaThreshold(3);
            Assert.Equal(4, element.Area, 6);
        }

        [Fact]
        public void FloorChunksOfARoomAreMergedIntoTheFirstWithTheirIds()
        {
            // The unit squares at x 0, 1 and 2 touch edge to edge, so the merged floor covers 3.
            FlatSurfaceElement Floor(long id, double x) => new FlatSurfaceElement { Id = id, DerrivingElementCategoryName = "Floors", Mesh = Square(x, 1) };
            var wall = new FlatSurfaceElement { Id = 7, DerrivingElementCategoryName = "Walls" };
            var room = new CoveRoom { Faces = new List<FlatSurfaceElement> { Floor(5, 0), wall, Floor(8, 1), Floor(9, 2) } };
            // The merger reads its rooms from the rooms key of this table and edits each room's
            // Faces in place.
            var exportData = new Hashtable { { "rooms", new List<CoveRoom> { room } } };

            new CoveFloorAndRoom(exportData).MergeFloorChunksToSingleMesh();

            FlatSurfaceElement merged = room.Faces.Single(face => face.DerrivingElementCategoryName == "Floors");
            Assert.Equal(new long[] { 5, 8, 9 }, merged.MergedElementIds);
            Assert.Equal(3, merged.Area, 6);
            Assert.Contains(wall, room.Faces);
        }

        [Fact]
        public void ExportTypesAreFoundByReflectionAndTheirNamesAreTheUploadKeys()
        {
            var types = Enumeration.GetAll<CoveExportType>().ToList();
            Assert.Equal(17, types.Count);
            Assert.Equal(types.Count, types.Select(type => type.Id).Distinct().Count());
            Assert.Equal("windows", CoveExportType.Windows.ToString());
            Assert.Equal("doors", CoveExportType.ExteriorDoors.ToString());
            // Columns and ShaftOpening, in this order, are the only types left out of an
            // export-all run.
            Assert.Equal(new[] { CoveExportType.Columns, CoveExportType.ShaftOpening }, types.Where(type => !type.ExportWhenExportAll));
            Assert.Equal(15, Enumeration.GetAll<FilteredView>().Count());
        }
    
        [Fact]
        public void OnlyTheExactTextTrueTurnsStagingOn()
        {
            // A null value deletes the file, so the last case reads a missing setting.
            foreach (var (text, staging) in new[] { ("TRUE", true), ("true", false), (" TRUE", false), (null, false) })
            {
                TestSettings.Write("is_staging", text);
                Assert.Equal(staging, UserInfoStorage.IsStaging);
            }
        }
    }
}
