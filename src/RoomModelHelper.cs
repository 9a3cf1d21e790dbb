/*
 * Collects rooms and MEP spaces from the documents returned by GetLinkedDocuments, including the
 * root, and turns each into a CoveRoom holding its volume, area, perimeter, level, name, number, a
 * centroid and one triangulated face per boundary subface. Geometry comes from a spatial element
 * geometry calculator measured at finish boundaries. The centroid and the face meshes are both
 * moved by the caller's transformation combined with the document's transform to root. Faces that
 * arise from a bounding element are attached to that element. When building a room throws, its
 * name and level are gathered and shown together in one dialog after all documents are read.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using SelsaVex.Extensions;
using SelsaVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaVex
{
    internal static class RoomModelHelper
    {
        /// <summary>
        /// Returns an empty list when no document holds a placed room or space with positive area.
        /// Passing Transform.Identity leaves the results in root coordinates.
        /// </summary>
        internal static List<CoveRoom> GetDocumentRooms(Document rootDocument, Transform transformation)
        {
            var export = new List<CoveRoom>();

            var documents = rootDocument.GetLinkedDocuments(includeRoot: true, Transform.Identity);

            // Gets one line for each room whose export threw; it stays empty when none did, and
            // that is what keeps the dialog at the end from showing.
            string errors = string.Empty;
            foreach (var document in documents)
            {
                var roomsFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>
                                     {
                                         BuiltInCategory.OST_Rooms,
                                         BuiltInCategory.OST_MEPSpaces
                                     });

                var rooms = new FilteredElementCollector(document.Document)
                      .WhereElementIsNotElementType()
                      .WherePasses(roomsFilter)
                      .ToList();

                var boundaryOptions = new SpatialElementBoundaryOptions
                {
                    SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
                    StoreFreeBoundaryFaces = true
                };
                // The calculator is built on the rooms' own document, which may be a linked one.
                var calculator = new SpatialElementGeometryCalculator(document.Document, boundaryOptions);
                foreach (var room in rooms)
                {
                    try
                    {
                        var spatialElement = room as SpatialElement;

                        // Rooms with no Location or with zero area are skipped before any geometry
                        // is calculated, and they are not reported as errors.
                        if (spatialElement == null) continue;
                        if (spatialElement.Location == null) continue;
                        if (spatialElement.Area <= 0) continue;

                        var mechanicalSpace = room as Space;
                        var arDocumentRoom = room as Autodesk.Revit.DB.Architecture.Room;

                        // Only rooms and spaces go on, so exactly one of the two casts is non-null
                        // when Volume and UnboundedHeight are read below.
                        if (arDocumentRoom == null && mechanicalSpace == null) continue;
                        SpatialElementGeometryResults results;
                        // A failure to calculate geometry skips the room silently, so the room is
                        // not added to the error list.
                        try
                        {
                            results = calculator.CalculateSpatialElementGeometry(spatialElement);
                        }
                        catch
                        {
                            continue;
                        }

                        if (results == null) continue;

                        // A trailing space plus the number is stripped from the name: "Office 101"
                        // with number 101 becomes "Office", while "Office" with number 101 stays
                        // unchanged.
                        var coveRoom = new CoveRoom
                        {
                            Volume = mechanicalSpace != null ? mechanicalSpace.Volume : arDocumentRoom.Volume,
                            Area = spatialElement.Area,
                            Perimeter = spatialElement.Perimeter,
                            DerrivingElementUniqueId = room.UniqueId,
                            LevelId = room.LevelId.IntegerValue,
                            Number = spatialElement.Number,
                            Name = room.Name.EndsWith(" " + spatialElement.Number) ? room.Name.Substring(0, room.Name.Length - spatialElement.Number.Length - 1) : room.Name,
                            TypeName = room.GetType().Name,
                            UnboundedHeight = mechanicalSpace != null ? mechanicalSpace.UnboundedHeight : arDocumentRoom.UnboundedHeight
                        };

                        Solid geometry = results.GetGeometry();

                        // The solid is moved into root coordinates and by the caller's
                        // transformation before the centroid is taken, as the face meshes are, so
                        // centers from linked documents line up with the host.
                        geometry = SolidUtils.CreateTransformed(geometry, transformation.Multiply(document.TransformToRoot));

                        // The centroid is taken from the transformed solid, so Center is in the
                        // same coordinates as the face meshes.
                        coveRoom.Center = geometry.ComputeCentroid();

                        // Boundary information is known only for the calculator's own faces, not
                        // for those of the moved copy.
                        var faceArray = results.GetGeometry().Faces;

                        // Each subface becomes its own FlatSurfaceElement, so a face shared by
                        // several bounding elements gives several entries.
                        foreach (Face face in faceArray)
                        {
                            IList<SpatialElementBoundarySubface> subFaces = results.GetBoundaryFaceInfo(face);

                            foreach (SpatialElementBoundarySubface subFaceInfo in subFaces)
                            {
                                var subFace = subFaceInfo.GetSubface();

                                FlatSurfaceElement flatEl = new FlatSurfaceElement();
                                var mesh = subFace.Triangulate();
                                flatEl.Mesh.FillFromMesh(mesh, transformation.Multiply(document.TransformToRoot), false);
                                // The face is added before the bounding-element checks, so free
                                // faces and faces whose element is not found are still exported,
                                // only without an attached element.
                                coveRoom.Faces.Add(flatEl);

                                if (!subFaceInfo.SubfaceArisesFromElementFace) continue;


                                LinkElementId linkedElementFace = subFaceInfo.SpatialBoundaryElement;

                                var boundingElementId = linkedElementFace.HostElementId;

                                if (boundingElementId == null || boundingElementId == ElementId.InvalidElementId) continue;

                                // The id is resolved in the room's own document, which is the
                                // document the calculator ran on.
                                var boundingElement = room.Document.GetElement(boundingElementId);

                                if (boundingElement == null) continue;

                                flatEl.Attach(boundingElement);
                            }
                        }
                        // This line is reached only if every face was processed without throwing,
                        // so a room that fails partway is left out entirely.
                        export.Add(coveRoom);
                    }
                    catch (Exception)
                    {
                        // The level is looked up in the room's own document, which may be a linked one.
                        errors += "\r\nRoom or Space Name : " + room.Name + " , Level : " + room.Document.GetElement(room.LevelId)?.Name;
                    }
                }
            }
            // The dialog is shown once for all documents and only if some room threw; the rooms
            // that succeeded are still returned.
            if (errors != string.Empty) TaskDialog.Show("Room Export Error: Troubleshooting the Glitch", errors);

            return export;
        }
    }
}
