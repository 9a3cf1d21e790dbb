/*
 * A contract for strategies that build flat surface elements from a 3D view for an export type.
 */
using Autodesk.Revit.DB;
using SelsaVex.Models;
using System.Collections.Generic;

namespace SelsaVex.FlatSurfaceStrategies
{
    internal interface IGetFlatSurfaceElementsStrategy
    {
        public List<FlatSurfaceElement> GetFlatSurfaceElements(View3D view3d, CoveExportType type);
    }
}
