using System.Collections;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelsaVex.Models;
using SelsaVex.Services.Views;

namespace SelsaVex.Managers.Export
{
    /// <summary>
    /// Checks the velvono views an export needs, then exports through ExportHelpers. A failed
    /// check, a declined dialog or a failed upload throws, with the message the command shows.
    /// </summary>
    internal class ExportManager
    {
        private readonly ExternalCommandData commandData;

        private Document Document => commandData.Application.ActiveUIDocument.Document;

        public ExportManager(ExternalCommandData commandData)
        {
            this.commandData = commandData;
        }

        // Columns and shafts come from the combined view, which has no export type and so is no
        // view ValidateCoveView knows: ExportHelpers itself stops when it is missing. Rooms name no view.
        public void ValidateAndExportColumns() => ValidateAndExport(CoveExportType.Columns);
        public void ValidateAndExportShaftOpenings() => ValidateAndExport(CoveExportType.ShaftOpening);
        public void ValidateAndExportSkylights() => ValidateAndExport(CoveExportType.Skylights, CoveViewEnum.SkyLights);
        public void ValidateAndExportInteriorWalls() => ValidateAndExport(CoveExportType.InteriorWalls, CoveViewEnum.InteriorWalls);
        public void ValidateAndExportEnvelope() => ValidateAndExport(CoveExportType.Envelope, CoveViewEnum.Roofs, CoveViewEnum.Floors, CoveViewEnum.Windows, CoveViewEnum.ExteriorWalls);
        public void ValidateAndExportDoors() => ValidateAndExport(CoveExportType.ExteriorDoors, CoveViewEnum.ExteriorDoors);
        public void ValidateAndExportShadingDevices() => ValidateAndExport(CoveExportType.ShadingDevices, CoveViewEnum.ShadingDevices);
        public void ValidateAndExportRooms() => ValidateAndExport(CoveExportType.Rooms);
        public void ValidateAndExportFurniture() => ValidateAndExport(CoveExportType.Furniture, CoveViewEnum.Furniture);
        public void ValidateAndExportSpandrels() => ValidateAndExport(CoveExportType.Spandrels, CoveViewEnum.Spandrels);
        public void ValidateAndExportBelowGradeWalls() => ValidateAndExport(CoveExportType.BelowGradeWalls, CoveViewEnum.BelowGradeWalls);

        /// <summary>
        /// Checks every velvono view, then sends every type exported with "export all" in one
        /// upload. The envelope comes first and brings roofs, floors, windows, walls and the
        /// building height, so those are not built again; a type whose optional view is missing
        /// is left out.
        /// </summary>
        public void ValidateAndExportAll()
        {
            Document document = Document;
            string error = new Services.Views.ViewsHelpers(document).ValidateAllCoveViews();
            if (!string.IsNullOrEmpty(error)) throw new Exception(error);

            var triangleCounter = new TriangleCounterUtils();
            Hashtable exportData = new Hashtable();
            foreach (CoveExportType type in Enumeration.GetAll<CoveExportType>().Where(type => type.ExportWhenExportAll))
            {
                if (exportData.ContainsKey(type.Name)) continue;
                // The other types are taken from the active view, so their own view is made active.
                if (type != CoveExportType.Envelope && type != CoveExportType.Rooms)
                {
                    View3D view = Services.Views.CoveViewHelpers.GetCoveViewForType(document, type, false)?.RevitView;
                    if (view == null) continue;
                    commandData.Application.ActiveUIDocument.ActiveView = view;
                }
                Result partResult = ExportHelpers.ExecuteCommandExportAll(out Hashtable part, commandData, type, false, false, triangleCounter);
                if (partResult != Result.Succeeded) throw new Exception($"'Export all' stopped at the {type.Description.ToLower()} export.");
                foreach (DictionaryEntry entry in part) exportData[entry.Key] = entry.Value;
            }

            var floorsAndRooms = new CoveFloorAndRoom(exportData);
            floorsAndRooms.MergeFloorChunksToSingleMesh();
            if (!floorsAndRooms.CheckIfAnyMergedFloors() || !floorsAndRooms.CheckIfAnyWithoutRooms())
                throw new Exception("'Export all' canceled by the user.");
            CoveAssociations.SolveWallAssociations(document, exportData);
            CoveAssociations.SolveMullionsAndPanels(document, exportData);

            Result result = ExportHelpers.UpdateCove(exportData);
            if (result == Result.Cancelled)
            {
                // The service refused the token: sign in again.
                Utils.CheckAuth(true);
                throw new Exception("Please update login credentials");
            }
            if (result != Result.Succeeded) throw new Exception("Failed to export all views.");
            TaskDialog.Show("Success", $"All views successfully exported with {triangleCounter.ReportTotalTriangleCount()} triangles.");
        }

        private void ValidateAndExport(CoveExportType type, params CoveViewEnum[] views)
        {
            var viewsHelpers = new Services.Views.ViewsHelpers(Document);
            foreach (CoveViewEnum view in views)
            {
                string error = viewsHelpers.ValidateCoveView(view);
                // An empty required view comes back as its bare name.
                if (error == view.GetRevitViewname()) throw new Exception($"There are no elements in the view '{error}'.");
                if (!string.IsNullOrEmpty(error)) throw new Exception(error);
            }

            Result result = ExportHelpers.ExecuteCommand(commandData, type);
            if (result != Result.Succeeded) throw new Exception($"The {type.Description.ToLower()} export was not completed.");
        }
    }
}
