/*
 * Defines the ribbon push buttons for a Revit add-in and the commands that run when they are
 * clicked. A shared abstract base holds each button's label, tooltip, help anchor and icon name,
 * and turns them into `PushButtonData` that points Revit back at the concrete subclass. Each
 * subclass's `Execute` does one job: it signs in, picks a project, builds or refreshes views,
 * hides the selection, creates or shows rooms, adjusts room offsets, or starts one kind of export.
 * Several commands store the active document in the static `Globals.DbDoc` before opening forms.
 * The commands that edit the model open their own transactions and roll them back on error. Most
 * failures end in a task dialog that shows either the full exception text or only its message, as
 * `AuthenticationManager.IsInternal()` decides.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using SelsaVex.Extensions;
using SelsaVex.Managers;
using SelsaVex.Managers.Export;
using SelsaVex.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace SelsaVex
{
    /// <summary>
    /// Each subclass passes its ribbon metadata to the constructor. `CreatePushButtonData` records
    /// the subclass's full type name as the command class, so a click makes Revit create that
    /// subclass and call its `Execute`.
    /// </summary>
    public abstract class PushButtonBase : IExternalCommand
    {
        /// <summary>
        /// One static handle serves two uses: its `Location` is the file Revit loads commands from,
        /// and its manifest resources supply the button icons.
        /// </summary>
        internal static Assembly _executingAssembly = Assembly.GetExecutingAssembly();
        /// <summary>
        /// Root of the contextual help address; each button adds its own fragment after a '#'.
        /// </summary>
        internal static string _helpUrlRoot = "https://www.veltro.example/revit-plugin";

        private string _name;
        private string _text;
        private string _tooltip;
        /// <summary>
        /// Added after '#' as given, with no escaping or case change.
        /// </summary>
        private string _helpUrlFragment;
        /// <summary>
        /// Icon names are file stems without extension. An empty string means no icon of that size,
        /// and a non-empty large name takes precedence over this one.
        /// </summary>
        private string _imageName;
        private string _largeImageName;

        /// <summary>
        /// Both icon names default to empty, so a subclass that passes neither gets a button with
        /// no image.
        /// </summary>
        protected PushButtonBase(string name, string text, string tooltip, string helpUrlFragment, string imageName = "", string largeImageName = "")
        {
            _name = name;
            _text = text;
            _tooltip = tooltip;
            _helpUrlFragment = helpUrlFragment;
            _imageName = imageName;
            _largeImageName = largeImageName;
        }

        /// <summary>
        /// Loads at most one embedded icon and assigns it to either `LargeImage` or `Image`, never
        /// both. The large name is checked first, so a button with both names set gets only the
        /// large icon.
        /// </summary>
        internal void SetImage(PushButtonData pushButtonData)
        {
            string resourceName;

            // Resource names are built as namespace-qualified paths. For example, largeImageName
            // "user" resolves to SelsaVex.Resources.Buttons.LargeIcons.user.ico. A name that does
            // not match an embedded resource exactly gives a null stream.
            if (!string.IsNullOrEmpty(_largeImageName))
            {
                // Load icon to be used by the ribbon
                resourceName = $"SelsaVex.Resources.Buttons.LargeIcons.{_largeImageName}.ico";
            }
            else if (!string.IsNullOrEmpty(_imageName))
            {
                // Load icon to be used by the ribbon
                resourceName = $"SelsaVex.Resources.Buttons.Icons.{_imageName}.ico";
            }
            else
            {
                // With no icon name set, the button is left with Revit's default appearance.
                return;
            }

            using Stream? imageStream = _executingAssembly.GetManifestResourceStream(resourceName);

            // A missing resource is skipped without an error, so a misspelled icon name only shows
            // up as a button without an image.
            if (imageStream == null)
            {
                return;
            }

            BitmapImage image = new();
            image.BeginInit();
            image.StreamSource = imageStream;
            // OnLoad decodes the whole image during EndInit, so the bitmap stays usable after the
            // stream is disposed.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();

            // This repeats the order of the first test, so the decoded image goes to the slot that
            // matches the folder it was loaded from.
            if (!string.IsNullOrEmpty(_largeImageName))
            {
                pushButtonData.LargeImage = image;
            }
            else if (!string.IsNullOrEmpty(_imageName))
            {
                pushButtonData.Image = image;
            }
        }

        /// <summary>
        /// Builds the help target as the root, then '#', then the fragment. For example, fragment
        /// "login" produces the root followed by "#login".
        /// </summary>
        internal void SetContextualHelp(PushButtonData pushButtonData)
        {
            string helpUrl = _helpUrlRoot + '#' + _helpUrlFragment;

            pushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, helpUrl));
        }

        /// <summary>
        /// Every property is filled here, so the ribbon setup only needs a subclass instance and a
        /// panel. `GetType()` gives the runtime subclass, not `PushButtonBase`, which is what ties
        /// each button to its own command.
        /// </summary>
        public PushButtonData CreatePushButtonData()
        {
            // All command classes live in this same assembly, so one path serves every button.
            string assemblyLocation = _executingAssembly.Location;
            PushButtonData pushButtonData = new PushButtonData(_name, _text, assemblyLocation, GetType().FullName)
            {
                ToolTip = _tooltip,
            };

            // Icon and help are set after the object exists because they are stored as properties
            // of the finished `PushButtonData`.
            SetImage(pushButtonData);
            SetContextualHelp(pushButtonData);

            return pushButtonData;
        }

        /// <summary>
        /// Subclasses use manual transaction mode, so any command that changes the document must
        /// start and commit its own `Transaction`.
        /// </summary>
        public abstract Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>
    /// In manual mode Revit does not wrap the command in a transaction; this command only shows
    /// forms and opens none itself.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class UpdateCreds : PushButtonBase
    {
        public UpdateCreds() : base("UpdateCreds", "Update Login", "Update veltro login details", "login", "", "user") { }

        /// <summary>
        /// Shows the login form, then the project form only if the stored API token changed during
        /// login. Cancelling either form returns `Failed`.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            string tokenBefore;
            // The active document is stored in shared static state before any form is opened.
            Globals.DbDoc = commandData.Application.ActiveUIDocument.Document;
            try
            {
                // The token is captured before the dialog so a new login can be detected by
                // comparing afterwards.
                tokenBefore = AuthenticationManager.ApiToken;
                // Request user credentials
                AuthForm request = new();
                // Only an OK close gives true; Cancel or closing the window gives false and ends
                // the command.
                bool? dialogResult = request.ShowDialog() == System.Windows.Forms.DialogResult.OK;

                if (dialogResult != true)
                {
                    return Result.Failed;
                }

                // Request user project
                if (tokenBefore != AuthenticationManager.ApiToken)
                {
                    ProjectForm project = new(commandData.Application.ActiveUIDocument.Document);
                    dialogResult = project.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                    if (dialogResult != true)
                    {
                        return Result.Failed;
                    }
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Internal users see the full exception with its stack trace; others see only the
                // message.
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Update Login Error", content);
                return Result.Failed;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class SwitchProject : PushButtonBase
    {
        public SwitchProject() : base("SwitchProject", "Switch Project", "Link to a veltro project", "switch-project", "", "Selectproject-217") { }

        /// <summary>
        /// Unlike the login button, this always shows the project form, and shows the login form
        /// first only when no session is authenticated.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Globals.DbDoc = commandData.Application.ActiveUIDocument.Document;
            try
            {
                if (!AuthenticationManager.IsAuthenticated)
                {
                    // Authenticate if needed
                    AuthForm request = new();
                    bool? dialogResult = request.ShowDialog() == System.Windows.Forms.DialogResult.OK;

                    if (dialogResult != true)
                    {
                        return Result.Failed;
                    }
                }

                // Request user project
                ProjectForm dialog = new(commandData.Application.ActiveUIDocument.Document);
                // Cancelling the project form returns `Failed` even when a login just succeeded in
                // the same click.
                bool? result = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;

                if (result != true)
                {
                    return Result.Failed;
                }

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Switch Project Error", content);
                return Result.Failed;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class CreateViews : PushButtonBase
    {
        /// <summary>
        /// The newline in the label splits the button text over two lines on the ribbon.
        /// </summary>
        public CreateViews() : base("CreateViews", "Create \n veltro Views", "Create veltro exporter views", "createviews", "", "createviews") { }

        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Views are created inside one transaction, so either all new views are kept or none
            // are.
            Document document = commandData.Application.ActiveUIDocument.Document;

            using Transaction transaction = new Transaction(document);
            try
            {
                // The transaction name passed to `Start` is the entry shown in Revit's undo list.
                if (transaction.Start("Create veltro views.") != TransactionStatus.Started)
                {
                    TaskDialog.Show("Create veltro views Error", "Internal Revit Error: Revit transaction couldn't be initiated.");
                    return Result.Failed;
                }
                // The manager returns how many views it added. Zero means every expected view
                // already exists or none could be made.
                int numViewsCreated = ViewManager.CreateMissingViews(document);
                if (numViewsCreated > 0)
                {
                    transaction.Commit();
                    return Result.Succeeded;
                }
                else
                {
                    // Zero created views is treated as an error so that it reaches the catch
                    // block, which rolls back and shows "Created 0 views."
                    throw new Exception("Created 0 views.");
                }
            }
            catch (Exception ex)
            {
                // The rollback discards any partial changes made before the exception.
                transaction.RollBack();
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Create veltro views Error", content);
                return Result.Failed;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class RefreshView : PushButtonBase
    {
        public RefreshView() : base("RefreshView", "Refresh View", "Refresh the active veltro view with the correspondent filter", "refresh", "refresh_16", "") { }

        /// <summary>
        /// Asks for confirmation, finds the filter definition whose name equals the active 3D
        /// view's name, and reapplies it inside a transaction.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;

            TaskDialog dialog = new TaskDialog("Refresh View")
            {
                MainContent = $"Refreshing a view will remove elements revealed manually. Do you want to continue?",
                CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.Cancel
            };

            // Any answer except Yes stops the command before the document is touched.
            if (dialog.Show() != TaskDialogResult.Yes)
            {
                return Result.Cancelled;
            }

            View activeView = document.ActiveView;
            // Only 3D views can match; any other view type falls through to the error at the end.
            if (activeView is View3D currentView3d)
            {
                // Matching is by exact view name. A renamed filtered view finds no entry and gets
                // the "works with these views only" error.
                FilteredView filterSettings = Enumeration.GetAll<FilteredView>().FirstOrDefault(x => x.Name == currentView3d.Name);

                if (filterSettings != null)
                {
                    // The linked geometry view is refused before a transaction opens, with a hint
                    // to delete it and create a new one.
                    if (filterSettings == FilteredView.LinkedGeometryView)
                    {
                        TaskDialog.Show("Refresh View Error",
                            $"The '{FilteredView.LinkedGeometryView}' view cannot be refreshed. Delete the original view and create a new one.");
                        return Result.Cancelled;
                    }

                    using Transaction transaction = new Transaction(document, "Refresh veltro active view.");
                    if (transaction.Start() != TransactionStatus.Started)
                    {
                        TaskDialog.Show("Refresh View Error", "Internal Revit Error: Revit transaction couldn't be initiated.");
                        return Result.Failed;
                    }

                    try
                    {
                        // The combined view asks a second question after the transaction has
                        // started but before `Apply`. Cancelling here returns with nothing applied
                        // and no commit.
                        if (filterSettings == FilteredView.CombinedView)
                        {
                            TaskDialogResult combinedResult = TaskDialog.Show("Refresh View",
                                "Refreshing the combined view will update the view to match visible geometry in all veltro views.",
                                TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel);

                            if (combinedResult != TaskDialogResult.Ok)
                            {
                                return Result.Cancelled;
                            }
                        }

                        // `Apply` changes the view's visibility. Any exception it throws is rolled
                        // back and shown to the user.
                        filterSettings.Apply(currentView3d);
                        transaction.Commit();
                        return Result.Succeeded;
                    }
                    catch (Exception ex)
                    {
                        transaction.RollBack();
                        string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                        TaskDialog.Show("Refresh View Error", content);
                        return Result.Failed;
                    }
                }
            }

            // Reached for non-3D views and for 3D views whose name matches no filter entry.
            TaskDialog.Show("Refresh View Error", "Refresh feature works with veltro views only.");
            return Result.Cancelled;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class HideElement : PushButtonBase
    {
        public HideElement() : base("HideElement", "Hide Elements", "Hide the Selected Element from active veltro view", "hideelement", "HideElements", "") { }

        /// <summary>
        /// Hides the elements currently selected in the active view, all in one transaction.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            Selection sel = uiDocument.Selection;
            ICollection<ElementId> ids = sel.GetElementIds();

            // An empty selection is rejected before a transaction is started.
            if (ids.Count == 0)
            {
                TaskDialog.Show("Hide Element Error", "You haven't selected any elements.");
                return Result.Failed;
            }

            Document document = uiDocument.Document;
            using (Transaction tx = new Transaction(document, "Hide Element"))
            {
                if (tx.Start() != TransactionStatus.Started)
                {
                    // If the transaction cannot start, the command returns `Failed` without a
                    // dialog.
                    return Result.Failed;
                }
                try
                {
                    // Whichever view is active receives the hide call; all selected ids are hidden
                    // in that single call.
                    document.ActiveView.HideElements(ids);
                    tx.Commit();
                    return Result.Succeeded;
                }
                catch (Exception ex)
                {
                    tx.RollBack();
                    string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                    TaskDialog.Show("Hide Element Error", content);
                    return Result.Failed;
                }
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class CreateRooms : PushButtonBase
    {
        public CreateRooms() : base("CreateRooms", "Create \n veltro Rooms", "Create veltro rooms", "createrooms", "", "createRoom") { }

        /// <summary>
        /// Makes sure the user is signed in, then calls the document's `CreateRooms` extension and
        /// reports the count created on each level.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Globals.DbDoc = commandData.Application.ActiveUIDocument.Document;
            // The sign-in check and its form run before the try block, so cancelling the form
            // returns `Failed` without an error dialog.
            if (!AuthenticationManager.IsAuthenticated)
            {
                // Authenticate if needed
                AuthForm request = new();
                bool? dialogResult = request.ShowDialog() == System.Windows.Forms.DialogResult.OK;

                if (dialogResult != true)
                {
                    return Result.Failed;
                }
            }

            Document document = commandData.Application.ActiveUIDocument.Document;

            try
            {
                // No transaction is opened here, so the `CreateRooms` extension handles any
                // document changes itself.
                RoomCreationResult roomCreationResult = document.CreateRooms();
                string content = $"Rooms created with name '{roomCreationResult.DefaultRoomName}' and in the phase '{roomCreationResult.PhaseName}':\n";

                // Adds one line per level to the report. For example, level "L1" with 3 rooms adds
                // " -> 3 new rooms at level L1".
                foreach ((string levelName, int numRooms) in roomCreationResult.NumRoomsCreatedByLevel)
                {
                    content += $" -> {numRooms} new rooms at level {levelName}\n";
                }

                TaskDialog.Show("Create Rooms", content);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Create Rooms Error", content);
                return Result.Failed;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class RoomVisualizer : PushButtonBase
    {
        public RoomVisualizer() : base("RoomVisualizer", "Visualize Rooms", "Visualize rooms as generic masses for only troubleshooting purposes", "roomvisualize", "visualize-rooms", "") { }

        /// <summary>
        /// Creates a new isometric 3D view, names it and filters it as the rooms view, then draws
        /// room boundaries in it, all inside one transaction.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;
            // Takes the first 3D view family type in the document. If there is none, the exception
            // is thrown here, before any transaction starts.
            ElementId viewTypeId = new FilteredElementCollector(document)
                .WhereElementIsElementType()
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .Where(vft => vft.ViewFamily == ViewFamily.ThreeDimensional)
                .FirstOrDefault()?.Id ?? throw new Exception("No suitable View3D type could be found in the document.");

            using (Transaction tx = new Transaction(document, "Room Visualizer"))
            {
                if (tx.Start() != TransactionStatus.Started)
                {
                    return Result.Failed;
                }
                try
                {
                    // A new view is created on every run; the code does not reuse an existing
                    // rooms view.
                    View3D view = View3D.CreateIsometric(document, viewTypeId);
                    // If setting the name throws, the outer catch rolls back the whole
                    // transaction, including the newly created view.
                    view.Name = FilteredView.RoomsView.Name;
                    FilteredView.RoomsView.Apply(view);

                    // A boundary failure is shown, but the transaction still commits, so the
                    // filtered view is kept without boundaries.
                    try
                    {
                        ViewManager.CreateRoomBoundary(document, view);
                    }
                    catch (Exception ex)
                    {
                        string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                        TaskDialog.Show("Visualize Rooms Error", content);
                    }

                    tx.Commit();
                }
                catch (Exception ex)
                {
                    tx.RollBack();
                    string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                    TaskDialog.Show("Visualize Rooms Error", content);
                    return Result.Failed;
                }
                return Result.Succeeded;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class FixRoomHeight : PushButtonBase
    {
        public FixRoomHeight() : base("FixRoomHeight", "Fix Room Height", "Fix room height, for troubleshooting purposes only", "fixroomheight", "fix-room-height", "") { }

        /// <summary>
        /// Optionally adjusts room and floor offsets using a threshold the user enters, then warns
        /// if any room's upper bound goes past the floor above.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The form opens with a default threshold of 0.5 in feet. The offsets are adjusted
            // only when the form closes with OK.
            ExportOffsetForm form = new(0.5, "feet");
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                commandData.Application.ActiveUIDocument.Document.AdjustRoomAndFloorOffsets(form.OffsetThreshold);
            }

            // This check runs whether or not the adjustment ran, so cancelling the form still
            // leads to the warning if rooms exceed the floor above.
            if (commandData.Application.ActiveUIDocument.Document.AnyFloorToFloorExceeding())
            {
                TaskDialog dialog = new TaskDialog("Fix Room Height")
                {
                    MainContent = $"There are rooms with upper bound that exceed the upper floor. Do you want to continue with the export?",
                    CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.No
                };

                // Choosing No, or closing the dialog, returns `Failed`; Ok returns `Succeeded`.
                if (dialog.Show() != TaskDialogResult.Ok)
                {
                    return Result.Failed;
                }
            }

            return Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportAll : PushButtonBase
    {
        public ExportAll() : base("ExportAll", "Export All", "Export height, rooms and all areas", "all", "", "export_all") { }

        /// <summary>
        /// A new `ExportManager` is built on every click, and `ValidateAndExportAll` does the
        /// validation and export.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The manager is built before the try block, so an exception from its constructor is
            // not caught by this handler.
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportAll();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export All Error", content);
                // Export failures return `Cancelled`, while the non-export commands above return
                // `Failed` on error.
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportColumns : PushButtonBase
    {
        /// <summary>
        /// Only a large icon is given, so `SetImage` fills `LargeImage` only.
        /// </summary>
        public ExportColumns() : base("ExportColumns", "Export Columns", "Export columns", "column", "", "column2-309") { }

        /// <summary>
        /// Hands the column export to `ValidateAndExportColumns` and shows any exception it throws.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportColumns();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Columns Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportShaftOpening : PushButtonBase
    {
        /// <summary>
        /// The ribbon name passed here ends in "s" and differs from the class name. That is fine,
        /// because the command class comes from `GetType()`, not from this string.
        /// </summary>
        public ExportShaftOpening() : base("ExportShaftOpenings", "Export Shaft Openings", "Export shaft opening", "shaftopening", "", "Shaft_opening-310") { }

        /// <summary>
        /// Hands the shaft opening export to `ValidateAndExportShaftOpenings`.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportShaftOpenings();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Shaft Openings Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportSkylights : PushButtonBase
    {
        /// <summary>
        /// The help fragment "skylight" is added after '#' when the help target is built.
        /// </summary>
        public ExportSkylights() : base("ExportSkylights", "Export Skylights", "Export skylight areas", "skylight", "", "skylights_logo-02") { }

        /// <summary>
        /// Hands the skylight export to `ValidateAndExportSkylights`.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportSkylights();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Skylights Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportInteriorWalls : PushButtonBase
    {
        /// <summary>
        /// Like the other exporters, it passes an empty small-icon name and a large-icon name.
        /// </summary>
        public ExportInteriorWalls() : base("ExportInteriorWalls", "Export Interior Walls", "Export interior wall areas", "interior-wall", "", "interior_wall") { }

        /// <summary>
        /// Hands the interior wall export to `ValidateAndExportInteriorWalls`.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportInteriorWalls();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Interior Walls Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportEnvelope : PushButtonBase
    {
        /// <summary>
        /// The tooltip lists the envelope parts this export covers; the work itself is done by
        /// `ValidateAndExportEnvelope`.
        /// </summary>
        public ExportEnvelope() : base("ExportEnvelope", "Export Envelope", "Export Areas of Exterior Walls, Roofs, Floors, Windows and Building Height", "envelop", "", "Export_building_envelope") { }

        /// <summary>
        /// Starts the envelope export and turns any exception into an error dialog.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportEnvelope();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Envelope Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportDoors : PushButtonBase
    {
        /// <summary>
        /// The help fragment keeps its capital letter, because `SetContextualHelp` adds it
        /// unchanged.
        /// </summary>
        public ExportDoors() : base("ExportDoors", "Export Doors", "Export Doors areas", "Door", "", "doors") { }

        /// <summary>
        /// Hands the door export to `ValidateAndExportDoors`.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportDoors();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Doors Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportShadingDevices : PushButtonBase
    {
        public ExportShadingDevices() : base("ExportShadingDevices", "Export Shading Devices", "Export shading device areas", "shading-device", "", "shading_device") { }

        /// <summary>
        /// Hands the shading device export to `ValidateAndExportShadingDevices`.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportShadingDevices();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Shading Devices Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportRooms : PushButtonBase
    {
        public ExportRooms() : base("ExportRooms", "Export Rooms", "Export room areas", "rooms", "", "room") { }

        /// <summary>
        /// Hands the room export to `ValidateAndExportRooms`. Unlike the room creation button, it
        /// does not check sign-in here.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportRooms();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Rooms Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportFurniture : PushButtonBase
    {
        public ExportFurniture() : base("ExportFurniture", "Export Furniture", "Export furniture areas", "furniture", "", "furniture_logo-02") { }

        /// <summary>
        /// Hands the furniture export to `ValidateAndExportFurniture`.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportFurniture();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Furniture Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportSpandrels : PushButtonBase
    {
        public ExportSpandrels() : base("ExportSpandrels", "Export Spandrels", "Export spandrel areas", "spandrel", "", "spandrels-02") { }

        /// <summary>
        /// Hands the spandrel export to `ValidateAndExportSpandrels`.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportSpandrels();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Spandrels Error", content);
                return Result.Cancelled;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportBelowGradeWalls : PushButtonBase
    {
        public ExportBelowGradeWalls() : base("ExportBelowGradeWalls", "Export Below Grade Walls", "Export below grade wall areas", "below-grade-wall", "", "below_grade_logo-02") { }

        /// <summary>
        /// Hands the below-grade wall export to `ValidateAndExportBelowGradeWalls`. Its dialog
        /// title names the failed export so the user can tell which button failed.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExportManager exportManager = new ExportManager(commandData);
            try
            {
                exportManager.ValidateAndExportBelowGradeWalls();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                string content = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                TaskDialog.Show("Export Below Grade Walls Error", content);
                return Result.Cancelled;
            }
        }
    }

}
