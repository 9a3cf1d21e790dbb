/*
 * A dialog for the model origin. The combo box lists each CoveOriginType value by its Description
 * attribute, and the chosen position is cast straight back to the enum value.
 */
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CoveOriginType = SelsaVex.ProjectInfoStorageExtensible.CoveOriginType;

namespace SelsaVex
{
    /// <summary>
    /// Lists the origin types by their descriptions, in declaration order.
    /// </summary>
    internal class ConfigForm : DialogForm
    {
        private readonly ComboBox originSelect;

        public CoveOriginType OriginType => (CoveOriginType)originSelect.SelectedIndex;

        public ConfigForm(CoveOriginType originType) : base("Config", 360, 110)
        {

            var originLabel = new Label { Text = "Model origin:", Location = new Point(12, 15), Size = new Size(100, 20) };
            originSelect = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(115, 12), Size = new Size(230, 20) };
            // Every enum value needs a DescriptionAttribute: for a value without one,
            // GetCustomAttribute returns null and reading Description throws.
            originSelect.Items.AddRange(Enum.GetValues(typeof(CoveOriginType)).Cast<CoveOriginType>()
                .Select(value => typeof(CoveOriginType).GetField(value.ToString()).GetCustomAttribute<DescriptionAttribute>().Description)
                .ToArray<object>());
            // Position and value are swapped by plain casts. This holds only while the values run
            // 0, 1, 2 with no gaps; for example, value 1 selects the second item.
            originSelect.SelectedIndex = (int)originType;
            Controls.AddRange(new Control[] { originLabel, originSelect });
            AddOkCancel();
        }
    }
}
