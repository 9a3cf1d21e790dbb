/*
 * Tests the add-in's sign-in, project-link and origin-config commands against a VelvonoServer that
 * each test instance starts on its own port with its own data file. The constructor writes three
 * accounts and their projects to JSON in a temp folder, starts the server, points the api_url
 * setting at it and clears the token and the static TaskDialog queues; Dispose undoes each of
 * these. Tests run commands through Run on a fresh Document, and FormAnswers answers each form in
 * the order it is shown, driving controls found by name. Results are checked through values stored
 * in the document, read with Stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using SelsaVex.Managers;
using SelsaVex.Models;
using VelvonoApi;
using Xunit;
using OriginType = SelsaVex.ProjectInfoStorageExtensible.CoveOriginType;

namespace SelsaVex.Tests
{
    /// <summary>
    /// Sign-in, project link and config against a service stand-in of each test's own, on a free
    /// loopback port: ann has three projects, bulk has 205, staff is an internal account.
    /// </summary>
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format makes the folder name unique, so files from another run or
        /// instance cannot collide with this one.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selsavex-account-" + Guid.NewGuid().ToString("N"));
        private readonly VelvonoServer server;

        public AccountTests()
        {
            Directory.CreateDirectory(folder);
            // Projects 1 to 3 carry building types in an order that is not alphabetical; the link
            // tests rely on that order.
            var projects = new JArray(
                new JObject { ["id"] = 1, ["name"] = "Pier Offices", ["building_types"] = new JArray("Office", "Data Center") },
                new JObject { ["id"] = 2, ["name"] = "Elm Flats", ["building_types"] = new JArray("Multifamily") },
                new JObject { ["id"] = 3, ["name"] = "Dock Hall", ["building_types"] = new JArray("Retail", "Assembly") });
            // Adds ids 100 to 304, which is 205 projects, the same ids Enumerable.Range(100, 205)
            // gives the bulk account.
            for (int id = 100; id < 305; id++) projects.Add(new JObject { ["id"] = id, ["name"] = $"Bulk {id}" });
            var data = new JObject
            {
                ["accounts"] = new JArray(
                    Account("ann@example.com", new JArray(1, 2, 3)),
                    Account("bulk@example.com", new JArray(Enumerable.Range(100, 205))),
                    Account("staff@velvono.example", new JArray())),
                ["projects"] = projects,
            };
            // The server is started only after the file exists, since it is given the file's path.
            File.WriteAllText(Path.Combine(folder, "data.json"), data.ToString());
            // Port 0 lets the system choose a free port, and BaseUrl reports the one chosen;
            // uploads go under the temp folder so Dispose removes them too.
            server = VelvonoServer.Start(0, Path.Combine(folder, "data.json"), Path.Combine(folder, "uploads"));
            TestSettings.Write("api_url", server.BaseUrl);
            // Clearing the token means no test starts signed in; TaskDialog.Answers and Shown are
            // static, so they are emptied to drop entries from earlier tests.
            TestSettings.Write("token", null);
            TaskDialog.Answers.Clear();
            TaskDialog.Shown.Clear();
        }

        /// <summary>
        /// Each password is "pw-" plus the name, which the tests use as the right password;
        /// username and email are both the name.
        /// </summary>
        private static JObject Account(string name, JArray projects) =>
            new JObject { ["username"] = name, ["password"] = "pw-" + name, ["email"] = name, ["projects"] = projects };

        public void Dispose()
        {
            server.Dispose();
            // Resetting the settings to null keeps later tests from reaching a server that has
            // been stopped.
            TestSettings.Write("api_url", null);
            TestSettings.Write("token", null);
            // The recursive delete removes data.json and the uploads folder together.
            Directory.Delete(folder, true);
        }

        private static Document NewDocument()
        {
            // The Revit username is set while LoadingModel is true, the same bracket the config
            // test uses around adding elements, and then the model is closed for loading.
            var doc = new Document("t") { LoadingModel = true };
            doc.Application.Username = "revit-ann";
            doc.LoadingModel = false;
            return doc;
        }

        private static Result Run(IExternalCommand command, Document doc)
        {
            string message = "";
            // The command reads the active document from this UIApplication, so the UIDocument
            // must wrap the same doc that Stored reads later.
            var uiapp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
            return command.Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
        }

        private static string Stored(Document doc, string key)
        {
            // GetStoredValue takes no document, so Globals.DbDoc is set first; each read goes to
            // the document passed in.
            Globals.DbDoc = doc;
            return Utils.GetStoredValue(key);
        }

        /// <summary>
        /// Searches nested containers too; Single throws if no control or more than one control has
        /// the name.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Reads the form's private errorProvider field by reflection and returns the message set
        /// on the named control, or null if the field does not hold an ErrorProvider.
        /// </summary>
        private static string ErrorOf(Form form, string buttonName) =>
            form.GetType().GetField("errorProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(form) is ErrorProvider provider ? provider.GetError(Find<Control>(form, buttonName)) : null;

        /// <summary>
        /// GetItemText gives each item's text as the list displays it, not the item object.
        /// </summary>
        private static List<string> Texts(ComboBox box) => box.Items.Cast<object>().Select(box.GetItemText).ToList();

        /// <summary>Fills the sign-in form and presses Login.</summary>
        private static void SignIn(Form form, string username, string password)
        {
            Find<TextBox>(form, "authUsernameBox").Text = username;
            Find<TextBox>(form, "authPasswordBox").Text = password;
            // Press builds an action and applies it at once, clicking the first button whose text
            // is Login.
            FormAnswers.Press("Login")(form);
        }

        /// <summary>Picks the project as a user does (choose it, close the list), notes what both lists show, and submits.</summary>
        private static Action<Form> PickProject(string name, List<string> projects, List<string> types) => form =>
        {
            var projectSelect = Find<ComboBox>(form, "projectSelect");
            var typeSelect = Find<ComboBox>(form, "cb_buildingTypeSelection");
            projects.AddRange(Texts(projectSelect));
            // FindStringExact matches the whole item text, so the index is that of the named
            // project.
            projectSelect.SelectedIndex = projectSelect.FindStringExact(name);
            // The drop-down is opened and closed as a user would, and the type list is read only
            // after it closes.
            projectSelect.DroppedDown = true;
            projectSelect.DroppedDown = false;
            types.AddRange(Texts(typeSelect));
            FormAnswers.Press("Submit")(form);
        };

        [Fact]
        public void LoginKeepsTheFormOpenUntilThePasswordIsRightThenStoresTokenAndUserAndOpensTheProjectForm()
        {
            Document doc = NewDocument();
            var errors = new List<string>();
            var visible = new List<bool>();
            var projects = new List<string>();
            var types = new List<string>();
            Result result;
            // Answers are used in the order the forms appear: first the sign-in form, then the
            // project form.
            using (var answers = new FormAnswers(form =>
                {
                    // Three tries on one form: empty fields, a wrong password, then the right one.
                    foreach (var (user, password) in new[] { ("", ""), ("ann@example.com", "wrong"), ("ann@example.com", "pw-ann@example.com") })
                    {
                        SignIn(form, user, password);
                        errors.Add(ErrorOf(form, "authSubmit"));
                        visible.Add(form.Visible);
                    }
                }, PickProject("Elm Flats", projects, types)))
            {
                result = Run(new UpdateCreds(), doc);
                // Taking each shown entry up to its first ':' gives the form titles, so the
                // sign-in form appears only once across the three tries, followed by Project
                // Settings.
                Assert.Matches(@"^\S+ Login \| Project Settings$", string.Join(" | ", answers.Shown.Select(s => s.Split(':')[0])));
            }

            Assert.Equal(Result.Succeeded, result);
            // Empty fields and a wrong password both give the same error; the third try's error is
            // not checked.
            Assert.All(errors.Take(2), e => Assert.StartsWith("The username or password you entered was incorrect", e));
            // The form stays visible after each failed try and is hidden only after the right
            // password.
            Assert.Equal(new[] { true, true, false }, visible);
            // The stored token must be 40 lowercase hex digits.
            Assert.Matches("^[0-9a-f]{40}$", File.ReadAllText(TestSettings.SettingPath("token")));
            // The username stored is the Revit user set in NewDocument, not the account name typed
            // at sign-in.
            Assert.Equal("revit-ann", Stored(doc, "username"));
            // Elm Flats has id 2 in the data written by the constructor.
            Assert.Equal("2", Stored(doc, "project_id"));
        }

        [Fact]
        public void LinkToProjectListsTheAccountsProjectsStoresThePickAndAsksBeforeRelinking()
        {
            Document doc = NewDocument();
            Globals.DbDoc = doc;
            // Signing in through Utils skips the sign-in form, so SwitchProject opens the project
            // form straight away.
            Assert.True(Utils.GetApiToken("ann@example.com", "pw-ann@example.com"));
            var projects = new List<string>();
            var types = new List<string>();
            using (new FormAnswers(PickProject("Pier Offices", projects, types)))
                Assert.Equal(Result.Succeeded, Run(new SwitchProject(), doc));

            // Projects are listed by name in the server's order, 1 to 3.
            Assert.Equal(new[] { "Pier Offices", "Elm Flats", "Dock Hall" }, projects);
            // Pier Offices has Office then Data Center in the data, so the list shows its types
            // sorted.
            Assert.Equal(new[] { "Data Center", "Office" }, types);
            // PickProject chooses no type, so the stored building_type is the first entry in the
            // list, Data Center.
            Assert.Equal(new[] { "1", "Pier Offices", "Data Center" }, new[] { "project_id", "project_name", "building_type" }.Select(k => Stored(doc, k)));

            // Linking to another project asks first; No keeps the first link.
            TaskDialog.Answers.Enqueue(TaskDialogResult.No);
            using (new FormAnswers(PickProject("Dock Hall", projects, types)))
                Assert.Equal(Result.Succeeded, Run(new SwitchProject(), doc));
            // Exactly one dialog is shown, and its text names the project already linked.
            Assert.Equal("Already Linked", TaskDialog.Shown.Single().Title);
            Assert.Contains("Pier Offices", TaskDialog.Shown.Single().Text);
            // Answering No leaves project 1 stored, even though Dock Hall was submitted.
            Assert.Equal(new[] { "1", "Pier Offices" }, new[] { "project_id", "project_name" }.Select(k => Stored(doc, k)));
        }

        [Fact]
        public void AProjectChangedWithTheArrowKeysIsLinkedWithItsOwnBuildingTypes()
        {
            Document doc = NewDocument();
            Globals.DbDoc = doc;
            Assert.True(Utils.GetApiToken("ann@example.com", "pw-ann@example.com"));
            var types = new List<string>();
            using (new FormAnswers(form =>
                {
                    var projectSelect = Find<ComboBox>(form, "projectSelect");
                    projectSelect.SelectedIndex = projectSelect.FindStringExact("Pier Offices");
                    projectSelect.DroppedDown = true;
                    projectSelect.DroppedDown = false;
                    projectSelect.Focus();
                    // Down moves from Pier Offices, index 0, to Elm Flats, index 1; the type list
                    // must follow that change and show only Multifamily.
                    FormAnswers.Key(projectSelect, Keys.Down);
                    types.AddRange(Texts(Find<ComboBox>(form, "cb_buildingTypeSelection")));
                    FormAnswers.Press("Submit")(form);
                }))
                Assert.Equal(Result.Succeeded, Run(new SwitchProject(), doc));

            Assert.Equal(new[] { "Multifamily" }, types);
            Assert.Equal(new[] { "2", "Elm Flats", "Multifamily" }, new[] { "project_id", "project_name", "building_type" }.Select(k => Stored(doc, k)));
        }

        [Fact]
        public void LinkToProjectAsksToSignInWithoutATokenAndReportsARejectedOne()
        {
            Document doc = NewDocument();
            // Closing the sign-in form is the only answer given, and the command fails.
            using (var answers = new FormAnswers(form => form.Close()))
            {
                Assert.Equal(Result.Failed, Run(new SwitchProject(), doc));
                Assert.Matches(@"^\S+ Login: ", answers.Shown.Single());
            }

            // A token the server does not know gets past the sign-in check but is refused when
            // projects are fetched.
            TestSettings.Write("token", "no-such-token");
            string error = null;
            bool submitEnabled = true;
            // The error sits on projectSubmit and the button is disabled, so the form can only be
            // closed.
            using (new FormAnswers(form => { error = ErrorOf(form, "projectSubmit"); submitEnabled = Find<Button>(form, "projectSubmit").Enabled; form.Close(); }))
                Assert.Equal(Result.Failed, Run(new SwitchProject(), doc));
            Assert.Equal("Please update login credentials", error);
            Assert.False(submitEnabled);
        }

        [Fact]
        public void ConfigListsTheOriginTypesAndTheChoiceMovesTheOriginToTheBasePoint()
        {
            var doc = new Document("t") { LoadingModel = true };
            // The base point sits at (10, 20, 3) with an angle to true north of 0.5.
            var basePoint = doc.AddElement(new BasePoint { StandInCategory = BuiltInCategory.OST_ProjectBasePoint, Location = new LocationPoint(new XYZ(10, 20, 3)) });
            basePoint.StandInAddParameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM, 0.5);
            doc.LoadingModel = false;
            var items = new List<string>();
            using (new FormAnswers(form =>
                {
                    var select = FormAnswers.AllControls(form).OfType<ComboBox>().Single();
                    items.AddRange(Texts(select));
                    // Index 1 is "Project Base Point (recommended)" in the list asserted below.
                    select.SelectedIndex = 1;
                    FormAnswers.Press("OK")(form);
                }))
                Assert.Equal(Result.Succeeded, Run(new EventConfig(), doc));

            Assert.Equal(new[] { "Internal Origin", "Project Base Point (recommended)", "Project Survey Point" }, items);
            Assert.Equal(OriginType.BasePoint, ProjectInfoStorageExtensible.GetCoveOriginType(doc));
            var location = ProjectLocationInformation.FromDocument(doc);
            // IsAlmostEqualTo allows for floating-point error in the position read back.
            Assert.True(location.Position.IsAlmostEqualTo(new XYZ(10, 20, 3)));
            Assert.Equal(0.5, location.AngleToNorth);
        }

        [Fact]
        public void GetProjectsPagesThroughTheWholeListAndReportsErrors()
        {
            Globals.DbDoc = NewDocument();
            Assert.True(Utils.GetApiToken("bulk@example.com", "pw-bulk@example.com"));
            Assert.True(Utils.GetProjects(out List<CoveProject> projects, out string error));
            Assert.Null(error);
            // All 205 ids must come back in order, with none lost or repeated.
            Assert.Equal(Enumerable.Range(100, 205), projects.Select(p => p.Id));
            // Signing in as another account replaces the token, so only that account's three
            // projects are returned.
            Assert.True(Utils.GetApiToken("ann@example.com", "pw-ann@example.com"));
            Assert.True(Utils.GetProjects(out projects, out error));
            Assert.Equal(new[] { 1, 2, 3 }, projects.Select(p => p.Id));

            // Writing the setting directly bypasses sign-in; GetProjects returns false with the
            // credentials message.
            TestSettings.Write("token", "no-such-token");
            Assert.False(Utils.GetProjects(out _, out error));
            Assert.Equal("Please update login credentials", error);

            // With the server stopped, GetProjects must still return false and an error text,
            // whatever its wording.
            server.Dispose();
            Assert.False(Utils.GetProjects(out _, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void SignInStoresTheTokenOnlyForTheRightPasswordAndOnlyStaffAreInternal()
        {
            Globals.DbDoc = NewDocument();
            Assert.False(AuthenticationManager.IsInternal());
            // A wrong password stores no token, so the session is not authenticated.
            Assert.False(Utils.GetApiToken("staff@velvono.example", "wrong"));
            Assert.False(AuthenticationManager.IsAuthenticated);
            Assert.True(Utils.GetApiToken("staff@velvono.example", "pw-staff@velvono.example"));
            Assert.True(AuthenticationManager.IsInternal());
            Assert.True(Utils.GetApiToken("ann@example.com", "pw-ann@example.com"));
            Assert.False(AuthenticationManager.IsInternal());
            // With the server gone, IsInternal must return false for the last token, which belongs
            // to the ann account.
            server.Dispose();
            Assert.False(AuthenticationManager.IsInternal());
        }

        [Fact]
        public void ProjectInfoIsKeptPerDocumentAndReadsNeverChangeTheModel()
        {
            Document doc = NewDocument(), other = NewDocument();
            Globals.DbDoc = doc;
            // With its last argument false, Get returns false, yields the default "" and adds no
            // DataStorage to the model.
            Assert.False(ProjectInfoStorage.Get("project_id", "", out string value, false));
            Assert.Equal("", value);
            Assert.Empty(doc.AllElements.OfType<DataStorage>());

            // With its last argument true, the value is written; both keys then share the single
            // DataStorage asserted below.
            Assert.True(ProjectInfoStorage.Get("project_id", "42", out value, true));
            Assert.True(ProjectInfoStorage.Get("project_name", "Tower", out value, true));
            Assert.Equal("Tower", value);
            Assert.Equal("42", Utils.GetStoredValue("project_id"));
            // A key never written reads as "".
            Assert.Equal("", Utils.GetStoredValue("building_type"));
            Assert.Single(doc.AllElements.OfType<DataStorage>());
            // The other document has no stored values, since storage is kept per document.
            Assert.Equal("", Stored(other, "project_id"));

            // A document whose origin was never set reports InternalOrigin.
            Assert.Equal(OriginType.InternalOrigin, ProjectInfoStorageExtensible.GetCoveOriginType(doc));
            ProjectInfoStorageExtensible.SetCoveOriginType(doc, OriginType.SurveyPoint);
            ProjectInfoStorageExtensible.SetCoveOriginType(doc, OriginType.BasePoint);
            Assert.Equal(OriginType.BasePoint, ProjectInfoStorageExtensible.GetCoveOriginType(doc));
            Assert.Equal(OriginType.InternalOrigin, ProjectInfoStorageExtensible.GetCoveOriginType(other));
            // The origin type adds a second DataStorage, and setting it twice does not add a
            // third.
            Assert.Equal(2, doc.AllElements.OfType<DataStorage>().Count());
        }
    }
}
