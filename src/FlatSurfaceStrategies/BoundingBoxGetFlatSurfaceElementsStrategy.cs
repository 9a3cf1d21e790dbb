/*
 * Runs a Revit custom export over a 3D view to find the elements it renders, then makes each one a
 * box mesh from its bounding box in that view. MeshCreator collects the exported meshes keyed by
 * element path, and only those keys are used here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using SelsaVex.Models;

namespace SelsaVex.FlatSurfaceStrategies
{
    internal class BoundingBoxGetFlatSurfaceElementsStrategy : IGetFlatSurfaceElementsStrategy
    {
        public List<FlatSurfaceElement> GetFlatSurfaceElements(View3D view3d, CoveExportType type)
        {
            var doc = view3d.Document;
            MeshCreator customExportContext = new MeshCreator();
            using var customExporter = new CustomExporter(doc, customExportContext);

            // Lets the export carry on past per-element errors so one bad element does not lose
            // the whole set.
            customExporter.ShouldStopOnError = false;
            customExporter.Export(new List<ElementId> { view3d.Id });

            List<FlatSurfaceElement> resultElements = new List<FlatSurfaceElement>();

            // Iterate through the dictionary to create FlatSurfaceElements.
            foreach (var pair in customExportContext.MeshByElementIdPath)
            {
                try
                {
                    var revitElement = pair.Key.GetElement(doc);

                    // For a Columns export, any element outside the structural column category is
                    // skipped.
                    if (type == CoveExportType.Columns && revitElement.Category.Id.IntegerValue is not (int)BuiltInCategory.OST_StructuralColumns)
                        continue;

                    if (revitElement == null || !revitElement.IsValidObject) continue;

                    // Get bounding box of Revit element
                    BoundingBoxXYZ bb = revitElement.get_BoundingBox(view3d);
                    if (bb == null) continue;

                    // Add element and its bounding box as flat surface mesh
                    FlatSurfaceElement flatSurfaceElement = new FlatSurfaceElement();
                    flatSurfaceElement.Attach(revitElement);
                    // The box spans the bounding box Min and Max as given, with an identity
                    // transform.
                    flatSurfaceElement.Mesh.FillFromBounds(bb.Min, bb.Max, Transform.Identity);
                    if (flatSurfaceElement.Mesh.Vertices.Count > 0)
                    {
                        resultElements.Add(flatSurfaceElement);
                    }
                }
                catch (Exception ex)
                {
                    // The error is written to the console and the loop moves on, so a failing
                    // element is just absent from the result.
                    Console.WriteLine(ex);
                }
            }

            return resultElements;
        }
    }
}
