using System.Drawing;
using System.Windows.Forms;

namespace SelsaVex
{
    /// <summary>
    /// Asks the user to confirm an export step. OK (or Enter) confirms; Cancel (or Escape) or
    /// closing the window declines.
    /// </summary>
    public class ExportForm : Form
    {
        public ExportForm(string message)
        {
            Text = "Export";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 140);

            var messageLabel = new Label { Text = message, Location = new Point(12, 12), Size = new Size(396, 80) };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 100), Size = new Size(75, 28) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 100), Size = new Size(75, 28) };
            Controls.AddRange(new Control[] { messageLabel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
