/*
 * Checks a project's export views before export and returns an error or cancel message, or an
 * empty string when export may go on. The constructor loads the existing export views once, and
 * every later check reads that snapshot. Export-all runs its checks in a fixed order: missing
 * mandatory views stop it, missing optional views ask the user, then each view is exported through
 * a counting context to find empty ones, and empty mandatory or optional views are handled the
 * same way. The public collections are filled as side effects of these steps.
 */
using SelsaVex.Models;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaVex
{
    public class ViewsHelpers
    {
        private Document _document;
        private string[] _mandatoryViews;
        private string[] _nonMandatoryViews;
        private List<CoveView> _listOfCoveViews;
        /// <summary>
        /// These collections stay null until the step that fills them has run, so reading them
        /// earlier, or after a single-view check, can give null.
        /// </summary>
        public ICollection<string> EmptyViews;
        public ICollection<string> MissingMandadoryView;
        public ICollection<string> MissingNonMandadoryView;
        public ICollection<string> EmptyMandadoryView;
        public ICollection<string> EmptyNonMandadoryView;

        public ViewsHelpers(Document doc)
        {
            _document = doc;
            // A missing or empty view in this set blocks export, while one from the optional set
            // below only prompts the user.
            _mandatoryViews = new[] { CoveViewsNames.Floors, CoveViewsNames.Windows, CoveViewsNames.ExteriorWalls, CoveViewsNames.Roof};
            _nonMandatoryViews = new[] { CoveViewsNames.Skylights, CoveViewsNames.InteriorWalls, CoveViewsNames.ShadingDevices, CoveViewsNames.Furniture,
                                                 CoveViewsNames.Spandrels, CoveViewsNames.BelowGradeWalls, CoveViewsNames.ExteriorDoors, CoveViewsNames.OutdoorFloor };
            // The views are read only here, so views created after construction are not seen by
            // any check.
            _listOfCoveViews = CoveViewHelpers.GetExistingExportCoveViews(_document, true);
        }

        /// <summary>
        /// An empty string means export may proceed, and any other return is a message for the
        /// user.
        /// </summary>
        public string ValidateCoveViews(string viewName, bool exportingAll = false)
        {
            #region exporting all validations

            if (exportingAll)
                return ValidateCoveViewsInExportAll();

            #endregion exporting all validations

            // A null or empty name passes this check and leads to SetEmptyViews collecting no
            // view, so the method returns an empty string.
            if (!CheckIfViewExists(viewName))
                return $"'{viewName}' view not found in the Revit Project";

            SetEmptyViews(viewName, exportingAll);
            // In single-view mode EmptyViews holds at most this one view, so an empty optional
            // view still returns an empty string.
            if (EmptyViews.Any() && _mandatoryViews.Contains(viewName))
            {
                var message = $"There are no elements in the view '{viewName}'. This is a required view, complete the view and export. ";
                return message;
            }

            return string.Empty;
        }

        public IEnumerable<Element> GetAllElementsByViewExceptLinks(Autodesk.Revit.DB.View view)
        {
            // Collects instances visible in the view; Revit links are excluded, elements
            // without a category are skipped, and only elements that are not hidden and can be
            // hidden remain.
            return new FilteredElementCollector(_document, view.Id)
                .WhereElementIsNotElementType()
                .Where(x => x.Category != null &&
                           x.Category.Id.IntegerValue != (int)BuiltInCategory.OST_RvtLinks &&
                           !x.IsHidden(view) &&
                           x.CanBeHidden(view));
        }

        #region Private methods

        /// <summary>
        /// SetEmptyViews must run before the two intersections, because they read EmptyViews.
        /// </summary>
        private string ValidateCoveViewsInExportAll()
        {
            SetMissingMandatoryViews();
            if (MissingMandadoryView.Any())
            {
                // Each missing name goes on its own line with a "   ->" prefix, for example "
                // ->Roof".
                return $"The following views are mandatory and they are missing in the project:\n{string.Join("\n", MissingMandadoryView.Select(x => ($"   ->{x}")))}\n\nCreate these views with VelvoNo feature and try 'Export all' again.";
            }
            SetMissingNonMandatoryViews();
            if (MissingNonMandadoryView.Any())
            {
                var confirmation = MessageBox.Show($"The following views are optional and they are missing in the project:\n{string.Join("\n", MissingNonMandadoryView.Select(x => ($"   ->{x}")))}\n\nDo you want to proceed with the 'Export All'?",
                    "Export views check",
                    MessageBoxButtons.YesNo);
                // Closing the dialog or answering No counts as a cancel, since only Yes proceeds.
                if (confirmation != DialogResult.Yes)
                {
                    return "'Export all' canceled by the user.";
                }
            }

            // The true flag makes every loaded export view get checked, whatever the name.
            SetEmptyViews(string.Empty, true);
            SetEmptyMandatoryView();

            if (EmptyMandadoryView.Any())
                return $"There are no elements in the following views:\n{string.Join("\n", EmptyMandadoryView.Select(x => ($"   ->{x}")))}\n\nThese categories are mandatory to export all model.\nComplete these views and export it again.";
            
            SetEmptyNonMandatoryView();
            if (EmptyNonMandadoryView.Any())
            {
                var confirmation = MessageBox.Show($"The following views are optional and they are empty in the project:\n{string.Join("\n", EmptyNonMandadoryView.Select(x => ($"   ->{x}")))}\n\nDo you want to proceed with the 'Export All'?",
                    "Export views check",
                    MessageBoxButtons.YesNo);
                if (confirmation != DialogResult.Yes)
                {
                    return "'Export all' canceled by the user.";
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// A single name selects the first loaded view with that exact name, and checkAll selects
        /// every loaded view. EmptyViews is rebuilt on every call.
        /// </summary>
        private void SetEmptyViews(string viewName, bool checkAll)
        {
            var views = new List<Autodesk.Revit.DB.View>();

            if (!checkAll && !string.IsNullOrEmpty(viewName))
            {
                var existingView = _listOfCoveViews.Where(x => x.RevitView.Name == viewName).Select(y => y.RevitView).FirstOrDefault();
                if (existingView != null)
                    views.Add(existingView);
            }

            if (checkAll)
            {
                var allCoveViews = _listOfCoveViews.Select(x => x.RevitView).ToList();
                if (allCoveViews.Any())
                    views.AddRange(allCoveViews);
            }

            EmptyViews = new List<string>();
            foreach (var itemView in views)
            {
                // The context watches the export run, and if no geometry was reported once the
                // export ends, the view counts as empty.
                var customExporterView = new ElementsCounterContext(_document, itemView);
                // ShouldStopOnError is false so that an error on one element does not abort the
                // export. The exporter is disposed at the end of each iteration.
                using var exporter = new CustomExporter(_document, customExporterView) { IncludeGeometricObjects = true, ShouldStopOnError = false };
                exporter.Export(new List<ElementId>() { itemView.Id });
                if (!customExporterView.HasGeometries)
                    EmptyViews.Add(itemView.Name);
            }
        }

        private bool CheckIfViewExists(string viewName)
        {
            // Names are compared exactly and case-sensitively, with the default string equality.
            return string.IsNullOrEmpty(viewName) || _listOfCoveViews.Select(x => x.RevitView.Name).Contains(viewName);
        }

        private void SetMissingMandatoryViews()
        {
            MissingMandadoryView = _mandatoryViews.Where(x => !_listOfCoveViews.Select(y => y.RevitView.Name).Contains(x)).ToList();
        }

        private void SetMissingNonMandatoryViews()
        {
            MissingNonMandadoryView = _nonMandatoryViews.Where(x => !_listOfCoveViews.Select(y => y.RevitView.Name).Contains(x)).ToList();
        }

        private void SetEmptyMandatoryView()
        {
            // Intersect keeps EmptyViews order and drops duplicate names, so a name shared by two
            // empty views is listed once.
            EmptyMandadoryView = EmptyViews.Intersect(_mandatoryViews).ToList();
        }

        private void SetEmptyNonMandatoryView()
        {
            EmptyNonMandadoryView = EmptyViews.Intersect(_nonMandatoryViews).ToList();
        }

        #endregion Private methods
    }
}
