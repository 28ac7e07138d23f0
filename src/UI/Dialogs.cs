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
      Arrange(this, Caption, 324, 68, OKText, CancelText, lblPrompt, txtValue);
    }

    /// <summary>
    /// Lays out a small fixed dialog: its controls, then the OK and Cancel buttons at the bottom
    /// right, ButtonsTop down a client area Width wide.
    /// </summary>
    internal static void Arrange(Form Dialog, string Caption, int Width, int ButtonsTop, string OKText, string CancelText, params Control[] Body)
    {
      Button cmdOK = new Button { Text = OKText, DialogResult = DialogResult.OK, Bounds = new Rectangle(Width - 168, ButtonsTop, 75, 23) };
      Button cmdCancel = new Button { Text = CancelText, DialogResult = DialogResult.Cancel, Bounds = new Rectangle(Width - 87, ButtonsTop, 75, 23) };
      Dialog.Controls.AddRange(Body);
      Dialog.Controls.AddRange(new Control[] { cmdOK, cmdCancel });
      Dialog.AcceptButton = cmdOK;
      Dialog.CancelButton = cmdCancel;
      Dialog.Text = Caption;
      Dialog.ClientSize = new Size(Width, ButtonsTop + 35);
      Dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
      Dialog.MinimizeBox = Dialog.MaximizeBox = Dialog.ShowInTaskbar = false;
      Dialog.StartPosition = FormStartPosition.CenterParent;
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
