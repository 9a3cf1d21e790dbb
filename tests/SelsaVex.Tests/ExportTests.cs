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
using RevitHost;
using VelvonoApi;
using Xunit;
using View = Autodesk.Revit.DB.View;

namespace SelsaVex.Tests
{
    /// <summary>
    /// What the export tests share: the service stand-in on a free port with its own uploads folder
    /// (stopped after each test), the host runner's sample model, its velvono views and its link to
    /// project 1, running a command with its dialogs answered, and reading the upload back.
    /// </summary>
    public abstract class UploadTests : IDisposable
    {
        private readonly string uploads = Path.Combine(Path.GetTempPath(), "selsavex-uploads-" + Guid.NewGuid().ToString("N"));
        private readonly VelvonoServer server;
        internal FormAnswers forms;

        protected UploadTests()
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

        private static readonly string SamplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/RevitHost/sample-model.json");

        /// <summary>The host runner's sample model, in metres when asked.</summary>
        internal static Document Model(bool metric = false)
        {
            Document doc = ModelFile.Load(SamplePath);
            doc.LoadingModel = metric;
            if (metric) doc.SetUnits(new Units(UnitSystem.Metric));
            doc.LoadingModel = false;
            return doc;
        }

        /// <summary>Links an annex beside the model: levels at 0 and 12 ft of its own (ids the model does not use) and the lobby, a room rising 4 ft past the upper one.</summary>
        internal static Document WithAnnex(Document doc)
        {
            Document annex = ModelFile.LoadJson(@"{""elements"": [
                {""id"": 501, ""class"": ""Level"", ""name"": ""Annex 1"", ""elevation"": 0}, {""id"": 502, ""class"": ""Level"", ""name"": ""Annex 2"", ""elevation"": 12},
                {""id"": 505, ""class"": ""Phase"", ""name"": ""New Construction""}, {""id"": 560, ""class"": ""Room"", ""level"": 501, ""phase"": 505, ""name"": ""Lobby"",
                 ""number"": ""201"", ""boundary"": [[0, 0], [10, 0], [10, 10], [0, 10]], ""upperLimit"": 502, ""limitOffset"": 4}]}");
            doc.AddElement(new RevitLinkInstance { StandInLinkDocument = annex, StandInTransform = Transform.CreateTranslation(new XYZ(100, 0, 0)) });
            return doc;
        }

        internal static View3D View(Document doc, string name) => doc.AllElements.OfType<View3D>().Single(view => view.Name == "3D - velvono " + name);

        /// <summary>The velvono views made by CreateViews (the roofs view active), the model linked to project 1, signed in.</summary>
        internal static ExternalCommandData Linked(Document doc, bool views = true)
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

        internal Result Run(IExternalCommand command, ExternalCommandData data, params Action<Form>[] answers)
        {
            string message = "";
            TaskDialog.Shown.Clear();
            using (forms = new FormAnswers(answers))
                return command.Execute(data, ref message, new ElementSet());
        }

        /// <summary>Runs an export command on the linked sample model (OK, then a 30 ft height) and returns its upload, checked for the envelope.</summary>
        internal JObject Exported(IExternalCommand command)
        {
            Assert.Equal(Result.Succeeded, Run(command, Linked(Model()), FormAnswers.Press("OK"), FormAnswers.Type("30")));
            JObject body = Upload();
            AssertEnvelope(body);
            return body;
        }

        /// <summary>The body of the last upload, null when there was none.</summary>
        internal JObject Upload()
        {
            string last = Directory.GetFiles(uploads).OrderBy(file => file).LastOrDefault();
            return last == null ? null : (JObject)JObject.Parse(File.ReadAllText(last))["body"];
        }

        internal int UploadCount => Directory.GetFiles(uploads).Length;

        internal static readonly string[] Facades = { "n", "e", "s", "w" };

        internal static double[] Areas(JObject body, string key) => Facades.Select(f => Math.Round((double)body[key + "_" + f], 6)).ToArray();

