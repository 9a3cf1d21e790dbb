using Autodesk.Revit.DB;
using SelsaVex.Models;

namespace SelsaVex.Managers
{
    /// <summary>
    /// Creates the velvono 3D views. Every method runs inside the caller's open transaction.
    /// </summary>
    internal static class ViewManager
    {
        /// <summary>
        /// Creates each velvono view that is not in the document yet and returns how many were
        /// made. The combined view is made last, because its contents come from the others.
        /// </summary>
        public static int CreateMissingViews(Document document)
        {
            var existingViews = FilteredView.GetExistingFilteredViews(document);
            var missingViews = Enumeration.GetAll<FilteredView>()
                .Where(filteredView => !existingViews.ContainsKey(filteredView))
                .OrderBy(filteredView => filteredView == FilteredView.CombinedView)
                .ToList();
            if (missingViews.Count == 0) return 0;

            ElementId viewTypeId = new FilteredElementCollector(document)
                .WhereElementIsElementType()
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .FirstOrDefault(vft => vft.ViewFamily == ViewFamily.ThreeDimensional)?.Id
                ?? throw new Exception("No suitable View3D type could be found in the document.");

            foreach (FilteredView filteredView in missingViews)
            {
                filteredView.Apply(View3D.CreateIsometric(document, viewTypeId));
            }
            return missingViews.Count;
        }

        public static void CreateRoomBoundary(Document document, View3D view)
        {
            CoveViewHelpers.CreateRoomBoundary(document, view);
        }
    }
}
