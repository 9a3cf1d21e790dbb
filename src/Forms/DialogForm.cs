using System.Drawing;
using System.Windows.Forms;

namespace SelsaVex
{
    /// <summary>
    /// A fixed, centred dialog with OK and Cancel at its bottom right: Enter presses OK and Escape
    /// presses Cancel.
    /// </summary>
    public class DialogForm : Form
    {
        protected DialogForm(string title, int width, int height)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(width, height);
        }

        /// <summary>
        /// Added after the dialog's own controls, so those come first in the tab order.
        /// </summary>
        protected Button AddOkCancel()
        {
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(ClientSize.Width - 171, ClientSize.Height - 40), Size = new Size(75, 28) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(ClientSize.Width - 90, ClientSize.Height - 40), Size = new Size(75, 28) };
            Controls.AddRange(new Control[] { okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            return okButton;
        }
    }
}
