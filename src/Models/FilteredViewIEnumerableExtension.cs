/*
 * Finds the non-type 3D views in a document whose name equals the name of any given filtered view.
 */
#nullable enable

using Autodesk.Revit.DB;

namespace SelsaVex.Models
{
    public static class FilteredViewIEnumerableExtension
    {
        public static IEnumerable<View3D> GetExistingView3Ds(
            this IEnumerable<FilteredView> filteredViews,
            Document document
        )
        {
            // A hash set makes each name lookup constant-time and collapses duplicate names.
            HashSet<string> viewNames = filteredViews.Select(filteredView => filteredView.Name)
                .ToHashSet();
            return new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(View3D))
                .OfType<View3D>()
                .Where(view => viewNames.Contains(view.Name));
        }
    }
}
