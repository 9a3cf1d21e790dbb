/*
 * Checks a Revit document for the export views listed in CoveViewEnum before an 'Export all'. The
 * constructor splits enum values into required and optional lists and reads the existing views
 * once, so the checks work on that snapshot. ValidateCoveView checks one view and
 * ValidateAllCoveViews runs the full staged check; both return an empty string to mean go ahead
 * and a message otherwise.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaVex.Services.Views;

public class ViewsHelpers
{
    Document document;

    List<CoveViewEnum> requiredViews;
    List<CoveViewEnum> optionalViews;
    List<CoveView> availableViews;

    public ViewsHelpers(Document doc)
    {
        document = doc;
        // Required views carry the required marker and a non-blank name; every enum value reaches
        // GetRevitViewname here, so one member lacking a Description makes construction throw.
        requiredViews = CoveViewExtensions.GetRequiredViewsForExport().Where(z => !string.IsNullOrWhiteSpace(z.GetRevitViewname())).ToList();
        optionalViews = Enum.GetValues<CoveViewEnum>().Except(requiredViews)
            .Where(z => !string.IsNullOrWhiteSpace(z.GetRevitViewname())).ToList();
        availableViews = CoveViewHelpers.GetExistingExportCoveViews(document, true);

        // Both lists are narrowed to values with a creation entry whose ExportType is non-null;
        // the join follows the order of CoveViewCreationInformations and yields a value once per
        // matching entry.
        requiredViews = (from a in CoveViewHelpers.CoveViewCreationInformations
                    join b in requiredViews.ToList() on a.ViewType equals b
                    where a.ExportType != null
                         select b)
            .ToList();

        optionalViews = (from a in CoveViewHelpers.CoveViewCreationInformations
                         join b in optionalViews.ToList() on a.ViewType equals b
                         where a.ExportType != null
                         select b)
            .ToList();
    }

    /// <summary>
    /// Returns non-type elements in the view that have a category, are not Revit link instances,
    /// are not hidden in the view and can be hidden in it.
    /// </summary>
    public IEnumerable<Element> GetAllElementsByViewExceptLinks(Autodesk.Revit.DB.View view)
    {
        return new FilteredElementCollector(document, view.Id).WhereElementIsNotElementType()
            .Where(x =>
                x.Category != null &&
                x.Category.BuiltInCategory != BuiltInCategory.OST_RvtLinks &&
                !x.IsHidden(view) &&
                x.CanBeHidden(view)
            );
    }

    public string ValidateCoveView(CoveViewEnum view)
    {
        if (string.IsNullOrWhiteSpace(view.GetRevitViewname())) return string.Empty;

        var coveView = availableViews.FirstOrDefault(z => z.CreationInformation.ViewType == view);

        if (coveView == null)
            return $"'{view.GetRevitViewname()}' view not found in the Revit Project";

        // An existing optional view passes without the geometry check; only a required view can
        // fail for being empty, and then the message is just its name.
        if (coveView.CreationInformation.ViewType.IsRequiredForExport() is false) return string.Empty;

        if (CoveViewGeometryPresentExtension.ViewHasGeometry(document, coveView.RevitView) is false)
        {
            return $"{view.GetRevitViewname()}";
        }

        return string.Empty;
    }

    public string ValidateAllCoveViews()
    {
        // Left outer join: a required value with no matching available view gets a null c and
        // counts as missing, unless marked to be ignored.
        var missingViews = (from a in requiredViews
                            join b in availableViews on a equals b.CreationInformation.ViewType into tmp
                            from c in tmp.DefaultIfEmpty<CoveView>()
                            where c is null
                            select a).ToList()
                            .Where(z => !z.IsToBeIgnoredInValidationChecks()).ToList();

        // Stages run in a fixed order and stop at the first failure: missing required, missing
        // optional, empty required, then empty optional views. Required problems return an error
        // at once; optional ones ask the user, and any answer but Yes cancels.
        if (missingViews.Any())
            return $"The following views are mandatory and they are missing in the project:\n{string.Join(Environment.NewLine, missingViews.Select(z => z.GetRevitViewname()))}\n\nCreate these views with VelvoNo feature and try 'Export all' again.";

        // all required views exist... check the optional ones

        var missingOptionalViews = (from a in optionalViews
                                    join b in availableViews on a equals b.CreationInformation.ViewType into tmp
                                    from c in tmp.DefaultIfEmpty<CoveView>()
                                    where c is null
                                    select a).ToList()
                            .Where(z => !z.IsToBeIgnoredInValidationChecks()).ToList();

        if (missingOptionalViews.Any())
        {
            var message = $"The following views are optional and they are missing in the project:\n{string.Join(Environment.NewLine, missingOptionalViews.Select(x =>  "   ->" + x.GetRevitViewname()))}\n\nDo you want to proceed with the 'Export All'?";

            var dialogResult = MessageBox.Show(message, "Export views check", MessageBoxButtons.YesNo);

            if (dialogResult != DialogResult.Yes)
            {
                return "'Export all' canceled by the user.";
            }
        }

        // An inner join, so only existing views are tested for geometry; a required view still
        // missing here can only be an ignored one and is not reported as empty.
        var requiredEmptyViews = (from a in requiredViews
                                  join b in availableViews on a equals b.CreationInformation.ViewType
                                  where CoveViewGeometryPresentExtension.ViewHasGeometry(document, b.RevitView) is false
                                  select a).ToList()
                                        .Where(z => !z.IsToBeIgnoredInValidationChecks()).ToList();

        if (requiredEmptyViews.Any())
            return $"There are no elements in the following views:\n{string.Join(Environment.NewLine, requiredEmptyViews.Select(x => "   ->" + x.GetRevitViewname()))}\n\nThese categories are mandatory to export all model.\nComplete these views and export it again.";


        var optionalEmptyViews =
            (from a in optionalViews
             join b in availableViews on a equals b.CreationInformation.ViewType
             where CoveViewGeometryPresentExtension.ViewHasGeometry(document, b.RevitView) is false
             select a).ToList()
                        .Where(z => !z.IsToBeIgnoredInValidationChecks()).ToList();

        if (optionalEmptyViews.Any())
        {
            var message = $"The following views are optional and they are empty in the project:\n{string.Join(Environment.NewLine, optionalEmptyViews.Select(x => "   ->" + x.GetRevitViewname()))}\n\nDo you want to proceed with the 'Export All'?";

            var dialogResult = MessageBox.Show(message, "Export views check", MessageBoxButtons.YesNo);

            if (dialogResult != DialogResult.Yes)
            {
                return "'Export all' canceled by the user.";
            }
        }

        // Reaching here means every stage passed or the user chose Yes at each optional prompt.
        return string.Empty;
    }
}
