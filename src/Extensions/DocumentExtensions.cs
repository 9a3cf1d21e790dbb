/*
 * Extension methods on a Revit Document that test a 3D view for geometry, create rooms on plan
 * circuits that have none, collect room and space geometry with boundary meshes across the
 * document and its nested links, set room and floor offsets to zero for a while, and detect rooms
 * that reach above the next level. GetLinkedDocuments pairs each document with its transform to
 * root coordinates, and both GetRooms and AnyFloorToFloorExceeding read that list. CreateRooms
 * asks for the phase through GetPhaseAndConfirm before opening its single transaction, then calls
 * CreateRoomsByLevel once per level. AdjustRoomAndFloorOffsets returns the original values by
 * category so a caller can put them back.
 */
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB;
using SelsaVex.Managers.Export;
using SelsaVex.Managers;
using static SelsaVex.Models.FilteredView;
using SelsaVex.Models;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using System;

namespace SelsaVex.Extensions
{
    public static class DocumentExtensions
    {
        /// <summary>
        /// Passed as LimitOffset to each created room; Revit lengths are in feet, so a room ends 6
        /// feet above its own level.
        /// </summary>
        public const int DEFAULT_HEIGHT = 6;

        /// <summary>
        /// Views named like RoomsView are answered only by looking for DirectShape elements in the
        /// view; any other view is walked by a CustomExporter, and the HasGeometries flag that
        /// ElementsCounterContext sets during Export is read once Export returns.
        /// </summary>
        public static bool ViewHasGeometry(this Document document, View3D view)
        {
            if (view.Name == RoomsView.Name) // Check for rooms glitch
                return new FilteredElementCollector(document, view.Id).WhereElementIsNotElementType().OfType<DirectShape>().Any();

            var hasGeometryContext = new ElementsCounterContext(document, view);

            // With ShouldStopOnError false, an element that fails to export does not end the walk
            // early, so the flag still sees the elements after it.
            using var customExporter = new CustomExporter(document, hasGeometryContext)
            {
                IncludeGeometricObjects = true,
                ShouldStopOnError = false,
            };

            customExporter.Export([view.Id]);

            return hasGeometryContext.HasGeometries;
        }

        /// <summary>
        /// All levels are handled in one transaction, so an exception on any level rolls back the
        /// rooms made on every level and reaches the caller in place of a result.
        /// </summary>
        public static RoomCreationResult CreateRooms(this Document document)
        {
            if (document.ActiveView is null)
                throw new RoomCreationException("There is no active view in your model.");

            // The active view's phase decides which plan topology is read and which phase the new
            // rooms belong to; without it no room is created.
            var parameter = document.ActiveView.get_Parameter(BuiltInParameter.VIEW_PHASE);

            if (parameter is null || !parameter.HasValue)
                throw new RoomCreationException("Active view doesn't contain a reference Phase.\nPlease choose another view and try again.");

            // A null here comes either from an id that is not a Phase or from the user not
            // choosing Yes, and both cases are reported as a cancel.
            var phase = GetPhaseAndConfirm(document, parameter.AsElementId()) ?? throw new RoomCreationException("Create Rooms canceled by the user!");

            var levels = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Level))
                .OfType<Level>()
                .OrderBy(x => x.Elevation)
                .ToList();

            // DefaultRoomName from this result names both the transaction and every new room.
            var result = new RoomCreationResult(phase.Name);

