/*
 * Holds two lists of element ids, one of mullions and one of panels.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace SelsaVex.Extensions
{
    class MullionsAndPanelAssociations
    {
        public List<ElementId> Mullions { get; set; }
        public List<ElementId> Panels { get; set; }
    }
}
