/*
 * Drives the view and room commands end to end against the sample model loaded from JSON. Each
 * test loads the model, runs a command through Run with a chosen active view and selection, and
 * then asserts the Result, the last dialog text and what each view shows. Dialog answers are
 * queued in TaskDialog.Answers before a run, and the shown texts are read back from
 * TaskDialog.Shown. Both lists are static, so the constructor empties them for every test.
 * WithViews gives a model on which CreateViews has already made the velvono views, and the
 * settings test writes its files through TestSettings and removes them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitHost;
using SelsaVex.Models;
using Xunit;

namespace SelsaVex.Tests
{
    /// <summary>
    /// The view and room commands on the runner's sample model (stubs/RevitHost/sample-model.json):
    /// walls 100-102 and 110-113 exterior, 103 a curtain wall (spandrels 120, 122, glass 121, 123,
    /// mullions 124, 125), 104-106 and 114-115 interior, windows 130-133, door 135, floors 140-141,
    /// roof 150 and glazed roof 151 with skylight 152, rooms 160-162 on level 1 (closet 161 is 36 sq ft).
    /// </summary>
    public class ViewCommandTests
    {
        /// <summary>
        /// The path climbs five folders from the test output directory to reach the sample model
        /// kept with the host runner.
        /// </summary>
        private static readonly string SamplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/RevitHost/sample-model.json");

        /// <summary>
        /// xUnit makes a new instance for each test, so this clearing gives every test an empty
        /// answer queue and dialog log.
        /// </summary>
        public ViewCommandTests()
        {
            TaskDialog.Answers.Clear();
            TaskDialog.Shown.Clear();
        }

        /// <summary>
        /// The named view becomes the active view and the given ids become the selection, since the
        /// commands act on both; the message the command writes back is discarded.
        /// </summary>
        private static Result Run(IExternalCommand command, Document document, string viewName = "{3D}", params long[] selected)
        {
            var uiDocument = new UIDocument(document);
            uiDocument.ActiveView = View(document, viewName);
            uiDocument.Selection.SetElementIds(selected.Select(id => new ElementId(id)).ToList());
            string message = "";
            return command.Execute(new ExternalCommandData(new UIApplication(document.Application) { ActiveUIDocument = uiDocument }), ref message, new ElementSet());
        }

        /// <summary>
        /// Single throws when no view or more than one view has the name, so a duplicate view name
        /// fails the test here.
        /// </summary>
        private static View View(Document document, string name) => document.AllElements.OfType<View>().Single(view => view.Name == name);

        /// <summary>
        /// A collector scoped to the view yields only the elements visible in it, and element types
        /// are left out, so the set holds just the ids the view shows.
        /// </summary>
        private static HashSet<long> Shown(Document document, string viewName) =>
            new FilteredElementCollector(document, View(document, viewName).Id).WhereElementIsNotElementType().Select(e => e.Id.Value).ToHashSet();

        /// <summary>
        /// Answers are enqueued in the order given, so a command that shows two dialogs needs two
        /// answers queued.
        /// </summary>
        private static void Answer(params TaskDialogResult[] answers) => Array.ForEach(answers, TaskDialog.Answers.Enqueue);

        private static string LastDialog => TaskDialog.Shown.Last().Text;

        private static Document WithViews()
        {
            Document document = ModelFile.Load(SamplePath);
            Assert.Equal(Result.Succeeded, Run(new CreateViews(), document));
            return document;
        }

        /// <summary>
        /// Curtain wall 103 counts for windows, shading devices and spandrels at once, while
        /// outdoor floors finds nothing in this model.
        /// </summary>
        [Theory]
        [InlineData("roofs", new long[] { 150 })]
        [InlineData("skylights", new long[] { 151, 152 })]
        [InlineData("floors", new long[] { 140, 141 })]
        [InlineData("windows", new long[] { 103, 121, 123, 130, 131, 132, 133 })]
        [InlineData("exterior walls", new long[] { 100, 101, 102, 110, 111, 112, 113 })]
        [InlineData("interior walls", new long[] { 104, 105, 106, 114, 115 })]
        [InlineData("shading devices", new long[] { 103, 124, 125 })]
        [InlineData("spandrels", new long[] { 103, 120, 122 })]
        [InlineData("exterior doors", new long[] { 135 })]
        [InlineData("furniture", new long[] { 172 })]
        [InlineData("x rooms", new long[] { 160, 161, 162 })]
        [InlineData("outdoor floors", new long[0])]
        public void EachFilteredViewShowsOnlyWhatItsRuleKeeps(string suffix, long[] shown)
        {
            // Each rule is applied to a fresh isometric view, not to one made by CreateViews, so
            // that rule alone decides what is shown; the view is created and filtered inside a
            // started transaction.
            Document document = ModelFile.Load(SamplePath);
            FilteredView filteredView = Enumeration.GetAll<FilteredView>().Single(view => view.Name == "3D - velvono " + suffix);
            using (var transaction = new Transaction(document, "Apply"))
            {
                transaction.Start();
                filteredView.Apply(View3D.CreateIsometric(document, new ElementId(23)));
                transaction.Commit();
            }

            // Both sides are sorted, so the comparison ignores the order the collector returns.
            Assert.Equal(shown.OrderBy(id => id), Shown(document, filteredView.Name).OrderBy(id => id));
        }

        [Fact]
        public void CreateViewsMakesAllFifteenViewsAndFailsWhenNoneIsMissing()
        {
            Document document = WithViews();

            Assert.Equal(Enumeration.GetAll<FilteredView>().Select(view => view.Name).OrderBy(name => name),
                document.AllElements.OfType<View3D>().Select(view => view.Name).Where(name => name.StartsWith("3D - velvono")).OrderBy(name => name));
            // The curtain wall is left out of the exterior walls view but shown in the windows
            // view, where the mullion category is hidden.
            Assert.DoesNotContain(103L, Shown(document, "3D - velvono exterior walls"));
            Assert.Contains(103L, Shown(document, "3D - velvono windows"));
            Assert.True(View(document, "3D - velvono windows").GetCategoryHidden(new ElementId(BuiltInCategory.OST_CurtainWallMullions)));

            // Saving and reloading shows that the views survive the file round trip. CreateViews
            // then finds every name taken, creates nothing and reports failure, and the element
            // count stays unchanged.
            string saved = Path.GetTempFileName();
            ModelFile.Save(document, saved);
            Document reopened = ModelFile.Load(saved);
            Assert.Equal(Result.Failed, Run(new CreateViews(), reopened));
            Assert.Equal("Created 0 views.", LastDialog);
            Assert.Equal(document.AllElements.Count(), reopened.AllElements.Count());
        }

        [Fact]
        public void RefreshViewAppliesTheRulesOfAVelvonoViewOnly()
        {
            Document document = WithViews();
            // Wall 116 is added after the views were created, so it enters a filtered view only
            // when that view is refreshed: the exterior walls refresh leaves it out and the
            // interior walls refresh takes it in.
            document.LoadingModel = true;
            document.AddElement(new Wall { StandInTypeId = new ElementId(11), LevelId = new ElementId(1), Width = 0.42, Location = new LocationCurve(Line.CreateBound(new XYZ(14, 0, 0), new XYZ(14, 8, 0))) }, 116);
            document.LoadingModel = false;

            Answer(TaskDialogResult.Yes);
            Assert.Equal(Result.Succeeded, Run(new RefreshView(), document, "3D - velvono exterior walls"));
            Assert.DoesNotContain(116L, Shown(document, "3D - velvono exterior walls"));
            Answer(TaskDialogResult.Yes);
            Assert.Equal(Result.Succeeded, Run(new RefreshView(), document, "3D - velvono interior walls"));
            Assert.Contains(116L, Shown(document, "3D - velvono interior walls"));

            Answer(TaskDialogResult.Yes, TaskDialogResult.Cancel);
            // The combined view asks a second question after the first Yes, and answering Cancel
            // there makes the command return Cancelled.
            Assert.Equal(Result.Cancelled, Run(new RefreshView(), document, "3D - velvono x combined"));
            Assert.StartsWith("Refreshing the combined view", LastDialog);

            Answer(TaskDialogResult.Yes);
            // The linked geometry view is refused with a message even after Yes.
            Assert.Equal(Result.Cancelled, Run(new RefreshView(), document, "3D - velvono x linked geometry"));
            Assert.Contains("cannot be refreshed", LastDialog);

            Answer(TaskDialogResult.Yes);
            // Level 1 is not a velvono view, so the command refuses it.
            Assert.Equal(Result.Cancelled, Run(new RefreshView(), document, "Level 1"));
            Assert.Equal("Refresh feature works with veltro views only.", LastDialog);
        }

        [Fact]
        public void HideElementHidesTheSelectionInTheActiveView()
        {
            Document document = WithViews();

            // Window 130 and curtain glass panel 121 are hidden together from the active windows
            // view.
            Assert.Equal(Result.Succeeded, Run(new HideElement(), document, "3D - velvono windows", 130, 121));
            Assert.Empty(Shown(document, "3D - velvono windows").Intersect(new long[] { 130, 121 }));
            // With nothing selected, the command fails and tells the user so.
            Assert.Equal(Result.Failed, Run(new HideElement(), document, "3D - velvono windows"));
            Assert.Equal("You haven't selected any elements.", LastDialog);
        }

        [Fact]
        public void RoomVisualizerShowsOneColouredShapePerRoom()
        {
            Document document = ModelFile.Load(SamplePath);

            // The model has no velvono views yet, so the rooms view name is still free.
            Assert.Equal(Result.Succeeded, Run(new RoomVisualizer(), document));

            View rooms = View(document, FilteredView.RoomsView.Name);
            // Each shape's projection line colour in the rooms view is read by its name: the
            // closet gets full red, and the office gets full green with no red.
            var colours = document.AllElements.OfType<DirectShape>().ToDictionary(shape => shape.Name, shape => rooms.GetElementOverrides(shape.Id).ProjectionLineColor);
            Assert.Equal(new[] { "Room volume for Atrium 103", "Room volume for Closet 102", "Room volume for Office 101" }, colours.Keys.OrderBy(name => name));
            Assert.Equal(255, colours["Room volume for Closet 102"].Red);
            Assert.Equal(255, colours["Room volume for Office 101"].Green);
            Assert.Equal(0, colours["Room volume for Office 101"].Red);
        }

        [Fact]
        public void RoomVisualizerFailsWhenItsViewNameIsTaken()
        {
            Document document = WithViews();

            // After CreateViews the rooms view name already exists, so the command stops with the
            // uniqueness message and leaves no room shape in the model.
            Assert.Equal(Result.Failed, Run(new RoomVisualizer(), document));
            Assert.StartsWith("Name must be unique", LastDialog);
            Assert.Empty(document.AllElements.OfType<DirectShape>());
        }

        [Fact]
        public void RoomShapesInAModelWithoutRoomsHideNothing()
        {
            Document document = WithViews();
            using (var transaction = new Transaction(document, "Rooms"))
            {
                transaction.Start();
                // All three rooms are deleted in the same transaction before CreateRoomBoundary
                // runs, which then creates no DirectShape.
                foreach (long id in new long[] { 160, 161, 162 }) document.Delete(new ElementId(id));
                Services.Views.CoveViewHelpers.CreateRoomBoundary(document, View(document, "{3D}"));
                transaction.Commit();
            }

            Assert.Empty(document.AllElements.OfType<DirectShape>());
        }

        [Fact]
        public void CreateRoomsFillsTheEmptyCircuitsAfterThePhaseIsConfirmed()
        {
            // The command needs a token and an API URL setting, and the finally block deletes both
            // files so later tests read no stale settings.
            TestSettings.Write("token", "test-token");
            TestSettings.Write("api_url", "http://127.0.0.1:9/api/v2/");
            try
            {
                Document document = ModelFile.Load(SamplePath);
                Answer(TaskDialogResult.Cancel);
                Assert.Equal(Result.Failed, Run(new CreateRooms(), document));
                Assert.Equal("Create Rooms canceled by the user!", LastDialog);

                Answer(TaskDialogResult.Yes);
                Assert.Equal(Result.Succeeded, Run(new CreateRooms(), document));
                // Only level 2 gets new rooms, and all three of them sit there.
                Assert.Contains(" -> 0 new rooms at level Level 1\n -> 3 new rooms at level Level 2\n", LastDialog);
                Assert.Equal(3, document.AllElements.OfType<Autodesk.Revit.DB.Architecture.Room>().Count(room => room.LevelId.Value == 2));
            }
            finally
            {
                TestSettings.Write("token", null);
                TestSettings.Write("api_url", null);
            }
        }

        [Fact]
        public void FixRoomHeightZeroesOffsetsAndAsksAboutARoomAboveTheNextLevel()
        {
            Document document = ModelFile.Load(SamplePath);
            // No answers the question about a room above the next level; the command then returns
            // Failed, yet the offsets it already zeroed stay zero.
            Answer(TaskDialogResult.No);

            // FormAnswers presses OK on the form the command opens while this block runs.
            using (new FormAnswers(FormAnswers.Press("OK")))
                Assert.Equal(Result.Failed, Run(new FixRoomHeight(), document));

            Assert.Contains("exceed the upper floor", LastDialog);
            // Closet 161's lower offset and floor 141's height above level are both zeroed.
            Assert.Equal(0, document.GetElement(new ElementId(161)).get_Parameter(BuiltInParameter.ROOM_LOWER_OFFSET).AsDouble());
            Assert.Equal(0, document.GetElement(new ElementId(141)).get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble());
        }

        [Fact]
        public void FixRoomHeightAsksAboutALinkedRoomAboveItsNextLevel()
        {
            // WithAnnex adds the annex link to the sample model.
            Document document = UploadTests.WithAnnex(ModelFile.Load(SamplePath));
            // The atrium ends at the floor above, so only the annex's lobby rises past its next level.
            document.LoadingModel = true;
            ((Autodesk.Revit.DB.Architecture.Room)document.GetElement(new ElementId(162))).UpperLimit = (Level)document.GetElement(new ElementId(2));
            document.LoadingModel = false;
            // No again leaves the command Failed, and the dialog shows that the linked room was
            // still checked.
            Answer(TaskDialogResult.No);

            using (new FormAnswers(FormAnswers.Press("OK")))
                Assert.Equal(Result.Failed, Run(new FixRoomHeight(), document));
            Assert.Contains("exceed the upper floor", LastDialog);
        }
    }
}
