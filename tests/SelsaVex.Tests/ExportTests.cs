using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using SelsaVex.Models;
using VelvonoApi;
using Xunit;
using View = Autodesk.Revit.DB.View;

namespace SelsaVex.Tests
{
    /// <summary>
    /// The single-type exports and Export Current View, run through Execute on a two-storey model
    /// linked to project 1, against the service stand-in; and the geometry they rest on.
    /// </summary>
    public class ExportTests : IDisposable
    {
        private readonly string uploads = Path.Combine(Path.GetTempPath(), "selsavex-uploads-" + Guid.NewGuid().ToString("N"));
        private readonly VelvonoServer server;
        private FormAnswers forms;

        public ExportTests()
        {
            server = VelvonoServer.Start(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), uploads);
            TestSettings.Write("api_url", server.BaseUrl);
        }

        public void Dispose()
        {
            server.Dispose();
            TestSettings.Write("api_url", null);
            Directory.Delete(uploads, true);
        }

        private class Probe : ExportHelpers
        {
            public static Hashtable Elements(Document doc, CoveExportType type, View3D view) => GetElements(doc, type, new Hashtable(), view, new TriangleCounterUtils());
        }

        /// <summary>
        /// A 40 x 30 ft box of two 12 ft storeys on levels at 0, 12 and 24 ft: walls facing S, W, N
        /// and E, two 4 x 5 ft windows in each south wall and one in each east wall, a 3 x 7 ft door
        /// in the lower north wall, two floors and a flat roof.
        /// </summary>
        private static Document Model(bool metric = false)
        {
            var doc = new Document("two storeys") { LoadingModel = true };
            if (metric) doc.SetUnits(new Units(UnitSystem.Metric));
            doc.AddElement(new ViewFamilyType { Name = "3D View" });
            var levels = new[] { 0.0, 12, 24 }.Select((z, i) => doc.AddElement(new Level { Name = "Level " + (i + 1), Elevation = z })).ToList();
            var wallType = doc.AddElement(new WallType { Name = "Exterior", Width = 1 });
            var windowType = doc.AddElement(new FamilySymbol { Name = "4 x 5", FamilyName = "Fixed", StandInCategory = BuiltInCategory.OST_Windows });
            var doorType = doc.AddElement(new FamilySymbol { Name = "3 x 7", FamilyName = "Door", StandInCategory = BuiltInCategory.OST_Doors });
            doorType.StandInAddParameter(BuiltInParameter.DOOR_CURTAIN_WALL_TYPE_PARAM, "D1");
            doorType.StandInAddParameter(BuiltInParameter.FUNCTION_PARAM, (int)WallFunction.Exterior);
            var corners = new[] { new XYZ(40, 0, 0), new XYZ(0, 0, 0), new XYZ(0, 30, 0), new XYZ(40, 30, 0) };
            for (int storey = 0; storey < 2; storey++)
                for (int side = 0; side < 4; side++)
                {
                    var wall = doc.AddElement(new Wall { LevelId = levels[storey].Id, StandInTypeId = wallType.Id, Width = 1, StandInHeight = 12,
                        Location = new LocationCurve(Line.CreateBound(corners[side], corners[(side + 1) % 4])) });
                    double z = levels[storey].Elevation + 3;
                    if (side == 0)
                        foreach (double x in new[] { 5.0, 25 })
                            Hosted(wall, windowType, new XYZ(x, -0.5, z), new XYZ(x + 4, 0.5, z + 5));
                    if (side == 3) Hosted(wall, windowType, new XYZ(39.5, 10, z), new XYZ(40.5, 14, z + 5));
                    if (side == 2 && storey == 0) Hosted(wall, doorType, new XYZ(18, 29.5, 0), new XYZ(21, 30.5, 7));
                }
            var outline = new List<XYZ> { new XYZ(0, 0, 0), new XYZ(40, 0, 0), new XYZ(40, 30, 0), new XYZ(0, 30, 0) };
            var floorType = doc.AddElement(new FloorType { Name = "Slab" });
            foreach (var level in levels.Take(2))
                doc.AddElement(new Floor { LevelId = level.Id, StandInTypeId = floorType.Id, StandInOutline = outline });
            var roofType = doc.AddElement(new RoofType { Name = "Flat" });
            doc.AddElement(new FootPrintRoof { LevelId = levels[2].Id, StandInTypeId = roofType.Id, StandInSolid = Solid.CreateBox(new XYZ(0, 0, 24), new XYZ(40, 30, 25)) });
            doc.LoadingModel = false;
            return doc;
        }

