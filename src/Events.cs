/*
 * Two Revit commands. The first exports the active velvono 3D view through ExportHelpers, using
 * the export type stored in that view's creation information. The second opens ConfigForm on the
 * document's stored origin type and writes the user's choice back only when the dialog returns OK.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelsaVex.Models;
using DialogResult = System.Windows.Forms.DialogResult;
using CoveOriginType = SelsaVex.ProjectInfoStorageExtensible.CoveOriginType;

namespace SelsaVex
{
    /// <summary>
    /// Export Current View: exports the type of the velvono view that is active.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EventMain : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            CoveView coveView = CoveViewHelpers.GetActiveCoveView(commandData.Application.ActiveUIDocument.Document);
            // When no velvono view is active, coveView is null, so type is null too and the
            // command stops at the check below with Cancelled.
            CoveExportType type = coveView?.CreationInformation.ExportType;
            if (type == null)
            {
                TaskDialog.Show("Error", "The export only works in the velvono 3D views");
                return Result.Cancelled;
            }
            return ExportHelpers.ExecuteCommand(commandData, type);
        }
    }

    /// <summary>
    /// Config: chooses the point the exported coordinates are taken from.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EventConfig : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;
            var form = new ConfigForm(ProjectInfoStorageExtensible.GetCoveOriginType(document));
            // Cancel, Escape or closing the window leaves the stored origin type as it was.
            if (form.ShowDialog() != DialogResult.OK)
            {
                return Result.Cancelled;
            }
            ProjectInfoStorageExtensible.SetCoveOriginType(document, form.OriginType);
            return Result.Succeeded;
        }
    }
}
