/*
 * Cuts shaft openings out of a mesh. The mesh is turned into solids, every shaft solid is
 * subtracted from each of them, and the faces of each result are triangulated back into meshes.
 * The shaft solids are cached in a static list. Once the list is filled, later calls return it
 * whatever document is passed, so ClearMeshes must run before working with another document or
 * changed shafts.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace SelsaVex.Models;
public class ShaftMeshExtractor {
	private static List<Solid> ShaftMeshes = new();

	public static void ClearMeshes() {
		ShaftMeshes.Clear();
	}
	private static List<Solid> GetAllShaftSolids(Document doc) {
		// If the model has no shaft solids, the list stays empty and the collector runs again on
		// every call.
		if (ShaftMeshes.Count > 0)
			return ShaftMeshes;

		var collector = new FilteredElementCollector(doc);
		var shafts = collector
			.OfCategory(BuiltInCategory.OST_ShaftOpening)
			.WhereElementIsNotElementType()
			.ToElements();

		var options = new Options() {
			ComputeReferences = true,
			IncludeNonVisibleObjects = false,
			DetailLevel = ViewDetailLevel.Fine
		};
		foreach (var element in shafts) {
			var mesh = new TriangleMesh();
			var geo = element.get_Geometry(new Options());
			var detailedGeo = element.get_Geometry(
				new Options() {
					IncludeNonVisibleObjects = true,
				}
			);
			// Only Solid objects directly in the geometry are kept, taken with non-visible objects
			// included.
			var solids = detailedGeo.OfType<Solid>().ToList();
			foreach (var solid in solids) {
				ShaftMeshes.Add(solid);
			}
		}
		return ShaftMeshes;
	}

	private static List<Solid> ConvertMeshToSolid(Mesh mesh) {
		TessellatedShapeBuilder tessellatedShapeBuilder = new TessellatedShapeBuilder();
		// Builds one face per triangle into a single face set.
		tessellatedShapeBuilder.OpenConnectedFaceSet(false);

		for (int i = 0; i < mesh.NumTriangles; ++i) {
			MeshTriangle meshTriangle = mesh.get_Triangle(i);
			XYZ[] vertices = new XYZ[3];
			// Each triangle stores three indices into the shared vertex list. They are resolved to
			// points here.
			vertices[0] = mesh.Vertices[(int)meshTriangle.get_Index(0)];
			vertices[1] = mesh.Vertices[(int)meshTriangle.get_Index(1)];
			vertices[2] = mesh.Vertices[(int)meshTriangle.get_Index(2)];
			tessellatedShapeBuilder.AddFace(new TessellatedFace(vertices, ElementId.InvalidElementId));
		}

		tessellatedShapeBuilder.CloseConnectedFaceSet();
		tessellatedShapeBuilder.Build();
		TessellatedShapeBuilderResult result = tessellatedShapeBuilder.GetBuildResult();
		// Only Solid objects are kept from the build result. If there are none, the list is empty.
		return result.GetGeometricalObjects().OfType<Solid>().ToList();
	}
	private static List<Mesh> ConvertSolidToMesh(Solid solid) {
		List<Mesh> meshes = new List<Mesh>();
		foreach (var face in solid.Faces) {
			// Each face is triangulated on its own, so one solid becomes as many meshes as it has
			// faces.
			var mesh = ((Face)face).Triangulate();
			meshes.Add(mesh);
		}
		return meshes;
	}
	public static List<Mesh> CutoutShafts(Document doc, Mesh mesh) {
		List<Mesh> res = new();
		var solids = ConvertMeshToSolid(mesh);
		// A mesh the builder cannot turn into a solid is dropped entirely.
		if (solids.Count == 0)
			return [];
		for (int i = 0; i < solids.Count; i++) {
			Solid solid = solids[i];
			var shaftSolids = GetAllShaftSolids(doc);
			if (solid != null) {
				foreach (var shaftSolid in shaftSolids) {
					if (shaftSolid != null) {
						// Each difference starts from the previous result, so after the loop every
						// shaft has been subtracted in turn.
						solid = BooleanOperationsUtils.ExecuteBooleanOperation(solid, shaftSolid, BooleanOperationsType.Difference);
					}
				}
			}
			res.AddRange(
				ConvertSolidToMesh(solid)
			);
		}
		return res;
	}
}
