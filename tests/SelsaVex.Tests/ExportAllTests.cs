using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SelsaVex.Tests
{
    /// <summary>
    /// Export All Views and the commands that export one type through ExportManager, run through
    /// Execute on the sample model linked to project 1, against the service stand-in. Besides what
    /// ExportTests names, the sample has interior walls 104-106 and 114-115, spandrel panels 120 and
    /// 122, a skylight panel 152, column 170, shaft 171, desk 172, a foundation wall 107 below the
    /// south one, and rooms Office, Closet and Atrium (two storeys high) on level 1.
    /// </summary>
    public class ExportAllTests : UploadTests
    {
        private static IExternalCommand Command(string name) => (IExternalCommand)Activator.CreateInstance(typeof(ExportAll).Assembly.GetType("SelsaVex." + name));

        /// <summary>Changes the model as a user would in Revit, in a transaction of its own.</summary>
        private static void Change(Document doc, Action change)
        {
            using var transaction = new Transaction(doc, "Test change");
            transaction.Start();
            change();
            transaction.Commit();
        }

        private static string[] FaceIds(JToken room) => room["Faces"].Select(face => $"{face["Id"]}: {Math.Round((double)face["Area"], 6)}").ToArray();

        [Theory]
        [InlineData("ExportColumns", "columns", 170, "column_area")]
        [InlineData("ExportShaftOpening", "shafts", 171, null)]
        [InlineData("ExportSkylights", "skylights", 152, null)]
        [InlineData("ExportInteriorWalls", "interior_walls", 115, null)]
        [InlineData("ExportEnvelope", "walls", 100, "wall_area")]
        [InlineData("ExportDoors", "doors", 135, "door_area")]
        [InlineData("ExportShadingDevices", "shading_devices", 124, null)]
        [InlineData("ExportFurniture", "furniture", 172, null)]
        [InlineData("ExportSpandrels", "spandrels", 120, "spandrel_area")]
        [InlineData("ExportBelowGradeWalls", "below_grade_walls", 107, "below_grade_wall_area")]
        public void EachCommandSendsItsOwnTypeWithTheEnvelope(string command, string key, long id, string areaKey)
        {
            JObject body = Exported(Command(command));
            Assert.Contains(id, body[key].Select(surface => (long)surface["Id"]));
            // The type's area, summed over the eight facade keys.
            if (areaKey != null)
                Assert.Equal(body[key].Sum(surface => (double)surface["Area"]), ExportHelpers.CardinalDirections.Keys.Sum(facade => (double)body[areaKey + "_" + facade]), 6);
            Assert.Equal("Success", TaskDialog.Shown.Last().Title);
        }

        [Fact]
        public void AnElementThatIsNoFamilyInstanceKeepsItsViewMesh()
        {
            Document doc = Model();
            DirectShape slab = null;
            Change(doc, () => (slab = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_Floors)))
                .SetShape(new GeometryObject[] { Solid.CreateBox(new XYZ(2, 2, 12), new XYZ(8, 4, 12.5)) }));
            Assert.Equal(Result.Succeeded, Run(Command("ExportFloors"), Linked(doc), FormAnswers.Press("OK"), FormAnswers.Type("30")));
            Assert.Contains(slab.Id.Value, Upload()["floors"].Select(surface => (long)surface["Id"]));
        }

        [Fact]
        public void ExportRoomsSendsEachRoomWithItsFacesOnTheirBoundingElementsAndOneMergedFloor()
        {
            Document doc = Model();
            var data = Linked(doc);
            // With the base point as the origin, rooms are moved by it.
            ProjectInfoStorageExtensible.SetCoveOriginType(doc, ProjectInfoStorageExtensible.CoveOriginType.BasePoint);
            // The atrium rises past the floor above; the office's floor and the slab above it are two floor chunks.
            Assert.Equal(Result.Succeeded, Run(new ExportRooms(), data, FormAnswers.Press("OK"), FormAnswers.Press("OK"), FormAnswers.Type("30"), FormAnswers.Press("OK")));
            Assert.StartsWith("Export: There are merged floors", forms.Shown.Last());

            JObject body = Upload();
            AssertEnvelope(body);
            Assert.Empty(body["rooms"]["windows"]);
            var rooms = body["rooms"]["rooms"].ToDictionary(room => (string)room["Name"]);
            Assert.Equal(new[] { "Office", "Closet", "Atrium" }, rooms.Keys);
            JToken office = rooms["Office"];
            Assert.Equal(new[] { 804, 804 * 11.1 }, new[] { "Area", "Volume" }.Select(key => Math.Round((double)office[key], 6)));
            Assert.Equal(new[] { "140: 1608", "100: 310.8", "104: 333", "102: 244.2", "106: 66.6", "105: 66.6", "101: 266.4" }, FaceIds(office));
            Assert.Equal(new long[] { 140, 141 }, office["Faces"][0]["MergedElementIds"].Select(merged => (long)merged));
            // Each storey of the atrium's sides is its own wall's face: 12 x 12 ft on the south and north, 30 x 12 ft east and west.
            Assert.Equal(new[] { "140: 360", "151: 360", "100: 144", "110: 144", "103: 360", "113: 360", "102: 144", "112: 144", "104: 360", "114: 360" }, FaceIds(rooms["Atrium"]));
            // The closet's centre is moved as its faces are: it is the middle of their box.
            var corners = rooms["Closet"]["Faces"].SelectMany(face => face["Mesh"]["Vertices"]).ToList();
            Assert.Equal(new[] { "X", "Y" }.Select(axis => Math.Round((corners.Min(p => (double)p[axis]) + corners.Max(p => (double)p[axis])) / 2, 6)),
                new[] { "X", "Y" }.Select(axis => Math.Round((double)rooms["Closet"]["Center"][axis], 6)));
        }

        [Fact]
        public void ExportRoomsSendsTheRoomsOfALinkedModelToo()
        {
            var data = Linked(WithAnnex(Model()));
            Assert.Equal(Result.Succeeded, Run(new ExportRooms(), data, FormAnswers.Press("OK"), FormAnswers.Press("OK"), FormAnswers.Type("30"), FormAnswers.Press("OK")));
            Assert.Contains("Lobby", Upload()["rooms"]["rooms"].Select(room => (string)room["Name"]));
        }

        [Fact]
        public void ExportAllSendsEveryTypeInOneUpload()
        {
            var data = Linked(Model());
            // The outdoor floors view shows nothing, so Export All asks first.
            Assert.Equal(Result.Succeeded, Run(new ExportAll(), data, FormAnswers.Press("Yes"), FormAnswers.Type("30"), FormAnswers.Press("OK")));
            Assert.Contains("->3D - velvono outdoor floors", forms.Shown[0]);
            Assert.Equal("All views successfully exported with 114 triangles.", TaskDialog.Shown.Last().Text);

            Assert.Equal(1, UploadCount);
            JObject body = Upload();
            AssertEnvelope(body);
            string[] types = { "rooms", "skylights", "interior_walls", "shading_devices", "spandrels", "outdoor_floors", "furniture", "below_grade_walls", "doors" };
            Assert.Equal(new[] { 3, 1, 5, 2, 2, 0, 1, 1, 1 }, types.Select(key => body[key].Count()));
            Assert.Null(body["columns"]);
            // Only the panel: a glazed roof is no glass of its own.
            Assert.Equal(152, (long)body["skylights"][0]["Id"]);
            Assert.Equal(40, (double)body["skylight_area"], 6);
            Assert.Equal(new[] { 0.0, 90, 0, 0 }, Areas(body, "spandrel_area"));
            Assert.Equal(new[] { 0.0, 0, 21, 0 }, Areas(body, "door_area"));
            Assert.Equal(new[] { 0.0, 0, 40 * 8, 0 }, Areas(body, "below_grade_wall_area"));
            Assert.Equal(new long[] { 140, 141 }, body["rooms"][0]["Faces"][0]["MergedElementIds"].Select(merged => (long)merged));
        }

        [Fact]
        public void ExportAllStopsAtAMissingRequiredViewWithoutAsking()
        {
            var doc = Model();
            var data = Linked(doc);
            Change(doc, () => doc.Delete(View(doc, "windows").Id));

            Assert.Equal(Result.Cancelled, Run(new ExportAll(), data));
            Assert.Empty(forms.Shown);
            Assert.Equal(("Export All Error", "The following views are mandatory and they are missing in the project:\n3D - velvono windows\n\nCreate these views with VelvoNo feature and try 'Export all' again."),
                (TaskDialog.Shown.Single().Title, TaskDialog.Shown.Single().Text));
            Assert.Null(Upload());
        }

        [Theory]
        [InlineData("missing")]
        [InlineData("empty")]
        public void ExportAllAsksAboutAMissingOrEmptyOptionalViewAndNoCancels(string state)
        {
            var doc = Model();
            var data = Linked(doc);
            View3D furniture = View(doc, "furniture");
            Change(doc, () =>
            {
                if (state == "missing") doc.Delete(furniture.Id);
                else furniture.HideElements(new[] { new ElementId(172) });
            });

            Assert.Equal(Result.Cancelled, Run(new ExportAll(), data, FormAnswers.Press("No")));
            Assert.StartsWith($"Export views check: The following views are optional and they are {state} in the project:", forms.Shown.Single());
            Assert.Contains("->3D - velvono furniture", forms.Shown.Single());
            Assert.Equal("'Export all' canceled by the user.", TaskDialog.Shown.Single().Text);
            Assert.Null(Upload());
        }

        [Fact]
        public void ExportAllLeavesOutATypeWhoseOptionalViewIsMissing()
        {
            var doc = Model();
            var data = Linked(doc);
            Change(doc, () => doc.Delete(View(doc, "furniture").Id));

            Assert.Equal(Result.Succeeded, Run(new ExportAll(), data, FormAnswers.Press("Yes"), FormAnswers.Press("Yes"), FormAnswers.Type("30"), FormAnswers.Press("OK")));
            JObject body = Upload();
            Assert.Null(body["furniture"]);
            Assert.Single(body["doors"]);
        }
    }
}
