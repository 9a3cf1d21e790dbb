using SelsaVex.Models;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace SelsaVex
{
    /// <summary>
    /// Encapsulates the necessary information for generating/locating a filtered 3D view.
    /// </summary>
    class CoveViewCreationInformation
    {
        /// <summary>
        /// The name of the view to be created.
        /// </summary>
        internal string Name { get; set; }

        /// <summary>
        /// The export type for geometry in this view.
        /// </summary>
        internal CoveExportType ExportType { get; set; }

        /// <summary>
        /// Filter element used when exporting objects for this view.
        /// </summary>
        internal Func<Element, HashSet<ElementId>, bool> ElementFilter { get; set; }
    }
}
