using Autodesk.Revit.DB;

namespace SelsaVex
{
    /// <summary>
    /// Pairs an existing Revit 3D view with the creation information whose name it carries, so
    /// filtering can be rerun on it later.
    /// </summary>
    internal class CoveView    {
        internal View3D RevitView { get; }
        internal CoveViewCreationInformation CreationInformation { get; }
        internal CoveView(View3D rView, CoveViewCreationInformation creationInformation)
        {
            RevitView = rView;
            CreationInformation = creationInformation;
        }
    }
}