            using (var transaction = new Transaction(document, $"Create '{result.DefaultRoomName}'"))
            {
                if (transaction.Start() != TransactionStatus.Started)
                    throw new RoomCreationException("Internal Revit error: Transaction couldn't be started.");

                try
                {
                    // Levels are sorted by ascending elevation, so the entries follow that order;
                    // levels at 0 and 12 that get 3 and 0 new rooms yield (first level name, 3)
                    // and then (second level name, 0).
                    foreach (var level in levels)
                        result.NumRoomsCreatedByLevel.Add((level.Name, CreateRoomsByLevel(document, level, phase, result.DefaultRoomName, defaultHeight: DEFAULT_HEIGHT)));

                    transaction.Commit();
                }
                catch
                {
                    // Nothing is kept, so the error goes on to the caller instead of a result.
                    transaction.RollBack();
                    throw;
                }

                return result;
            }
        }

        /// <summary>
        /// Rooms and MEP spaces of the root document and every nested link are measured at their
        /// core boundary, moved into root coordinates and then by transformation, and turned into
        /// RoomExport objects with one face per boundary subface. An element that throws is listed
        /// by name and level, and the list is shown in one dialog after all documents are done, so
        /// one bad room does not stop the export.
        /// </summary>
        public static List<RoomExport> GetRooms(this Document document, Transform transformation)
        {
            var roomExports = new List<RoomExport>();
            // includeRoot is true with an identity transform, so the root document comes first and
            // its geometry is moved only by transformation.
            var linkedDocuments = document.GetLinkedDocuments(true, Transform.Identity);
            var wrongRooms = "";
            foreach (var item in linkedDocuments)
            {
                var roomsFilter = new ElementMulticategoryFilter(new List<BuiltInCategory> { BuiltInCategory.OST_Rooms, BuiltInCategory.OST_MEPSpaces });
                var rooms = new FilteredElementCollector(item.Document)
                    .WhereElementIsNotElementType()
                    .WherePasses(roomsFilter)
                    .ToList();
                // StoreFreeBoundaryFaces keeps faces that have no bounding element, so
                // GetBoundaryFaceInfo reports them too.
                var opt = new SpatialElementBoundaryOptions()
                {
                    SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.CoreBoundary,
                    StoreFreeBoundaryFaces = true,
                };
                // Each calculator is bound to one document, so a new one is made per linked
                // document.
                var calculator = new SpatialElementGeometryCalculator(item.Document, opt);

                foreach (var element in rooms)
                {
                    try
                    {
                        // Non-spatial elements, unplaced ones with no location, and unenclosed
                        // ones with zero area are skipped.
                        if (element is not SpatialElement spatial || spatial.Location == null || spatial.Area <= 0)
                            continue;

                        // Elements that are neither Space nor Room get zeros and are then dropped
                        // by the check below.
                        var (upperlimit, volume) = element switch
                        {
                            Space space => (space.UnboundedHeight, space.Volume),
                            Room room => (room.UnboundedHeight, room.Volume),
                            _ => (0.0, 0.0),
                        };

                        if (0 == upperlimit && 0 == volume)
                            continue;

                        SpatialElementGeometryResults calResult;
                        try
                        {
                            // An element whose geometry fails here is skipped without being added
                            // to the warning list.
                            calResult = calculator.CalculateSpatialElementGeometry(spatial);
                        }
                        catch //  Autodesk.Revit.Exceptions.ArgumentNullException: - يعني رومات فارغة تماما انا پاستلک عليهم 
                        {
                            continue;
                        }
                        if (calResult == null)
                            continue;

                        var roomGeometry = calResult.GetGeometry();

                        // Link geometry is moved into root coordinates and by the caller's
                        // transformation, as the face meshes are, so centroids from different links
                        // can be compared.
                        roomGeometry = SolidUtils.CreateTransformed(roomGeometry, transformation.Multiply(item.TransformToRoot));

                        // For a room named "Office 101" with number "101" the suffix is " 101" and
                        // the exported Name is "Office"; a name that does not end with the suffix
                        // is kept as it is.
                        var numberSuffix = " " + spatial.Number;

                        var roomExport = new RoomExport
                        {
                            Volume = volume,
                            Area = spatial.Area,
                            Perimeter = spatial.Perimeter,
                            Center = roomGeometry.ComputeCentroid(),
                            DerrivingElementUniqueId = spatial.UniqueId,
                            LevelId = spatial.LevelId.Value,
                            Number = spatial.Number,
                            Name = spatial.Name.EndsWith(numberSuffix) ? spatial.Name.Substring(0, spatial.Name.Length - numberSuffix.Length) : spatial.Name, // Remove text added by Revit from the Room Name             
                            TypeName = element.GetType().Name,
                            UnboundedHeight = upperlimit,
                        };

                        // Boundary information is known only for the calculator's own faces.
                        foreach (var face in calResult.GetGeometry().Faces)
                        {
                            // One face may split into several subfaces, each from a different
                            // bounding element, and each subface becomes its own
                            // FlatSurfaceElement.
                            foreach (var spatialElementBoundarySubface in calResult.GetBoundaryFaceInfo(face))
                            {
                                // This default stays in use when the subface has no host element,
                                // as with free boundary faces or an id that no longer resolves.
                                var flatSurfaceElement = new FlatSurfaceElement();

                                if (spatialElementBoundarySubface.SubfaceArisesFromElementFace)
                                {
                                    var elementId = spatialElementBoundarySubface.SpatialBoundaryElement.HostElementId;

                                    if (elementId is not null && elementId != ElementId.InvalidElementId)
                                    {
                                        // The host id belongs to the linked document, so it is
                                        // looked up there and not in the root document.
                                        Element boundaryElement = item.Document.GetElement(elementId);

                                        if (boundaryElement is not null)
                                            flatSurfaceElement = new FlatSurfaceElement(boundaryElement);
                                    }
                                }

                                var mesh = spatialElementBoundarySubface.GetSubface().Triangulate();

                                // The mesh gets the same combined transform as the solid, so face
                                // meshes and Center lie in one coordinate system.
                                flatSurfaceElement.Mesh.FillFromMesh(mesh, transformation.Multiply(item.TransformToRoot), false);

                                roomExport.Faces.Add(flatSurfaceElement);
                            }
                        }

                        roomExports.Add(roomExport);

                    }
                    catch (System.Exception) { wrongRooms += $"\r\nRoom or Space Name : {element.Name} {" , Level : " + item.Document.GetElement(element.LevelId)?.Name}"; } //add as warning
                }
            }

            // The warning dialog appears only when at least one element failed.
            if (wrongRooms != "") TaskDialog.Show("Room Export Error: Troubleshooting the Glitch", wrongRooms);

            return roomExports;
        }

        /// <summary>
        /// Returns null when the id is not a Phase or when the dialog is closed with anything but
        /// Yes.
        /// </summary>
        private static Phase GetPhaseAndConfirm(Document document, ElementId phaseId)
        {
            if (document.GetElement(phaseId) is not Phase phase)
                return null;

            var taskResult =
                new TaskDialog("cove")
                {
                    MainContent = $"The Phase from the active view ('{phase.Name}') will be used to create all rooms." + "\n\n" + $"Click 'Yes' to proceed or 'Cancel' to stop the Room Creation and select another view.",
                    CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.Cancel,
                }
                .Show();

            if (taskResult != TaskDialogResult.Yes)
                return null;

            return phase;
        }

        /// <summary>
        /// For each circuit of the level's plan topology in the phase that has no room yet, an
        /// unplaced room is created and named, then placed in the circuit. If placing fails, the
        /// unplaced room is deleted so it does not stay behind, and only placed rooms are counted.
        /// It runs inside the caller's transaction.
        /// </summary>
        private static int CreateRoomsByLevel(Document document, Level level, Phase phase, string roomName, int defaultHeight)
        {
            var count = 0;

            foreach (PlanCircuit circuit in document.get_PlanTopology(level, phase).Circuits)
            {
                if (!circuit.IsRoomLocated)
                {
                    var room = document.Create.NewRoom(phase);
                    room.get_Parameter(BuiltInParameter.ROOM_NAME).Set(roomName);
                    try
                    {
                        var placedRoom = document.Create.NewRoom(room, circuit);
                        // With the upper limit on the room's own level, the room's height equals
                        // LimitOffset, for example 6 feet.
                        placedRoom.UpperLimit = placedRoom.Level;
                        placedRoom.LimitOffset = defaultHeight;
                        count++;
                    }
                    catch
                    {
                        document.Delete(room.Id);
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Walks links depth first, adding each loaded link right before its own nested links.
        /// Transforms build up as parent times child, so a link inside a link placed with
        /// transforms A and B gets base times A times B. A file placed twice appears twice with
        /// different transforms, and the recursive call passes false so a link is not added a
        /// second time as its own root.
        /// </summary>
        internal static List<LinkedDocumentInformation> GetLinkedDocuments(this Document rootDocument, bool includeRoot, Transform baseTransform)
        {
            var documents = new List<LinkedDocumentInformation>();

            if (includeRoot)
                documents.Add(new LinkedDocumentInformation(rootDocument, baseTransform));

            var collector = new FilteredElementCollector(rootDocument);

            var elements = collector
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .OfClass(typeof(RevitLinkInstance))
                .OfType<RevitLinkInstance>()
                .ToList();

            foreach (var element in elements)
            {
                // A link instance that is no longer valid is skipped.
                if (!element.IsValidObject)
                    continue;

                var document = element.GetLinkDocument();
                // A link with no loaded document is skipped, and so are the links nested in it.
                if (document is not null && document.IsValidObject)
                {
                    var transform = baseTransform.Multiply(element.GetTransform());
                    documents.Add(new LinkedDocumentInformation(document, transform));
                    var subDocuments = GetLinkedDocuments(document, false, transform);

                    documents.AddRange(subDocuments);
                }
            }

            return documents;
        }

        /// <summary>
        /// In one transaction it sets every room's lower offset to zero, and sets to zero every
        /// floor offset whose absolute value is below offsetThreshold, in feet. It records each
        /// original value by element id. With a threshold of 0.01, a floor at -0.005 is recorded
        /// and set to 0 while one at 0.5 is left alone. On any failure the changes are rolled back
        /// and the error is shown, and empty maps are returned instead of an exception.
        /// </summary>
        public static Dictionary<BuiltInCategory, Dictionary<ElementId, double>> AdjustRoomAndFloorOffsets(this Document doc, double offsetThreshold)
        {
            var rooms = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>()
                .ToList();

            var floors = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Floors)
                .OfClass(typeof(Floor))
                .OfType<Floor>()
                .ToList();

            var roomOffsets = new Dictionary<ElementId, double>();
            var floorOffsets = new Dictionary<ElementId, double>();

            using (var transaction = new Transaction(doc, "Adjust room and floor offsets"))
            {
                try
                {
                    if (transaction.Start() != TransactionStatus.Started)
                        throw new RoomCreationException("Internal Revit error: Transaction couldn't be started.");

                    // Set all rooms level offsets to zero
                    foreach (var room in rooms)
                    {
                        var param = room.get_Parameter(BuiltInParameter.ROOM_LOWER_OFFSET);
                        roomOffsets.Add(room.Id, param.AsDouble()); //to revert later
                        param.Set(0.0);
                    }

                    // Set floor with absolute offsets smaller than x mm to zero
                    foreach (var floor in floors)
                    {
                        var param = floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM);

                        if (param is not null && Math.Abs(param.AsDouble()) < offsetThreshold)
                        {
                            floorOffsets.Add(floor.Id, param.AsDouble()); //to revert later
                            param.Set(0.0);
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The maps are cleared so the result never lists values that the rollback has
                    // already undone.
                    roomOffsets.Clear();
                    floorOffsets.Clear();
                    // The status is checked because the exception may come before Start has
                    // succeeded.
                    if (transaction.GetStatus() == TransactionStatus.Started) transaction.RollBack();
                    // Internal users see the full exception with its stack trace; others see only
                    // the message.
                    var message = AuthenticationManager.IsInternal() ? ex.ToString() : ex.Message;
                    TaskDialog.Show("Adjust room and floor offsets Error", message);
                }

                return new Dictionary<BuiltInCategory, Dictionary<ElementId, double>>
                {
                    { BuiltInCategory.OST_Floors, floorOffsets },
                    { BuiltInCategory.OST_Rooms, roomOffsets }
                };
            }
        }

        /// <summary>
        /// Each room or space in the root and linked documents is moved into root coordinates and
        /// matched to a root level, and the method returns true at the first one whose top is above
        /// the next higher root level. Rooms on the top level or with no matching level are never
        /// tested.
        /// </summary>
        public static bool AnyFloorToFloorExceeding(this Document doc)
        {
            // Root levels are sorted ascending, so index plus one is always the next higher level.
            var levels = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Level))
                .OfType<Level>()
                .OrderBy(lev => lev.Elevation)
                .ToList();


            var linkedDocuments = doc.GetLinkedDocuments(true, Transform.Identity);
            foreach (var item in linkedDocuments)
            {
                var roomsFilter = new ElementMulticategoryFilter(new List<BuiltInCategory> { BuiltInCategory.OST_Rooms, BuiltInCategory.OST_MEPSpaces });
                var rooms = new FilteredElementCollector(item.Document)
                    .WhereElementIsNotElementType()
                    .WherePasses(roomsFilter)
                    .ToList();

                var opt = new SpatialElementBoundaryOptions()
                {
                    SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.CoreBoundary,
                    StoreFreeBoundaryFaces = true,
                };

                var calculator = new SpatialElementGeometryCalculator(item.Document, opt);

                foreach (var element in rooms)
                {
                    if (element is not SpatialElement spatial || spatial.Location == null || spatial.Area <= 0) continue; //for not existing or glitched rooms
                    var level = element switch
                    {
                        Room room => room.Level,
                        Space sp => sp.Level,
                        _ => null,
                    };
                    if (level != null)
                    {
                        SpatialElementGeometryResults results;
                        try
                        {
                            results = calculator.CalculateSpatialElementGeometry(spatial);
                        }
                        catch //  Autodesk.Revit.Exceptions.ArgumentNullException: - يعني رومات فارغة تماما انا پاستلک عليهم 
                        {
                            continue;
                        }
                        if (results == null) continue;

                        var roomGeometry = results.GetGeometry();

                        try
                        {
                            // An element whose geometry can't be transformed is skipped.
                            roomGeometry = SolidUtils.CreateTransformed(roomGeometry, item.TransformToRoot);
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        // The Z of Max is taken as the room's top.
                        var highest = roomGeometry.GetBoundingBox().Max;
                        // A linked room's level is matched by its elevation in root coordinates.
                        var levelidx = levels.FindIndex(x => x.Id == level.Id || item.Document != doc && Math.Abs(x.Elevation - item.TransformToRoot.OfPoint(new XYZ(0, 0, level.Elevation)).Z) < 1e-6);

                        // With levels at 0, 10 and 20, a room on the level at 0 whose top reaches
                        // 10.5 is above 10, so the method returns true.
                        if (levelidx != -1 && levelidx < levels.Count - 1)
                        {
                            var levelAbove = levels[levelidx + 1];
                            var levelAboveElevation = levelAbove.Elevation;

                            if (highest.Z > levelAboveElevation)
                                return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
