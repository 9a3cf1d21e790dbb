using System.Drawing;
using System.Windows.Forms;

namespace SelsaVex
{
    /// <summary>
    /// Asks the user to confirm an export step. OK (or Enter) confirms; Cancel (or Escape) or
    /// closing the window declines.
    /// </summary>
    public class ExportForm : DialogForm
    {
        public ExportForm(string message) : base("Export", 420, 140)
        {
            Controls.Add(new Label { Text = message, Location = new Point(12, 12), Size = new Size(396, 80) });
            AddOkCancel();
        }
    }
}