        private static void Hosted(Wall wall, FamilySymbol type, XYZ min, XYZ max) =>
            wall.Document.AddElement(new FamilyInstance { StandInCategory = type.StandInCategory, StandInTypeId = type.Id, StandInHostId = wall.Id, LevelId = wall.LevelId,
                StandInSolid = Solid.CreateBox(min, max), StandInTransform = Transform.CreateTranslation((min + max) / 2) });

        private static View3D View(Document doc, string name) => doc.AllElements.OfType<View3D>().Single(view => view.Name == "3D - velvono " + name);

        /// <summary>The velvono views made by CreateViews (the roofs view active), the model linked to project 1, signed in.</summary>
        private static ExternalCommandData Linked(Document doc, bool views = true)
        {
            var data = new ExternalCommandData(new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) });
            Globals.DbDoc = doc;
            string message = "";
            if (views)
            {
                Assert.Equal(Result.Succeeded, new CreateViews().Execute(data, ref message, new ElementSet()));
                data.Application.ActiveUIDocument.ActiveView = View(doc, "roofs");
            }
            Utils.SetProjectInfo("1", "Harbor Office Tower", "Office");
            Assert.True(Utils.GetApiToken("demo@example.com", "demo-password"));
            return data;
        }

        private Result Run(IExternalCommand command, ExternalCommandData data, params Action<Form>[] answers)
        {
            string message = "";
            TaskDialog.Shown.Clear();
            using (forms = new FormAnswers(answers))
                return command.Execute(data, ref message, new ElementSet());
        }

        /// <summary>The body of the last upload, null when there was none.</summary>
        private JObject Upload()
        {
            string last = Directory.GetFiles(uploads).OrderBy(file => file).LastOrDefault();
            return last == null ? null : (JObject)JObject.Parse(File.ReadAllText(last))["body"];
        }

        private static readonly string[] Facades = { "n", "e", "s", "w" };

        private static double[] Areas(JObject body, string key) => Facades.Select(f => Math.Round((double)body[key + "_" + f], 6)).ToArray();

        /// <summary>What every export sends besides its own type: the envelope parts and their areas.</summary>
        private static void AssertEnvelope(JObject body, double buildingHeight = 30)
        {
            Assert.Equal(0.0, (double)body["rotation_angle"]);
            Assert.Equal(new[] { 1, 2, 6, 8 }, new[] { "roofs", "floors", "windows", "walls" }.Select(key => ((JArray)body[key]).Count));
            Assert.Equal(1200, (double)body["roof_area"], 6);
            Assert.Equal(2400, (double)body["floor_area"], 6);
            Assert.Equal(buildingHeight, (double)body["building_height"], 6);
            // 40 x 24 and 30 x 24 ft facades less their windows (20 ft² each) and door (21 ft²).
            Assert.Equal(new[] { 960.0 - 21, 720 - 40, 960 - 80, 720 }, Areas(body, "wall_area"));
            Assert.Equal(new[] { 0.0, 40, 80, 0 }, Areas(body, "window_area"));
            Assert.Equal("{{1}}", (string)body["project_id"]);
        }

        private static string Success(string type, int triangles) =>
            $"{type} successfully exported with {triangles} triangles. \nEnvelope successfully exported with 74 triangles.";

        [Fact]
        public void ExportRoofsUploadsTheRoofMeshAndAreaWithTheEnvelope()
        {
            var data = Linked(Model());
            Assert.Equal(Result.Succeeded, Run(new ExportRoofs(), data, FormAnswers.Press("OK"), FormAnswers.Type("30")));

            JObject body = Upload();
            AssertEnvelope(body);
            Assert.Equal(2, body["roofs"][0]["Mesh"]["Triangles"].Count());
            Assert.Equal(1200, (double)body["roofs"][0]["Area"], 6);
            Assert.Equal("Building Height: Building height (feet):", forms.Shown.Last());
            Assert.Equal(Success("Roofs", 2), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportFloorsUploadsEachFloorTop()
        {
            var data = Linked(Model());
            Assert.Equal(Result.Succeeded, Run(new ExportFloors(), data, FormAnswers.Press("OK"), FormAnswers.Type("30")));

            JObject body = Upload();
            AssertEnvelope(body);
            Assert.All(body["floors"], floor => Assert.Equal(1200, (double)floor["Area"], 6));
            Assert.Equal(Success("Floors", 4), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportExteriorWallsUploadsTheWallsWithTheirWindows()
        {
            var data = Linked(Model());
            Assert.Equal(Result.Succeeded, Run(new ExportExteriorWalls(), data, FormAnswers.Press("OK"), FormAnswers.Type("30")));

            JObject body = Upload();
            AssertEnvelope(body);
            // Each window is named by the wall it is in: two per south wall, one per east wall.
            Assert.Equal(new[] { 1, 1, 2, 2 }, body["walls"].Select(wall => wall["Windows"]?.Count() ?? 0).Where(count => count > 0).OrderBy(count => count));
            Assert.Equal(Success("Walls", 56), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportWindowsUploadsTheWindowAreasByFacade()
        {
            var data = Linked(Model());
            Assert.Equal(Result.Succeeded, Run(new ExportWindows(), data, FormAnswers.Press("OK"), FormAnswers.Type("30")));

            JObject body = Upload();
            AssertEnvelope(body);
            Assert.All(body["windows"], window => Assert.Equal(20, (double)window["HostCutArea"], 6));
            Assert.Equal(Success("Windows", 12), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportOutdoorFloorObjectsUploadsItsEmptyViewWithTheEnvelope()
        {
            var data = Linked(Model());
            Assert.Equal(Result.Succeeded, Run(new ExportOutdoorFloorObjects(), data, FormAnswers.Press("OK"), FormAnswers.Type("30")));

            JObject body = Upload();
            AssertEnvelope(body);
            Assert.Empty(body["outdoor_floors"]);
            Assert.Equal(Success("Outdoor_floors", 0), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportHeightAsksInMetresForAMetricModelAndUploadsFeet()
        {
            var data = Linked(Model(metric: true));
            Assert.Equal(Result.Succeeded, Run(new ExportHeight(), data, FormAnswers.Press("OK"), FormAnswers.Type("9")));

            AssertEnvelope(Upload(), 9 / 0.3048);
            Assert.Equal("Building Height: Building height (meters):", forms.Shown.Last());
            Assert.Equal("Building_height successfully exported with 74 triangles.", TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportCurrentViewInTheRoofsViewSendsWhatExportRoofsSends()
        {
            var doc = Model();
            var data = Linked(doc);
            Run(new ExportRoofs(), data, FormAnswers.Press("OK"), FormAnswers.Type("30"));
            JObject roofs = Upload();

            data.Application.ActiveUIDocument.ActiveView = View(doc, "roofs");
            Assert.Equal(Result.Succeeded, Run(new EventMain(), data, FormAnswers.Press("OK"), FormAnswers.Type("30")));
            Assert.True(JToken.DeepEquals(roofs, Upload()));
            Assert.Equal(Success("Roofs", 2), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void AMissingViewCancelsAndAnUnknownTokenBringsTheSignInBack()
        {
            var doc = Model();
            var data = Linked(doc, views: false);
            Assert.Equal(Result.Cancelled, Run(new ExportRoofs(), data, FormAnswers.Press("OK")));
            Assert.Equal("Export views check: ", forms.Shown.Single());
            Assert.Equal("'3D - velvono roofs' view not found in the Revit Project", new Services.Views.ViewsHelpers(doc).ValidateCoveView(Services.Views.CoveViewEnum.Roofs));
            Assert.Null(Upload());

            data = Linked(doc);
            TestSettings.Write("token", "expired");
            Assert.Equal(Result.Cancelled, Run(new ExportRoofs(), data, FormAnswers.Press("OK"), FormAnswers.Type("30")));
            Assert.Null(Upload());
            Assert.Equal("Failed to export roofs to cove.tool.", TaskDialog.Shown.Last().Text);
            Assert.StartsWith("cove.tool Login", forms.Shown.Last());
        }

        /// <summary>What the strategies make of the walls, windows and door views.</summary>
        private static Hashtable Surfaces(Document doc) => new Hashtable
        {
            ["walls"] = CoveExportType.ExteriorWalls.SurfaceExportStrategy.GetFlatSurfaceElements(View(doc, "exterior walls"), CoveExportType.ExteriorWalls),
            ["windows"] = CoveExportType.Windows.SurfaceExportStrategy.GetFlatSurfaceElements(View(doc, "windows"), CoveExportType.Windows),
            ["doors"] = CoveExportType.ExteriorDoors.SurfaceExportStrategy.GetFlatSurfaceElements(View(doc, "exterior doors"), CoveExportType.ExteriorDoors),
        };

        [Fact]
        public void AWindowsCutOutLeavesItsWallAndBecomesTheWindowsSurface()
        {
            var doc = Model();
            Linked(doc);
            var surfaces = Surfaces(doc);
            var southWall = ((List<FlatSurfaceElement>)surfaces["walls"]).First(wall => wall.Normal.IsAlmostEqualTo(-XYZ.BasisY));
            var windows = ((List<FlatSurfaceElement>)surfaces["windows"]).Where(window => window.HostId == southWall.Id).ToList();

            Assert.Equal(40 * 12 - 2 * 20, southWall.Area, 6);
            Assert.Equal(2, windows.Count);
            Assert.All(windows, window =>
            {
                Assert.Equal(20, window.Area, 6);
                Assert.Equal(20, window.HostCutArea.Value, 6);
                Assert.True(window.Normal.IsAlmostEqualTo(-XYZ.BasisY));
            });
            Assert.Equal(21, ((List<FlatSurfaceElement>)surfaces["doors"]).Single().HostCutArea.Value, 6);
        }

        [Fact]
        public void DoorsAndWindowsAreAttachedToTheirHostWall()
        {
            var doc = Model();
            Linked(doc);
            var surfaces = Surfaces(doc);
            CoveAssociations.SolveWallAssociations(doc, surfaces);

            List<long> HostedIn(long wallId, BuiltInCategory category) => doc.AllElements.OfType<FamilyInstance>()
                .Where(instance => instance.StandInHostId.Value == wallId && instance.StandInCategory == category).Select(instance => instance.Id.Value).ToList();
            foreach (var wall in (List<FlatSurfaceElement>)surfaces["walls"])
            {
                Assert.Equal(HostedIn(wall.Id, BuiltInCategory.OST_Windows), wall.Windows ?? new List<long>());
                Assert.Equal(HostedIn(wall.Id, BuiltInCategory.OST_Doors), wall.Doors ?? new List<long>());
            }
            Assert.Single((List<FlatSurfaceElement>)surfaces["walls"], wall => wall.Doors != null);
        }

        [Fact]
        public void WallAreasAreSummedByFacadeTurnedByTheAngleToTrueNorth()
        {
            var doc = Model();
            Linked(doc);
            var basePoint = doc.AddElement(new Element { StandInCategory = BuiltInCategory.OST_ProjectBasePoint, Location = new LocationPoint(new XYZ(10, 5, 0)) });
            basePoint.StandInAddParameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM, Math.PI / 2);
            ProjectInfoStorageExtensible.SetCoveOriginType(doc, ProjectInfoStorageExtensible.CoveOriginType.BasePoint);

            Hashtable table = Probe.Elements(doc, CoveExportType.ExteriorWalls, View(doc, "exterior walls"));

            // Turned a quarter clockwise: the south facade faces west, the east one south, and so on.
            Assert.Equal(new[] { 720.0, 960 - 21, 720 - 40, 960 - 80 }, Areas(table, "wall_area").ToArray());
            Assert.Equal(5, table.Count); // the walls and the four facades that have some
            // Moved so that the base point is the origin.
            Assert.Equal(-10.5, ((List<FlatSurfaceElement>)table["walls"]).SelectMany(wall => wall.Mesh.Vertices).Min(v => v.X), 6);
        }

        private static double[] Areas(Hashtable table, string key) => Facades.Select(f => Math.Round(Convert.ToDouble(table[key + "_" + f]), 6)).ToArray();
    }
}
