using Autodesk.Revit.DB;

namespace SelsaVex.Extensions
{
    /// <summary>
    /// A document reached from the root model, with the transform from its coordinates to the
    /// root's.
    /// </summary>
    internal class LinkedDocumentInformation
    {
        public Document Document { get; }
        public Transform TransformToRoot { get; }

        public LinkedDocumentInformation(Document document, Transform transformToRoot)
        {
            Document = document;
            TransformToRoot = transformToRoot;
        }
    }
}
