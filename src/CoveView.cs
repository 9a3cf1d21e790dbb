using Autodesk.Revit.DB;

namespace SelsaVex
{
    /// <summary>
    /// Encapsulates a created view and its creation information.
    /// </summary>
    class CoveView
    {
        /// <summary>
        /// The Revit 3D view.
        /// </summary>
        public View3D RevitView { get; private set; }

        /// <summary>
        /// The settings this view was built from; kept alongside the view so later export steps can
        /// reuse its filter and export type.
        /// </summary>
        public CoveViewCreationInformation CreationInformation { get; private set; }

        /// <summary>
        /// Stores both arguments as given, without checks.
        /// </summary>
        public CoveView(View3D revitView, CoveViewCreationInformation creationInformation)
        {
            RevitView = revitView;
            CreationInformation = creationInformation;
        }
    }
}
