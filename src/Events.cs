using System.ComponentModel;
using System.Reflection;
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
            if (form.ShowDialog() != DialogResult.OK)
            {
                return Result.Cancelled;
            }
            ProjectInfoStorageExtensible.SetCoveOriginType(document, form.OriginType);
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Lists the origin types by their descriptions, in declaration order.
    /// </summary>
    internal class ConfigForm : System.Windows.Forms.Form
    {
        private readonly System.Windows.Forms.ComboBox originSelect;

        public CoveOriginType OriginType => (CoveOriginType)originSelect.SelectedIndex;

        public ConfigForm(CoveOriginType originType)
        {
            Text = "Config";
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(360, 110);

            var originLabel = new System.Windows.Forms.Label { Text = "Model origin:", Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(100, 20) };
            originSelect = new System.Windows.Forms.ComboBox { DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(115, 12), Size = new System.Drawing.Size(230, 20) };
            originSelect.Items.AddRange(Enum.GetValues(typeof(CoveOriginType)).Cast<CoveOriginType>()
                .Select(value => typeof(CoveOriginType).GetField(value.ToString()).GetCustomAttribute<DescriptionAttribute>().Description)
                .ToArray<object>());
            originSelect.SelectedIndex = (int)originType;
            var okButton = new System.Windows.Forms.Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(189, 70), Size = new System.Drawing.Size(75, 28) };
            var cancelButton = new System.Windows.Forms.Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(270, 70), Size = new System.Drawing.Size(75, 28) };
            Controls.AddRange(new System.Windows.Forms.Control[] { originLabel, originSelect, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
