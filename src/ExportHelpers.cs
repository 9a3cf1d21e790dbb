/*
 * Exports geometry from the active Revit document to a remote project service, or gathers it into
 * a table for a caller to use. ExecuteExportCommand asks the user to confirm, checks authorisation
 * and the stored project, and builds one Hashtable payload. The payload holds the north rotation,
 * the requested type's surfaces or rooms, per-direction area totals, every envelope type and a
 * building height the user confirms. It then merges floor chunks, resolves wall and mullion
 * associations and posts the payload through UpdateCove. ExecuteCommandExportAll builds the same
 * kind of table for one type and returns it through an out parameter without posting it.
 * GetElements and GetShaftOpeningTriangle turn a 3D view's elements into shifted flat surfaces,
 * count their triangles and add their areas under keys that GetDirectionString picks from the
 * shared CardinalDirections table; several steps switch the active view along the way.
 */
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;

using Utils = SelsaVex.Utils;
using SelsaVex.Models;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using SelsaVex.FlatSurfaceStrategies;
using Wall = Autodesk.Revit.DB.Wall;
using SelsaVex.Extensions;
using Plane = Autodesk.Revit.DB.Plane;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Selection;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelsaVex
{
    /// <summary>
    /// Static helpers shared by the export commands; the only state they share is the read-only
    /// CardinalDirections table used for area bucketing.
    /// </summary>
    internal class ExportHelpers
    {
        /// <summary>
        /// Eight horizontal compass vectors, keyed by the suffix added to area keys. The diagonals
        /// are not unit length, which does not matter because only angles to them are measured.
        /// Neighbouring entries are 45° apart, and the upper bound in WithinTolerance is strict, so
        /// at most one key can match a normal. The export methods also walk these keys to seed each
        /// direction total with 0.0, so directions that no surface faces still appear in the
        /// payload.
        /// </summary>
        internal static readonly Dictionary<string, XYZ> CardinalDirections = new Dictionary<string, XYZ>()
        {
            { "e", XYZ.BasisX },
            { "ne", new XYZ(1, 1, 0) },
            { "n", XYZ.BasisY },
            { "nw", new XYZ(-1, 1, 0) },
            { "w", -XYZ.BasisX },
            { "sw", new XYZ(-1, -1, 0) },
            { "s", -XYZ.BasisY },
            { "se", new XYZ(1, -1, 0) }
        };

        /// <summary>
        /// Entry point for the commands. It forwards to ExecuteExportCommand, with confirmation and
        /// the result dialog on unless the caller turns them off.
        /// </summary>
        public static Result ExecuteCommand(ExternalCommandData commandData, CoveExportType type, bool askConfirmation = true, bool showResult = true, TriangleCounterUtils triangleCounter = null)
        {
            return ExecuteExportCommand(commandData, type, askConfirmation, showResult, triangleCounter);
        }

        /// <summary>
        /// Runs one full export and posts it. Returns Cancelled when the user declines a dialog or
        /// the server answers 401. Returns Failed when authorisation fails, the project form is
        /// dismissed or the post fails, and Succeeded otherwise. A missing named or combined 3D
        /// view throws instead. The envelope pass after the main branch runs for every type, so
        /// every completed export also carries roofs, floors, windows, exterior walls and building
        /// height.
        /// </summary>
        public static Result ExecuteExportCommand(ExternalCommandData commandData, CoveExportType type, bool askConfirmation, bool showResult, TriangleCounterUtils triangleCounter = null)
        {
            Result result = Result.Succeeded;

            UIApplication uiapp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uiapp.ActiveUIDocument.Document;
            // Stores the document in the shared static Globals.DbDoc before any collection runs.
            Globals.DbDoc = doc;
            UIDocument uidoc = new UIDocument(doc);

            // Holds only the envelope pass's triangle totals. The requested type's own count goes
            // to triangleCounter, and the success dialog reports the two separately.
            TriangleCounterUtils AllTriangles = new TriangleCounterUtils();


            // For rooms the floor-to-floor warning comes before the authorisation check, so
            // declining it returns before authorisation is checked at all.
            if (type.Name.Equals("rooms"))
            {
                if (commandData.Application.ActiveUIDocument.Document.AnyFloorToFloorExceeding())
                {
                    ExportForm f = new ExportForm("There are rooms with upper bound that exceed the upper floor. Do you want to continue with the export?");
                    f.ShowDialog();
                    if (f.DialogResult != DialogResult.OK) return Result.Cancelled;
                }
                
            }
            


            // Only a Failed result stops here. Any other value stays in result until UpdateCove
            // replaces it.
            result = Utils.CheckAuth(false);
            if (result == Result.Failed)
            {
                return result;
            }

            string typeName = type.Name;

            // The envelope export always asks, whatever askConfirmation says; other types ask only
            // when askConfirmation is true.
            if (type == CoveExportType.Envelope)
            {
                string message = "Export the area of all elements visible in the active views Exterior Walls, Roofs, Floors, Windows and Building Height. Are you sure you want to proceed?";
                ExportForm f = new ExportForm(message);
                f.ShowDialog();
                if (f.DialogResult != DialogResult.OK) return Result.Cancelled;
            }
            else if (askConfirmation)
            {
                string message = "Export the area of all elements visible in the active view as " + typeName + " and Envelope 3D views.\n Are you sure you want to proceed?";
                ExportForm f = new ExportForm(message);
                f.ShowDialog();
                if (f.DialogResult != DialogResult.OK) return Result.Cancelled;
            }

            // When no project id is stored, the project form is shown and dismissing it fails the
            // export. UpdateCove reads the stored project id again when it builds the endpoint.
            string project = Utils.GetStoredValue("project_id");
            if (string.IsNullOrEmpty(project))
            {
                ProjectForm pform = new ProjectForm();
                if (pform.ShowDialog() != DialogResult.OK)
                {
                    return Result.Failed;
                }
            }

            // The single payload for the post. Keys are type names, area keys with direction
            // suffixes, rotation_angle and the building height. Hashtable.Add throws on a
            // duplicate key, so every key added with Add must be new.
            Hashtable finalgeomElements = new Hashtable();
            if (triangleCounter == null)
            {
                triangleCounter = new TriangleCounterUtils();
            }
            var projectLocationData = ProjectLocationInformation.FromDocument(doc);
            // convert angle from radians to degrees
            double angleToNorthDegrees = Math.Round(projectLocationData.AngleToNorth * 180 / Math.PI, 1);
            // Example: an AngleToNorth of 0.5 radians becomes 28.6479 degrees and is rounded to
            // 28.6.
            finalgeomElements.Add("rotation_angle", angleToNorthDegrees);

            if (type == CoveExportType.Rooms)
            {
                // Rooms do not currently calculate triangle count and are ignored in this calculation.
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                // Marking the counter as rooms with triangles ignored is what the success dialog
                // checks later to show only the envelope count.
                triangleCounter.SetType(type);
                triangleCounter.IgnoreTriangles();
                // Negating the project position gives a shift that moves that position to the
                // origin; a position of (100, 50, 0) becomes a translation of (-100, -50, 0).
                var translation = projectLocationData.Position.Multiply(-1);
                List<CoveRoom> geomElements = RoomModelHelper.GetDocumentRooms(doc, Transform.CreateTranslation(translation));
                // Rooms are nested in their own table, with an empty windows list, under the type
                // name. The floor merge step later finds this nested table by that name.
                Hashtable roomElements = new Hashtable();
                roomElements.Add("rooms", geomElements);
                roomElements.Add("windows", new List<object>());
                finalgeomElements.Add(type.Name, roomElements);
            }



            else if (type == CoveExportType.Columns)
            {
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                triangleCounter.SetType(type);
                // Columns use the first non-type 3D view whose name contains "combined" and make
                // it active. Without one the export throws instead of falling back to the current
                // view.
                var view3d = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault(x => x is View3D && x.Name.Contains("combined")) as View3D;
                if (view3d == null) throw new Exception("No suitable combined view3D type could be found in the document.");
                commandData.Application.ActiveUIDocument.ActiveView = view3d;

                // Reads the active view back after the switch, so the 3D check tests the view that
                // is actually active.
                var doc3d = doc.ActiveView as View3D;

                if (doc3d == null)
                {
                    TaskDialog.Show("Error", "The cove.tool export only works in 3D views");
                    return Result.Cancelled;
                }
                // Seeds all eight direction totals with 0.0 so each direction key exists even when
                // no surface faces it. GetElements then adds to these keys instead of creating
                // them.
                if (type.ExportArea && type.ExportAreaCardinality)
                {
                    foreach (string key in CardinalDirections.Keys)
                    {
                        XYZ direction = CardinalDirections[key];
                        var directionString = GetDirectionString(direction, type.ExportAreaKey);
                        finalgeomElements.Add(directionString, 0.0);
                    }
                }
                // GetElements adds this type's surfaces and areas to the same table and returns
                // it.
                finalgeomElements = GetElements(doc, type, finalgeomElements, doc3d, triangleCounter);
            }


            else if (type == CoveExportType.ShaftOpening)
            {
                // Shaft openings take the same combined view as columns but gather their geometry
                // through GetShaftOpeningTriangle instead of a surface strategy.
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                triangleCounter.SetType(type);
                var view3d = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault(x => x is View3D && x.Name.Contains("combined")) as View3D;
                if (view3d == null) throw new Exception("No suitable combined view3D type could be found in the document.");
                commandData.Application.ActiveUIDocument.ActiveView = view3d;

                var doc3d = doc.ActiveView as View3D;

                if (doc3d == null)
                {
                    TaskDialog.Show("Error", "The cove.tool export only works in 3D views");
                    return Result.Cancelled;
                }
                if (type.ExportArea && type.ExportAreaCardinality)
                {
                    foreach (string key in CardinalDirections.Keys)
                    {
                        XYZ direction = CardinalDirections[key];
                        var directionString = GetDirectionString(direction, type.ExportAreaKey);
                        finalgeomElements.Add(directionString, 0.0);
                    }
                }
                // The same table comes back with the shaft surfaces and their areas added.
                finalgeomElements = GetShaftOpeningTriangle(doc, type, finalgeomElements, doc3d, triangleCounter);

            }

            //Envelopes should't import and export
            else if (type != CoveExportType.Envelope)
            {
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                triangleCounter.SetType(type);
                // Other types look for a view named "3D - velvono <description>". If it is
                // missing, the current active view is used, provided it is 3D.
                var view3d = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault(x => x is View3D && x.Name.Equals($"3D - velvono {type.Description.ToLower()}")) as View3D;


                // Setting ActiveView changes the view shown in the Revit window, and it stays
                // changed after the export ends.
                if (view3d != null)
                {
                    commandData.Application.ActiveUIDocument.ActiveView = view3d;
                }


                var doc3d = doc.ActiveView as View3D;

                if (doc3d == null)
                {
                    TaskDialog.Show("Error", "The cove.tool export only works in 3D views");
                    return Result.Cancelled;
                }
                if (type.ExportArea && type.ExportAreaCardinality)
                {
                    foreach (string key in CardinalDirections.Keys)
                    {
                        XYZ direction = CardinalDirections[key];
                        var directionString = GetDirectionString(direction, type.ExportAreaKey);
                        finalgeomElements.Add(directionString, 0.0);
                    }
                }
                finalgeomElements = GetElements(doc, type, finalgeomElements, doc3d, triangleCounter);
            }

            // The envelope pass runs after the branch above for every export type, rooms included.
            List<CoveExportType> exportOptions = new List<CoveExportType>() { CoveExportType.Roofs, CoveExportType.Floors, CoveExportType.Windows, CoveExportType.ExteriorWalls, CoveExportType.BuildingHeight };


            // Every envelope item's GetElements call adds to this shared table. Its full content
            // is copied into finalgeomElements after every item, so the last copy leaves the final
            // totals there.
            Hashtable allEnvelopeView = new Hashtable();
            foreach (var item in exportOptions)
            {

                // Each envelope type gets a fresh counter, so ReportLastViewTriangleCount gives
                // that view's count alone before it is summed into AllTriangles.
                TriangleCounterUtils envelopeTriangleCounter = new TriangleCounterUtils();
                envelopeTriangleCounter.SetType(item);
                // Building height is not measured from geometry. The highest level's elevation is
                // offered to the user, who can edit it.
                if (item == CoveExportType.BuildingHeight)
                {
                    envelopeTriangleCounter.IgnoreTriangles();

                    FilteredElementCollector collector = new FilteredElementCollector(doc);

                    // Levels are sorted by elevation so Last is the top level; a document with no
                    // levels makes Last throw.
                    List<Level> levels = collector.OfClass(typeof(Level)).OfType<Level>().OrderBy(lev => lev.Elevation).ToList();

                    double lastElevation = levels.Last().Elevation;
                    var units = doc.GetUnits();
                    bool transformToMeters = false;
                    double displayBuildingHeight = lastElevation;
                    var unitName = "feet";


                    // Revit keeps lengths internally in feet. When the project displays a metric
                    // length unit, the height is shown in meters instead.
                    var unitType = units.GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
                    if (unitType == UnitTypeId.Millimeters || unitType == UnitTypeId.Centimeters || unitType == UnitTypeId.Decimeters ||
                        unitType == UnitTypeId.Meters || unitType == UnitTypeId.MetersCentimeters)
                    {
                        transformToMeters = true;
                        displayBuildingHeight = UnitUtils.ConvertFromInternalUnits(lastElevation, UnitTypeId.Meters);
                        unitName = "meters";

                    }

                    var bheight = new ExportHeightForm(displayBuildingHeight, unitName);

                    bheight.ShowDialog();

                    if (bheight.DialogResult != DialogResult.OK)
                    {
                        return Result.Cancelled;
                    }
                    // A value entered in meters is converted back to internal feet. Example: a top
                    // level at 30 ft is shown as 9.144 m, and entering 10 stores about 32.81 ft.
                    lastElevation = transformToMeters ? UnitUtils.ConvertToInternalUnits(bheight.BuildingHeight, UnitTypeId.Meters) : bheight.BuildingHeight;

                    // Added with Add under the height type's name, so that key must not already be
                    // in the payload.
                    finalgeomElements.Add(item.Name, lastElevation);
                }
                else
                {
                    // Each envelope type needs its own view, named "3D - velvono" plus its
                    // lower-cased description. Unlike the main branch, there is no fallback to the
                    // active view.
                    var view3d = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault(x => x is View3D && x.Name.Equals($"3D - velvono {item.Description.ToLower()}")) as View3D;

                    if (view3d == null) throw new Exception("No suitable combined view3D type could be found in the document.");
                    commandData.Application.ActiveUIDocument.ActiveView = view3d;

                    if (item.ExportArea && item.ExportAreaCardinality)
                    {
                        foreach (string key in CardinalDirections.Keys)
                        {
                            XYZ direction = CardinalDirections[key];
                            var directionString = GetDirectionString(direction, item.ExportAreaKey);
                            // Uses the indexer instead of Add, so seeding does not throw when the
                            // main branch has already added the same direction keys.
                            finalgeomElements[directionString] = 0.0;
                        }
                    }
                    allEnvelopeView = GetElements(doc, item, allEnvelopeView, view3d, envelopeTriangleCounter);
                    // Adds only this view's count, so after the loop AllTriangles holds the total
                    // over the four view-based envelope types.
                    AllTriangles.AddTriangles(envelopeTriangleCounter.ReportLastViewTriangleCount());

                    foreach (DictionaryEntry entry in allEnvelopeView)
                    {
                        // Copies with the indexer, so any key the main branch also wrote, such as
                        // the same type's surface list, ends up with the envelope value.
                        finalgeomElements[entry.Key] = entry.Value;
                    }
                }
            }



            if (finalgeomElements.Count > 0)
            {
                // Floor chunks are merged and checked only for rooms or floors exports. The user
                // can cancel at either check. The rooms export keeps its rooms in a table of its own.
                if (type.Name.Equals("rooms") || type.Name.Equals("floors"))
                {
                    // For rooms the lookup finds the nested room table. For floors the value under
                    // the name is a surface list or missing, so the cast gives null and the whole
                    // payload is passed instead.
                    CoveFloorAndRoom onlyMerged = new CoveFloorAndRoom(finalgeomElements[type.Name] as Hashtable ?? finalgeomElements);
                    onlyMerged.MergeFloorChunksToSingleMesh();
                    bool canContinue = onlyMerged.CheckIfAnyMergedFloors();
                    // A false from either check returns before associations are solved or anything
                    // is posted.
                    if (!canContinue)
                    {
                        return Result.Cancelled;
                    }



                    bool continueexport = onlyMerged.CheckIfAnyWithoutRooms();
                    if (!continueexport)
                    {
                        return Result.Cancelled;
                    }

                }

                // Associations are solved on the finished payload just before posting, so they see
                // every type and envelope entry gathered above.
                CoveAssociations.SolveWallAssociations(commandData.Application.ActiveUIDocument.Document, finalgeomElements);
                CoveAssociations.SolveMullionsAndPanels(commandData.Application.ActiveUIDocument.Document, finalgeomElements);
                // UpdateCove's result replaces the authorisation result and drives the dialogs and
                // the re-authorisation step below.
                result = UpdateCove(finalgeomElements);
            }

            if (showResult)
            {
                if (result != Result.Succeeded)
                {
                    TaskDialog.Show("Error", $"Failed to export {typeName} to cove.tool.");
                }
                else
                {

                    // When the counter reports the main type's triangles as ignored, as set for
                    // rooms, only the envelope total is shown.
                    if (triangleCounter.LastTrianglesIgnored(type) != false)
                    {
                        // Capitalises the first letter of the type name, so "rooms" is shown as
                        // "Rooms".
                        TaskDialog.Show("Success", $"{char.ToUpper(typeName[0]) + typeName.Substring(1)} successfully exported with {AllTriangles.ReportTotalTriangleCount().ToString()} triangles.");
                    }
                    else
                    {
                        // An envelope export has no separate main-type count, so only the envelope
                        // total is reported.
                        if (typeName.ToLower().Equals("envelope"))
                        {
                            TaskDialog.Show("Success", $"{typeName} successfully exported with {AllTriangles.ReportTotalTriangleCount().ToString()} triangles.");
                        }
                        else
                        {
                            TaskDialog.Show("Success", $"{char.ToUpper(typeName[0]) + typeName.Substring(1)} successfully exported with {triangleCounter.ReportTotalTriangleCount().ToString()} triangles. \n" +
                                $"Envelope successfully exported with {AllTriangles.ReportTotalTriangleCount().ToString()} triangles.");
                        }
                    }


                }
            }

            // Every user cancellation above has already returned, so a Cancelled here comes from
            // UpdateCove, which returns it for a 401 status.
            if (result == Result.Cancelled)
            {
                // Log Out the user is it has cancelled because of needing to re-auth
                Utils.CheckAuth(true);
            }
            return result;
        }

        /// <summary>
        /// Gathers the payload for one type without posting it and returns it through hashtable.
        /// Every early return assigns an empty table, because an out parameter must be set on each
        /// path. Unlike ExecuteExportCommand, there is no envelope pass for other types, and rooms
        /// are stored as a plain list instead of a nested table. Confirmation is asked inside each
        /// branch.
        /// </summary>
        public static Result ExecuteCommandExportAll(out Hashtable hashtable, ExternalCommandData commandData, CoveExportType type, bool askConfirmation, bool showResult, TriangleCounterUtils triangleCounter = null)
        {
            Result result = Result.Succeeded;

            UIApplication uiapp = commandData.Application;
            Document doc = uiapp.ActiveUIDocument.Document;
            Globals.DbDoc = doc;

            // A Failed authorisation returns an empty table. Any other result is kept and returned
            // along with the data.
            result = Utils.CheckAuth(false);
            if (result == Result.Failed)
            {
                hashtable = new Hashtable();
                return result;
            }

            string typeName = type.Name;

            string project = Utils.GetStoredValue("project_id");
            if (string.IsNullOrEmpty(project))
            {
                ProjectForm pform = new ProjectForm();
                if (pform.ShowDialog() != DialogResult.OK)
                {
                    hashtable = new Hashtable();
                    return Result.Failed;
                }
            }

            Hashtable finalgeomElements = new Hashtable();
            if (triangleCounter == null)
            {
                triangleCounter = new TriangleCounterUtils();
            }
            var projectLocationData = ProjectLocationInformation.FromDocument(doc);
            // convert angle from radians to degrees
            double angleToNorthDegrees = Math.Round(projectLocationData.AngleToNorth * 180 / Math.PI, 1);
            finalgeomElements.Add("rotation_angle", angleToNorthDegrees);

            if (type == CoveExportType.Rooms)
            {
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                triangleCounter.SetType(type);
                triangleCounter.IgnoreTriangles();

                // Rooms ask before collecting; declining returns an empty table and Cancelled.
                if (askConfirmation)
                {
                    string message = "Export the area of all rooms in the active document as rooms. Are you sure you want to proceed?";
                    ExportForm f = new ExportForm(message);
                    f.ShowDialog();
                    if (f.DialogResult != DialogResult.OK)
                    {
                        hashtable = new Hashtable();
                        return Result.Cancelled;
                    }
                }

                var translation = projectLocationData.Position.Multiply(-1);
                List<CoveRoom> rooms = RoomModelHelper.GetDocumentRooms(doc, Transform.CreateTranslation(translation));
                // Rooms go in directly under the type name as a list, with no windows entry.
                finalgeomElements.Add(type.Name, rooms);
            }
            else if (type == CoveExportType.Columns)
            {
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                triangleCounter.SetType(type);
                var view3d = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault(x => x is View3D && x.Name.Contains("combined")) as View3D;
                if (view3d == null) throw new Exception("No suitable combined view3D type could be found in the document.");
                commandData.Application.ActiveUIDocument.ActiveView = view3d;

                var doc3d = doc.ActiveView as View3D;

                if (doc3d == null)
                {
                    TaskDialog.Show("Error", "The cove.tool export only works in 3D views");
                    hashtable = new Hashtable();
                    return Result.Cancelled;
                }
                // Here the confirmation comes after the combined view has been found and
                // activated, so declining still leaves that view active.
                if (askConfirmation)
                {
                    string message = "Export the area of all elements visible in the active view as " + typeName + ". Are you sure you want to proceed?";
                    ExportForm f = new ExportForm(message);
                    f.ShowDialog();
                    if (f.DialogResult != DialogResult.OK)
                    {
                        hashtable = new Hashtable();
                        return Result.Cancelled;
                    }
                }
                if (type.ExportArea && type.ExportAreaCardinality)
                {
                    foreach (string key in CardinalDirections.Keys)
                    {
                        XYZ direction = CardinalDirections[key];
                        var directionString = GetDirectionString(direction, type.ExportAreaKey);
                        finalgeomElements.Add(directionString, 0.0);
                    }
                }
                finalgeomElements = GetElements(doc, type, finalgeomElements, doc3d, triangleCounter);
            }
            else if (type == CoveExportType.ShaftOpening)
            {
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                triangleCounter.SetType(type);
                var view3d = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault(x => x is View3D && x.Name.Contains("combined")) as View3D;
                if (view3d == null) throw new Exception("No suitable combined view3D type could be found in the document.");
                commandData.Application.ActiveUIDocument.ActiveView = view3d;

                var doc3d = doc.ActiveView as View3D;

                if (doc3d == null)
                {
                    TaskDialog.Show("Error", "The cove.tool export only works in 3D views");
                    hashtable = new Hashtable();
                    return Result.Cancelled;
                }
                if (askConfirmation)
                {
                    string message = "Export the area of all elements visible in the active view as " + typeName + ". Are you sure you want to proceed?";
                    ExportForm f = new ExportForm(message);
                    f.ShowDialog();
                    if (f.DialogResult != DialogResult.OK)
                    {
                        hashtable = new Hashtable();
                        return Result.Cancelled;
                    }
                }
                if (type.ExportArea && type.ExportAreaCardinality)
                {
                    foreach (string key in CardinalDirections.Keys)
                    {
                        XYZ direction = CardinalDirections[key];
                        var directionString = GetDirectionString(direction, type.ExportAreaKey);
                        finalgeomElements.Add(directionString, 0.0);
                    }
                }
                finalgeomElements = GetShaftOpeningTriangle(doc, type, finalgeomElements, doc3d, triangleCounter);
            }
            else if (type == CoveExportType.Envelope)
            {
                // Walks the same five types as the envelope pass in ExecuteExportCommand. The
                // caller's counter is set to the envelope type and receives every view's count.
                List<CoveExportType> exportOptions = new List<CoveExportType>() { CoveExportType.Roofs, CoveExportType.Floors, CoveExportType.Windows, CoveExportType.ExteriorWalls, CoveExportType.BuildingHeight };
                Hashtable allEnvelopeView = new Hashtable();
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                triangleCounter.SetType(type);

                foreach (var item in exportOptions)
                {
                    TriangleCounterUtils envelopeTriangleCounter = new TriangleCounterUtils();
                    envelopeTriangleCounter.SetType(item);
                    if (item == CoveExportType.BuildingHeight)
                    {
                        envelopeTriangleCounter.IgnoreTriangles();

                        FilteredElementCollector collector = new FilteredElementCollector(doc);

                        List<Level> levels = collector.OfClass(typeof(Level)).OfType<Level>().OrderBy(lev => lev.Elevation).ToList();

                        double lastElevation = levels.Last().Elevation;
                        var units = doc.GetUnits();
                        bool transformToMeters = false;
                        double displayBuildingHeight = lastElevation;
                        var unitName = "feet";

                        var unitType = units.GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
                        if (unitType == UnitTypeId.Millimeters || unitType == UnitTypeId.Centimeters || unitType == UnitTypeId.Decimeters ||
                            unitType == UnitTypeId.Meters || unitType == UnitTypeId.MetersCentimeters)
                        {
                            transformToMeters = true;
                            displayBuildingHeight = UnitUtils.ConvertFromInternalUnits(lastElevation, UnitTypeId.Meters);
                            unitName = "meters";
                        }

                        var bheight = new ExportHeightForm(displayBuildingHeight, unitName);

                        bheight.ShowDialog();

                        if (bheight.DialogResult != DialogResult.OK)
                        {
                            hashtable = new Hashtable();
                            return Result.Cancelled;
                        }
                        lastElevation = transformToMeters ? UnitUtils.ConvertToInternalUnits(bheight.BuildingHeight, UnitTypeId.Meters) : bheight.BuildingHeight;

                        finalgeomElements.Add(item.Name, lastElevation);
                    }
                    else
                    {
                        var view3d = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault(x => x is View3D && x.Name.Equals($"3D - velvono {item.Description.ToLower()}")) as View3D;

                        if (view3d == null) throw new Exception("No suitable combined view3D type could be found in the document.");
                        commandData.Application.ActiveUIDocument.ActiveView = view3d;

                        // With askConfirmation set, the question is asked again for each of the
                        // four view-based types. Declining any one of them discards everything
                        // gathered so far.
                        if (askConfirmation)
                        {
                            string message = "Export the area of all elements visible in the active view as " + typeName + ". Are you sure you want to proceed?";
                            ExportForm f = new ExportForm(message);
                            f.ShowDialog();
                            if (f.DialogResult != DialogResult.OK)
                            {
                                hashtable = new Hashtable();
                                return Result.Cancelled;
                            }
                        }
                        if (item.ExportArea && item.ExportAreaCardinality)
                        {
                            foreach (string key in CardinalDirections.Keys)
                            {
                                XYZ direction = CardinalDirections[key];
                                var directionString = GetDirectionString(direction, item.ExportAreaKey);
                                finalgeomElements.Add(directionString, 0.0);
                            }
                        }
                        allEnvelopeView = GetElements(doc, item, allEnvelopeView, view3d, envelopeTriangleCounter);
                        // Each view's count goes into the caller's counter, so its total covers
                        // the whole envelope.
                        triangleCounter.AddTriangles(envelopeTriangleCounter.ReportLastViewTriangleCount());

                        foreach (DictionaryEntry entry in allEnvelopeView)
                        {
                            finalgeomElements[entry.Key] = entry.Value;
                        }
                    }
                }
            }
            else
            {
                if (triangleCounter == null)
                {
                    triangleCounter = new TriangleCounterUtils();
                }
                triangleCounter.SetType(type);

                // Other types use whatever view is active, without looking for a named view.
                var doc3d = doc.ActiveView as View3D;

                if (doc3d == null)
                {
                    TaskDialog.Show("Error", "The cove.tool export only works in 3D views");
                    hashtable = new Hashtable();
                    return Result.Cancelled;
                }
                if (askConfirmation)
                {
                    string message = "Export the area of all elements visible in the active view as " + typeName + ". Are you sure you want to proceed?";
                    ExportForm f = new ExportForm(message);
                    f.ShowDialog();
                    if (f.DialogResult != DialogResult.OK)
                    {
                        hashtable = new Hashtable();
                        return Result.Cancelled;
                    }
                }
                if (type.ExportArea && type.ExportAreaCardinality)
                {
                    foreach (string key in CardinalDirections.Keys)
                    {
                        XYZ direction = CardinalDirections[key];
                        var directionString = GetDirectionString(direction, type.ExportAreaKey);
                        finalgeomElements.Add(directionString, 0.0);
                    }
                }
                finalgeomElements = GetElements(doc, type, finalgeomElements, doc3d, triangleCounter);
            }

            // Returns the filled table, with result still holding the authorisation outcome.
            hashtable = finalgeomElements;
            return result;
        }



        /// <summary>
        /// Asks for confirmation when requested and returns an empty list if the user declines;
        /// otherwise returns whatever StairsHelper reports for the document. The helper is built
        /// before the question, so it is created even when the user declines.
        /// </summary>
        private static IEnumerable<CoveStairs> ProcessExportStairs(bool askConfirmation, Document doc)
        {
            var confirmationMessage = "Export the information of the stairs that are in the active document.Are you sure you want to proceed ? ";

            StairsHelper stairsHelper = new StairsHelper(doc);

            var listOfStair = new List<CoveStairs>();

            if (askConfirmation)
            {
                ExportForm f = new ExportForm(confirmationMessage);
                f.ShowDialog();
                if (f.DialogResult != DialogResult.OK)
                {
                    return listOfStair;
                }
            }

            return stairsHelper.GetStairsInfo();


        }
        
        /// <summary>
        /// Collects the shaft openings visible in the view and triangulates every face of each
        /// solid into one mesh per element. It shifts the surfaces so the project position becomes
        /// the origin, adds their triangle total to the counter, and adds the list and its areas to
        /// geomElements, which it returns.
        /// </summary>
        protected static Hashtable GetShaftOpeningTriangle(Document doc, CoveExportType type, Hashtable geomElements, View3D view3d, TriangleCounterUtils triangleCounter)
        {
            FilteredElementCollector col = new FilteredElementCollector(doc, view3d.Id).OfCategoryId(new ElementId(BuiltInCategory.OST_ShaftOpening));

            var elems = col.WhereElementIsNotElementType()
                           .ToList();

            List<FlatSurfaceElement> geomSurfaces = new List<FlatSurfaceElement>();
            // One path is built from all the element ids and gives a single transform that is
            // applied to every face. If GetLinkTransform throws, a zero translation is used
            // instead.
            var idPath = new LinkedElementIdPath(elems.Select(x => x.Id).ToList());


            Transform t = null;
            try
            {
                t = idPath.GetLinkTransform(doc);
            }
            catch (Exception)
            {
                t = Transform.CreateTranslation(new XYZ(0, 0, 0));
            }

            long tris = 0;
            foreach (Element elem in elems)
            {
                var geomElement = new FlatSurfaceElement();
                geomElement.Attach(elem);
                var triMesh = new TriangleMesh();

                var opt = new Options();
                // IncludeNonVisibleObjects makes get_Geometry also return geometry that is not
                // visible in the view.
                opt.IncludeNonVisibleObjects = true;
                GeometryElement geoElem = elem.get_Geometry(opt);
                foreach (GeometryObject geomObj in geoElem)
                {
                    // Only solids contribute faces; any other geometry object is skipped.
                    Solid geomSolid = geomObj as Solid;
                    if (null != geomSolid)
                    {
                        FaceArray faces = geomSolid.Faces;
                        foreach (Face face in faces)
                        {
                            var faceMesh = face.Triangulate();

                            triMesh.FillFromMesh(faceMesh, t, false);
                        }
                    }
                }
                // Triangles are summed over all elements and reported to the counter once, after
                // the loop.
                tris += triMesh.Triangles.Count;
                geomElement.Mesh = triMesh;
                geomSurfaces.Add(geomElement);
            }
            var projectLocationData = ProjectLocationInformation.FromDocument(doc);

            var translation = projectLocationData.Position.Multiply(-1);
            
            geomSurfaces.ForEach(e => { e.Translate(translation); });

            triangleCounter.AddTriangles(tris);
            // Added with Add under type.ToString(), so that key must not already be present.
            geomElements.Add(type.ToString(), geomSurfaces);

            if (type.ExportArea)
            {
                var exportAreaKey = type.ExportAreaKey;
                // Same area bucketing as GetElements: each surface's area is added to its key, and
                // a key that is not yet present is created.
                foreach (FlatSurfaceElement e in geomSurfaces)
                {
                    var direction = e.Normal;
                    // A surface with a zero-length normal adds no area but stays in the list and
                    // in the triangle count.
                    if (direction.IsZeroLength()) continue;
                    if (type.ExportAreaCardinality)
                    {
                        // OfVector applies only the rotation part of the transform, so the normal
                        // is turned into the project frame before it is bucketed.
                        direction = projectLocationData.AsTransform().OfVector(direction);
                        exportAreaKey = GetDirectionString(direction, type.ExportAreaKey);
                    }
                    var area = e.Area;
                    if (geomElements.ContainsKey(exportAreaKey))
                    {
                        geomElements[exportAreaKey] = Convert.ToDouble(geomElements[exportAreaKey]) + area;
                    }
                    else
                    {
                        geomElements.Add(exportAreaKey, area);
                    }
                }
            }
            return geomElements;
        }

        /// <summary>
        /// Asks the type's surface strategy for flat surfaces in the view and shifts them by the
        /// negated project position. It counts their triangles into triangleCounter, stores the
        /// list under the type name and, when the type exports area, adds each surface's area to a
        /// total. Without a strategy the table comes back unchanged and nothing is counted.
        /// </summary>
        protected static Hashtable GetElements(Document doc, CoveExportType type, Hashtable geomElements, View3D view3d, TriangleCounterUtils triangleCounter)
        {
            IGetFlatSurfaceElementsStrategy strategy = type.SurfaceExportStrategy;
            if (strategy == null) return geomElements;
            var geomSurfaces = strategy.GetFlatSurfaceElements(view3d, type);
            var projectLocationData = ProjectLocationInformation.FromDocument(doc);

            var translation = projectLocationData.Position.Multiply(-1);
            // setting translation for origin
            geomSurfaces.ForEach(e => { e.Translate(translation); });

            long totalTriangles = 0;
            foreach (var single in geomSurfaces)
            {
                totalTriangles += single.Mesh.Triangles.Count;
            }

            triangleCounter.AddTriangles(totalTriangles);

            // "exterior Doors" is stored under "doors"; every other type uses its ToString text as
            // the key.
            if (type.ToString().Equals("exterior Doors"))
            {
                geomElements.Add("doors", geomSurfaces);
            }
            else
            {
                geomElements.Add(type.ToString(), geomSurfaces);
            }

            if (type.ExportArea)
            {
                // Without cardinality every area adds to ExportAreaKey itself; with it, each area
                // goes to that key plus a direction suffix.
                var exportAreaKey = type.ExportAreaKey;
                foreach (FlatSurfaceElement e in geomSurfaces)
                {
                    var direction = e.Normal;
                    if (direction.IsZeroLength()) continue;
                    if (type.ExportAreaCardinality)
                    {
                        direction = projectLocationData.AsTransform().OfVector(direction);
                        exportAreaKey = GetDirectionString(direction, type.ExportAreaKey);
                    }
                    var area = e.Area;
                    if (geomElements.ContainsKey(exportAreaKey))
                    {
                        // Example: with area key A and seeded totals, east-facing faces of 10 and
                        // 5 give A_e = 15. A normal that matches no direction goes under UNKNOWN,
                        // with no prefix.
                        geomElements[exportAreaKey] = Convert.ToDouble(geomElements[exportAreaKey]) + area;
                    }
                    else
                    {
                        geomElements.Add(exportAreaKey, area);
                    }
                }
            }
            return geomElements;
        }

        /// <summary>
        /// Returns areaKey, an underscore and the compass key that is within tolerance of
        /// direction, or UNKNOWN when none is. A vertical normal such as (0,0,1) is 90° from every
        /// entry, so it comes back as UNKNOWN. Example: (0.9, 0.1, 0) is about 6.3° from east and
        /// gives areaKey_e.
        /// </summary>
        protected static string GetDirectionString(XYZ direction, string areaKey)
        {
            string output = "UNKNOWN";
            foreach (string key in CardinalDirections.Keys)
            {
                XYZ cardinalDirection = CardinalDirections[key];
                bool isWithinTolerance = WithinTolerance(direction, cardinalDirection);
                if (isWithinTolerance)
                {
                    return areaKey + "_" + key;
                }
            }
            return output;
        }

        /// <summary>
        /// Tests whether direction lies within 22.5° of one compass vector. AngleTo returns an
        /// angle between 0 and π, so only the strict upper bound decides.
        /// </summary>
        protected static bool WithinTolerance(XYZ direction, XYZ cardinalDirection)
        {
            // tolerance is currently pi / 8 (22.5 degrees)
            double tolerance = Math.PI / 8;
            var angle = direction.AngleTo(cardinalDirection);
            // A direction exactly 22.5° from east is also 22.5° from northeast, and it matches
            // neither because the bound is strict.
            if (angle >= -tolerance && angle < tolerance)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Posts the payload to the stored project's geometry endpoint and adds a lower-cased
        /// building_type query value when one is stored. For project p1 and building type Office
        /// the endpoint is projects/p1/geometry?building_type=office.
        /// </summary>
        public static Result UpdateCove(Hashtable data)
        {
            string endpoint = string.Empty;

            string project = Utils.GetStoredValue("project_id");
            string building_type = Utils.GetStoredValue("building_type");

            if (string.IsNullOrEmpty(building_type))
            {
                endpoint = $"projects/{project}/geometry";
            }
            else
            {
                endpoint = $"projects/{project}/geometry?building_type={building_type.ToLower()}";
            }

            var response = Utils.PostRequest(endpoint, data, true);


            // A response without an error entry counts as success. A 401 status becomes Cancelled,
            // which makes ExecuteExportCommand call CheckAuth(true). Anything else is Failed.
            if (response["error"] == null)
            {
                return Result.Succeeded;
            }

            if (response["statusCode"] == 401)
            {
                return Result.Cancelled;
            }

            return Result.Failed;
        }


    }

}
