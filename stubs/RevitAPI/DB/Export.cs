// Stand-in for the Revit API: CustomExporter, IExportContext and the render nodes. Written from the add-in's callers; not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        void OnMaterial(MaterialNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnPolymesh(PolymeshTopology node);
        void OnLight(LightNode node);
        void OnRPC(RPCNode node);
    }

    public class ViewNode
    {
        internal ViewNode(View view) { ViewId = view.Id; }
        public ElementId ViewId { get; }
    }

    public class LinkNode
    {
        readonly RevitLinkInstance link;
        internal LinkNode(RevitLinkInstance link) { this.link = link; }
        public ElementId SymbolId => link.GetTypeId();
        public Transform GetTransform() => link.GetTotalTransform();
        public Document GetDocument() => link.GetLinkDocument();
    }

    public class InstanceNode
    {
        readonly Transform transform;
        internal InstanceNode(Transform transform) { this.transform = transform; }
        public Transform GetTransform() => transform;
    }

    /// <summary>
    /// These nodes carry no data, unlike Revit's material, light and RPC nodes. The exporter below
    /// never calls OnMaterial, OnLight or OnRPC, while Revit calls OnMaterial before the geometry
    /// that uses a material.
    /// </summary>
    public class MaterialNode { internal MaterialNode() { } }
    public class LightNode { internal LightNode() { } }
    public class RPCNode { internal RPCNode() { } }

    public class FaceNode
    {
        readonly Face face;
        internal FaceNode(Face face) { this.face = face; }
        public Face GetFace() => face;
    }

    public class PolymeshFacet
    {
        internal PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    /// <summary>
    /// Only points and facets are offered. Revit's PolymeshTopology also gives normals and UVs,
    /// which callers cannot read here.
    /// </summary>
    public class PolymeshTopology
    {
        readonly List<XYZ> points;
        readonly List<PolymeshFacet> facets = new List<PolymeshFacet>();

        internal PolymeshTopology(Mesh mesh)
        {
            points = mesh.Vertices.ToList();
            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                var t = mesh.get_Triangle(i);
                facets.Add(new PolymeshFacet((int)t.get_Index(0), (int)t.get_Index(1), (int)t.get_Index(2)));
            }
        }

        public int NumberOfPoints => points.Count;
        public int NumberOfFacets => facets.Count;
        public IList<XYZ> GetPoints() => points.ToList();
        public IList<PolymeshFacet> GetFacets() => facets.ToList();
    }

    /// <summary>
    /// Walks the elements drawn in a view: each element's solid faces as polymeshes (in the
    /// element's own document coordinates; a family instance's in its symbol's, inside
    /// OnInstanceBegin/OnInstanceEnd), and linked documents inside OnLinkBegin/OnLinkEnd.
    /// </summary>
    public class CustomExporter : IDisposable
    {
        readonly Document document;
        readonly IExportContext context;
        bool canceled;

        public CustomExporter(Document document, IExportContext context)
        {
            this.document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The document is null.");
            this.context = context ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The context is null.");
        }

        public bool ShouldStopOnError { get; set; } = true;
        public bool IncludeGeometricObjects { get; set; }

        public void Export(View view) => Export(new List<ElementId> { view?.Id });

        public void Export(IList<ElementId> viewIds)
        {
            var views = (viewIds ?? new List<ElementId>()).Select(id => document.GetElement(id) as View).ToList();
            if (views.Count == 0 || views.Any(v => v == null || v.IsTemplate))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The ids must be printable views of the document.");
            canceled = false;
            if (!context.Start()) return;
            foreach (var view in views)
            {
                if (canceled) break;
                if (context.OnViewBegin(new ViewNode(view)) == RenderNodeAction.Proceed)
                {
                    var elements = document.AllElements.Where(view.StandInShows).ToList();
                    foreach (var element in elements)
                        if (!Walk(element, view)) break;
                }
                context.OnViewEnd(view.Id);
            }
            context.Finish();
        }

        /// <summary>False once the context cancels.</summary>
        bool Walk(Element element, View hostView)
        {
            if (canceled || (canceled = context.IsCanceled())) return false;
            try
            {
                if (element is RevitLinkInstance link)
                {
                    var linkDocument = link.GetLinkDocument();
                    if (linkDocument == null) return true;
                    if (context.OnElementBegin(element.Id) == RenderNodeAction.Proceed)
                    {
                        var node = new LinkNode(link);
                        if (context.OnLinkBegin(node) == RenderNodeAction.Proceed)
                        {
                            var linked = linkDocument.AllElements
                                .Where(e => e.StandInIsModelElement && !(e is ElementType) && hostView.StandInShowsCategoryOf(e)).ToList();
                            foreach (var e in linked)
                                if (!Walk(e, hostView)) break;
                        }
                        context.OnLinkEnd(node);
                    }
                    context.OnElementEnd(element.Id);
                    return !canceled;
                }

                var solid = element.StandInDrawnGeometry;
                if (solid == null || solid.Faces.IsEmpty) return true;
                if (context.OnElementBegin(element.Id) == RenderNodeAction.Proceed)
                {
                    if (element is Instance instance)
                    {
                        // A family instance: its symbol's geometry inside OnInstanceBegin/End, with the placement.
                        var node = new InstanceNode(instance.GetTransform());
                        if (context.OnInstanceBegin(node) == RenderNodeAction.Proceed)
                            Faces(solid.Transformed(instance.GetTransform().Inverse));
                        context.OnInstanceEnd(node);
                    }
                    else Faces(solid);
                }
                context.OnElementEnd(element.Id);
            }
            catch (Exception)
            {
                if (ShouldStopOnError) throw;
            }
            return true;
        }

        void Faces(Solid solid)
        {
            foreach (var face in solid.Faces)
            {
                var mesh = face.Triangulate();
                if (mesh == null || mesh.NumTriangles == 0) continue;
                if (IncludeGeometricObjects)
                {
                    var node = new FaceNode(face);
                    if (context.OnFaceBegin(node) == RenderNodeAction.Proceed)
                        context.OnPolymesh(new PolymeshTopology(mesh));
                    context.OnFaceEnd(node);
                }
                else
                    context.OnPolymesh(new PolymeshTopology(mesh));
            }
        }

        /// <summary>
        /// Disposing does nothing in this stub, while Revit's exporter releases its native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }
}
