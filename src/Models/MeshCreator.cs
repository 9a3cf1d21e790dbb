/*
 * Export context that gathers the triangles of every exported element into one mesh per element
 * path. Start must run before any other callback, because it creates the three stacks that all the
 * other callbacks use. Instance and link callbacks push and pop composed transforms, and link
 * callbacks also push and pop the open link element's id. OnPolymesh transforms each batch of
 * points with the current transform and merges the batch into the mesh for the current path.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace SelsaVex.Models;

internal class MeshCreator : IExportContext {
	public Dictionary<LinkedElementIdPath, TriangleMesh> MeshByElementIdPath { get; } = [];

	// set in onstart
	private Stack<ElementId> elementIdStack = null;
	private Stack<Transform> transformationStack = null;
	private Stack<ElementId> linkIdStack = null;
	private Transform CurrentTransform => transformationStack.Peek();

	public MeshCreator() {

	}

	public bool IsCanceled() {
		return false;
	}

	public bool Start() {
		elementIdStack = [];
		transformationStack = [];
		// The identity at the bottom lets Peek work for top-level geometry, and gives nested
		// transforms something to compose onto.
		transformationStack.Push(Transform.Identity);

		linkIdStack = [];
		return true;
	}
	public void Finish() {

	}

	public RenderNodeAction OnViewBegin(ViewNode node) {
		return RenderNodeAction.Proceed;
	}
	public void OnViewEnd(ElementId elementId) {

	}

	public RenderNodeAction OnElementBegin(ElementId elementId) {
		elementIdStack.Push(elementId);

		return RenderNodeAction.Proceed;
	}
	public void OnElementEnd(ElementId elementId) {
		elementIdStack.Pop();
	}

	public RenderNodeAction OnLinkBegin(LinkNode node) {
		transformationStack.Push(
			transformationStack.Peek().Multiply(node.GetTransform())
		);
		// The element open when a link begins is the link instance, so its id marks that nesting
		// level.
		linkIdStack.Push(elementIdStack.Peek());
		return RenderNodeAction.Proceed;
	}

	public void OnLinkEnd(LinkNode node) {
		transformationStack.Pop();
		linkIdStack.Pop();
	}
	public RenderNodeAction OnInstanceBegin(InstanceNode node) {
		transformationStack.Push(
			transformationStack.Peek().Multiply(node.GetTransform())
		);
		return RenderNodeAction.Proceed;
	}

	public void OnInstanceEnd(InstanceNode node) {
		transformationStack.Pop();
	}

	public void OnMaterial(MaterialNode node) {

	}

	public RenderNodeAction OnFaceBegin(FaceNode node) {
		return RenderNodeAction.Proceed;
	}
	public void OnFaceEnd(FaceNode node) {
	}

	public void OnPolymesh(PolymeshTopology node) {
		// The link stack is copied bottom first, so the outermost link id comes first and the
		// element id comes last, the order in which the path is resolved from the root.
		LinkedElementIdPath currentElementIdPath = GetCurrentElementIdPath();
		// One element can deliver several polymeshes, for example one per face. Each one after the
		// first is merged into the mesh made by the first.
		if(!MeshByElementIdPath.ContainsKey(currentElementIdPath)) {
			MeshByElementIdPath.Add(
				currentElementIdPath,
				new TriangleMesh()
			);
		}
		var meshForElement = MeshByElementIdPath[currentElementIdPath];
		var currentTransformation = transformationStack.Peek();

		// Points become model coordinates here, so meshes from links and instances share one
		// space.
		var pts = node.GetPoints().Select(p => currentTransformation.OfPoint(p)).ToList();
		var triangles = node.GetFacets().Select(f => new List<uint> { (uint)f.V1, (uint)f.V2, (uint)f.V3 }).ToList();

		meshForElement.Merge(new TriangleMesh {
			Vertices = pts,
			Triangles = triangles,
		});
	}
	public void OnLight(LightNode node) {
	}

	public void OnRPC(RPCNode node) {
	}


	LinkedElementIdPath GetCurrentElementIdPath() {
		// Example: if link A holds link B, which holds element E, the path is A, B, E.
		var currentLinkedIds = new List<ElementId>(linkIdStack.Reverse());
		currentLinkedIds.Add(elementIdStack.Peek());

		return new LinkedElementIdPath(currentLinkedIds);
	}

}