        /// <summary>What every export sends besides its own type: the envelope parts and their areas.</summary>
        internal static void AssertEnvelope(JObject body, double buildingHeight = 30)
        {
            Assert.Equal(20.0, (double)body["rotation_angle"]);
            Assert.Equal(new[] { 1, 2, 6, 7 }, new[] { "roofs", "floors", "windows", "walls" }.Select(key => ((JArray)body[key]).Count));
            Assert.Equal(28 * 30, (double)body["roof_area"], 6);
            Assert.Equal(40 * 30 + 28 * 30, (double)body["floor_area"], 6);
            Assert.Equal(buildingHeight, (double)body["building_height"], 6);
            // 40 x 24 and 30 x 24 ft facades less their windows (20 ft² each) and door (21 ft²); of
            // the east one only the upper storey is a wall, the lower one's two 15 x 9 ft panels are windows.
            Assert.Equal(new[] { 960.0, 360, 960 - 40 - 21, 720 - 40 }, Areas(body, "wall_area"));
            Assert.Equal(new[] { 0.0, 270, 40, 40 }, Areas(body, "window_area"));
            Assert.Equal("1", (string)body["project_id"]);
        }
    }

    /// <summary>
    /// The single-type exports and Export Current View, run through Execute on the host runner's
    /// sample model linked to project 1, against the service stand-in; and the geometry they rest on.
    /// The sample's exterior walls: 100 (S, window 130, door 135), 101 (W, window 131), 102 (N),
    /// 103 (E, a curtain wall: glazed panels 121, 123 and mullions 124, 125) on level 1 and
    /// 110-113 (S, W, N, E; windows 132, 133) on level 2; floors 140, 141; roof 150; its base point
    /// is at (10, 5) ft, turned 20° from true north.
    /// </summary>
    public class ExportTests : UploadTests
    {
        private class Probe : ExportHelpers
        {
            public static Hashtable Elements(Document doc, CoveExportType type, View3D view) => GetElements(doc, type, new Hashtable(), view, new TriangleCounterUtils());
        }

        private static string Success(string type, int triangles) =>
            $"{type} successfully exported with {triangles} triangles. \nEnvelope successfully exported with 60 triangles.";

        [Fact]
        public void ExportRoofsUploadsTheRoofMeshAndAreaWithTheEnvelope()
        {
            JObject body = Exported(new ExportRoofs());
            Assert.Equal(2, body["roofs"][0]["Mesh"]["Triangles"].Count());
            Assert.Equal(150, (long)body["roofs"][0]["Id"]);
            Assert.Equal("Building Height: Building height (feet):", forms.Shown.Last());
            Assert.Equal(Success("Roofs", 2), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportFloorsUploadsEachFloorTop()
        {
            JObject body = Exported(new ExportFloors());
            Assert.Equal(new[] { 1200.0, 840 }, body["floors"].Select(floor => Math.Round((double)floor["Area"], 6)));
            Assert.Equal(Success("Floors", 4), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void AFloorInALinkInsideALinkIsExportedToo()
        {
            Document doc = Model(), outer = Model();
            doc.AddElement(new RevitLinkInstance { StandInLinkDocument = outer, StandInTransform = Transform.CreateTranslation(new XYZ(100, 0, 0)) }, 901);
            outer.AddElement(new RevitLinkInstance { StandInLinkDocument = Model(), StandInTransform = Transform.CreateTranslation(new XYZ(0, 100, 0)) }, 902);
            // The {3D} view shows the links; the floor is found in each of the three documents.
            var floors = CoveExportType.Floors.SurfaceExportStrategy.GetFlatSurfaceElements((View3D)doc.GetElement(new ElementId(190)), CoveExportType.Floors);
            Assert.Equal(3, floors.Count(floor => floor.Id == 140));
        }

        [Fact]
        public void AMullionSeenWithTheWallsKeepsItsViewMesh()
        {
            Document doc = Model();
            // The {3D} view shows the curtain wall's mullions; they are no panels, so they have no cell.
            var surfaces = CoveExportType.ExteriorWalls.SurfaceExportStrategy.GetFlatSurfaceElements((View3D)doc.GetElement(new ElementId(190)), CoveExportType.ExteriorWalls);
            Assert.Contains(surfaces, surface => surface.Id == 125);
        }

        [Fact]
        public void ExportExteriorWallsUploadsTheWallsWithTheirWindows()
        {
            JObject body = Exported(new ExportExteriorWalls());
            // Each window is named by the wall it is in.
            Assert.Equal(new long[] { 130, 131, 132, 133 }, body["walls"].SelectMany(wall => wall["Windows"] ?? new JArray()).Select(id => (long)id));
            Assert.Equal(Success("Walls", 42), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportWindowsUploadsTheWindowAreasByFacade()
        {
            JObject body = Exported(new ExportWindows());
            Assert.Equal(new[] { 135.0, 135, 20, 20, 20, 20 }, body["windows"].Select(window => Math.Round((double)window["HostCutArea"], 6)));
            // The glazed panels name the curtain wall's other panels and its mullions.
            Assert.Equal(new long[] { 124, 125 }, body["windows"][0]["Mullions"].Select(id => (long)id));
            Assert.Equal(Success("Windows", 12), TaskDialog.Shown.Last().Text);
        }

        [Fact]
        public void ExportOutdoorFloorObjectsUploadsItsEmptyViewWithTheEnvelope()
        {
            JObject body = Exported(new ExportOutdoorFloorObjects());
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
            Assert.Equal("Building_height successfully exported with 60 triangles.", TaskDialog.Shown.Last().Text);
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
            Assert.Equal("Export views check: '3D - velvono roofs' view not found in the Revit Project", forms.Shown.Single());
            Assert.Null(Upload());

            data = Linked(doc);
            TestSettings.Write("token", "expired");
            Assert.Equal(Result.Cancelled, Run(new ExportRoofs(), data, FormAnswers.Press("OK"), FormAnswers.Type("30")));
            Assert.Null(Upload());
            Assert.Matches(@"^Failed to export roofs to \S+\.$", TaskDialog.Shown.Last().Text);
            Assert.Matches(@"^\S+ Login: ", forms.Shown.Last());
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
            var wall = ((List<FlatSurfaceElement>)surfaces["walls"]).Single(surface => surface.Id == 100);
            var window = ((List<FlatSurfaceElement>)surfaces["windows"]).Single(surface => surface.HostId == 100);

            Assert.Equal(40 * 12 - 20 - 21, wall.Area, 6);
            Assert.True(wall.Normal.IsAlmostEqualTo(-XYZ.BasisY));
            Assert.Equal(130, window.Id);
            Assert.Equal(20, window.Area, 6);
            Assert.Equal(20, window.HostCutArea.Value, 6);
            Assert.True(window.Normal.IsAlmostEqualTo(-XYZ.BasisY));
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
            doc.GetElement(new ElementId(180)).StandInAddParameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM, Math.PI / 2);
            ProjectInfoStorageExtensible.SetCoveOriginType(doc, ProjectInfoStorageExtensible.CoveOriginType.BasePoint);

            Hashtable table = Probe.Elements(doc, CoveExportType.ExteriorWalls, View(doc, "exterior walls"));

            // Turned a quarter clockwise: the south facade faces west, the east one south, and so on.
            Assert.Equal(new[] { 720.0 - 40, 960, 360, 960 - 40 - 21 }, Areas(table, "wall_area").ToArray());
            Assert.Equal(5, table.Count); // the walls and the four facades that have some
            // Moved so that the base point is the origin.
            Assert.Equal(-10 - 0.67 / 2, ((List<FlatSurfaceElement>)table["walls"]).SelectMany(wall => wall.Mesh.Vertices).Min(v => v.X), 6);
        }

        [Fact]
        public void ASurveyPointHiddenInTheActiveViewIsStillTheOrigin()
        {
            var doc = Model();
            Linked(doc);
            doc.LoadingModel = true;
            var surveyPoint = doc.AddElement(new BasePoint { StandInCategory = BuiltInCategory.OST_SharedBasePoint, Location = new LocationPoint(new XYZ(-3, 4, 0)) });
            doc.LoadingModel = false;
            doc.ActiveView.StandInHiddenElementIds.Add(surveyPoint.Id);
            ProjectInfoStorageExtensible.SetCoveOriginType(doc, ProjectInfoStorageExtensible.CoveOriginType.SurveyPoint);

            Assert.True(ProjectLocationInformation.FromDocument(doc).Position.IsAlmostEqualTo(new XYZ(-3, 4, 0)));
        }

        private static double[] Areas(Hashtable table, string key) => Facades.Select(f => Math.Round(Convert.ToDouble(table[key + "_" + f]), 6)).ToArray();
    }
}
