using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.UI.Dialogs
{
  /// <summary>
  /// A dialog that asks for one line of text, with the caller's captions on its two buttons.
  /// </summary>
  public class InputBox : Form
  {
    protected TextBox txtValue = new TextBox();

    public InputBox(string Caption, string Prompt, string Value, string OKText, string CancelText)
    {
      Label lblPrompt = new Label { Text = Prompt, AutoSize = true, Location = new Point(12, 12) };
      txtValue.Text = Value;
      txtValue.SetBounds(12, 36, 300, 20);
      Button cmdOK = new Button { Text = OKText, DialogResult = DialogResult.OK, Bounds = new Rectangle(156, 68, 75, 23) };
      Button cmdCancel = new Button { Text = CancelText, DialogResult = DialogResult.Cancel, Bounds = new Rectangle(237, 68, 75, 23) };
      this.Controls.AddRange(new Control[] { lblPrompt, txtValue, cmdOK, cmdCancel });
      this.AcceptButton = cmdOK;
      this.CancelButton = cmdCancel;
      this.Text = Caption;
      this.ClientSize = new Size(324, 103);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MinimizeBox = this.MaximizeBox = this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
    }

    /// <summary>
    /// The text entered, trimmed; an empty string when the dialog is cancelled.
    /// </summary>
    public static string ShowDialog(string Caption, string Prompt, string Value, string OKText, string CancelText)
    {
      using (InputBox dlg = new InputBox(Caption, Prompt, Value, OKText, CancelText))
      {
        return dlg.ShowDialog() == DialogResult.OK ? dlg.txtValue.Text.Trim() : "";
      }
    }
  }
}
