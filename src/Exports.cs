/*
 * Revit external commands, one per export. Each builds a ViewsHelpers on the active document and
 * validates the view for its CoveViewEnum value. If a message comes back, it is shown and the
 * command cancels. Otherwise the command data and a CoveExportType go to
 * ExportHelpers.ExecuteCommand. TransactionMode.Manual means Revit opens no transaction around
 * Execute, so any code that changes the document must start its own.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelsaVex.Models;
using SelsaVex.Services.Views;
using System.Windows.Forms;

namespace SelsaVex
{
    [Transaction(TransactionMode.Manual)]
    public class ExportHeight : IExternalCommand
    {
        /// <summary>
        /// Building height is the only export here that runs with no view check.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return ExportHelpers.ExecuteCommand(commandData, CoveExportType.BuildingHeight);
        }

    }

    [Transaction(TransactionMode.Manual)]
    public class ExportRoofs : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var viewHelper = new Services.Views.ViewsHelpers(commandData.Application.ActiveUIDocument.Document);
            // Null or empty means the view passed. Any other text is treated as the reason to stop
            // and shown as is.
            var error = viewHelper.ValidateCoveView(CoveViewEnum.Roofs);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "Export views check");
                // Cancelled reports to Revit that the command ended without completing, and the
                // export never starts.
                return Result.Cancelled;
            }
            return ExportHelpers.ExecuteCommand(commandData, CoveExportType.Roofs);
        }

    }

    [Transaction(TransactionMode.Manual)]
    public class ExportFloors : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var viewHelper = new Services.Views.ViewsHelpers(commandData.Application.ActiveUIDocument.Document);
            // The check runs before the export so an invalid view stops the command before
            // ExecuteCommand is reached.
            var error = viewHelper.ValidateCoveView(CoveViewEnum.Floors);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "Export views check");
                return Result.Cancelled;
            }
            return ExportHelpers.ExecuteCommand(commandData, CoveExportType.Floors);
        }

    }

    [Transaction(TransactionMode.Manual)]
    public class ExportExteriorWalls : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var viewHelper = new Services.Views.ViewsHelpers(commandData.Application.ActiveUIDocument.Document);
            // Exterior walls are checked and exported under the same ExteriorWalls name in both
            // enums.
            var error = viewHelper.ValidateCoveView(CoveViewEnum.ExteriorWalls);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "Export views check");
                return Result.Cancelled;
            }
            return ExportHelpers.ExecuteCommand(commandData, CoveExportType.ExteriorWalls);
        }

    }

    [Transaction(TransactionMode.Manual)]
    public class ExportWindows : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var viewHelper = new Services.Views.ViewsHelpers(commandData.Application.ActiveUIDocument.Document);
            // The windows check comes before ExecuteCommand in the same way as the other views.
            var error = viewHelper.ValidateCoveView(CoveViewEnum.Windows);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "Export views check");
                return Result.Cancelled;
            }
            return ExportHelpers.ExecuteCommand(commandData, CoveExportType.Windows);
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ExportOutdoorFloorObjects : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var viewHelper = new Services.Views.ViewsHelpers(commandData.Application.ActiveUIDocument.Document);
            // The view is checked as OutdoorFloor, while the export below uses OutdoorFloors; the
            // two enums spell this case differently.
            var error = viewHelper.ValidateCoveView(CoveViewEnum.OutdoorFloor);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "Export views check");
                return Result.Cancelled;
            }
            return ExportHelpers.ExecuteCommand(commandData, CoveExportType.OutdoorFloors);
        }
    }
}
