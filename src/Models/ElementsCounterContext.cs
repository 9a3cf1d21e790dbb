/*
 * Export context that only checks whether a view yields any tessellated geometry, and stops the
 * export as soon as it does.
 */
using Autodesk.Revit.DB;

namespace SelsaVex.Models;

internal class ElementsCounterContext(Document document, View view) : IExportContext
{
    private Document _document = document;
    private View _view = view;

    /// <summary>
    /// Starts false and turns true on the first polymesh. Once true it stays true for the rest of
    /// the export.
    /// </summary>
    internal bool HasGeometries;

    public void Finish() { }

    /// <summary>
    /// The exporter polls this during traversal, so returning true after the first polymesh ends
    /// the export early instead of walking the whole view.
    /// </summary>
    public bool IsCanceled() => HasGeometries;

    public RenderNodeAction OnElementBegin(ElementId elementId) => RenderNodeAction.Proceed;

    public void OnElementEnd(ElementId elementId) { }

    public RenderNodeAction OnFaceBegin(FaceNode node) => RenderNodeAction.Proceed;

    public void OnFaceEnd(FaceNode node) { }

    public RenderNodeAction OnInstanceBegin(InstanceNode node) => RenderNodeAction.Proceed;

    public void OnInstanceEnd(InstanceNode node) { }

    public void OnLight(LightNode node) { }

    public RenderNodeAction OnLinkBegin(LinkNode node) => RenderNodeAction.Proceed;

    public void OnLinkEnd(LinkNode node) { }

    public void OnMaterial(MaterialNode node) { }

    public void OnPolymesh(PolymeshTopology node) 
        => HasGeometries = true;

    public void OnRPC(RPCNode node) { }

    public RenderNodeAction OnViewBegin(ViewNode node) => RenderNodeAction.Proceed;

    public void OnViewEnd(ElementId elementId) { }

    /// <summary>
    /// Returning true lets the export begin.
    /// </summary>
    public bool Start() => true;
}
