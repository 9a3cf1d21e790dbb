using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SelsaVex
{
    /// <summary>
    /// Asks for one number in the given unit, filled in with a proposed value. OK (or Enter) takes
    /// the number; a text that is not a number keeps the dialog open.
    /// </summary>
    public class ValueForm : DialogForm
    {
        private readonly TextBox valueBox;
        private readonly ErrorProvider errorProvider = new ErrorProvider();

        protected double Value { get; private set; }

        protected ValueForm(string title, string label, double value, string unit) : base(title, 360, 110)
        {
            Value = value;

            var valueLabel = new Label { Text = $"{label} ({unit}):", Location = new Point(12, 15), Size = new Size(170, 20) };
            valueBox = new TextBox { Text = value.ToString(CultureInfo.InvariantCulture), Location = new Point(185, 12), Size = new Size(160, 20) };
            Controls.AddRange(new Control[] { valueLabel, valueBox });
            // OK closes the dialog only once the text is a number.
            Button okButton = AddOkCancel();
            okButton.DialogResult = DialogResult.None;
            okButton.Click += OkClick;
            Shown += (sender, e) => { valueBox.Focus(); valueBox.SelectAll(); };
        }

        private void OkClick(object sender, System.EventArgs e)
        {
            if (!double.TryParse(valueBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                errorProvider.SetError(valueBox, "Please enter a number.");
                return;
            }
            Value = value;
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    /// <summary>
    /// Building height for the export, in the model's display unit.
    /// </summary>
    public class ExportHeightForm : ValueForm
    {
        public ExportHeightForm(double height, string unit) : base("Building Height", "Building height", height, unit) { }

        public double BuildingHeight => Value;
    }

    /// <summary>
    /// The largest offset that Fix Room Height resets to zero.
    /// </summary>
    public class ExportOffsetForm : ValueForm
    {
        public ExportOffsetForm(double threshold, string unit) : base("Fix Room Height", "Offset threshold", threshold, unit) { }

        public double OffsetThreshold => Value;
    }
}
