/*
 * Shows a modal dialog that lists a record's changed fields and offers Save, Discard and Cancel,
 * then returns the choice. The static ShowDialog builds the form through the private constructor,
 * runs it modally and reads _Result after it closes. Each button's click handler sets _Result and
 * closes the form. Because _Result starts as Cancel, closing the box by the title bar gives
 * Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.UI.Popups
{
  /// <summary>
  /// Asks whether to save a record's changes before its form closes, listing the changed fields.
  /// </summary>
  public class SaveRecordMessageBox : Form
  {
    public enum SaveRecordMessageBoxResults { Save, Discard, Cancel }

    private SaveRecordMessageBoxResults _Result = SaveRecordMessageBoxResults.Cancel;

    private SaveRecordMessageBox(string[] Changes)
    {
      Text = "Save Record";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MinimizeBox = MaximizeBox = ShowInTaskbar = false;
      ClientSize = new Size(360, 220);
      Font = new Font("Tahoma", 8.25F);

      Label lbl = new Label { Text = "The record has changed. Save the changes?", Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(6, 0, 0, 0) };
      ListBox lst = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
      lst.Items.AddRange(Changes);
      // RightToLeft flow puts the first button added at the right, so Cancel ends up rightmost and
      // Save leftmost.
      FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
      buttons.Controls.Add(CreateButton("Cancel", SaveRecordMessageBoxResults.Cancel));
      buttons.Controls.Add(CreateButton("Discard", SaveRecordMessageBoxResults.Discard));
      buttons.Controls.Add(CreateButton("Save", SaveRecordMessageBoxResults.Save));
      // Docking is laid out from the last control added back to the first, so the buttons and the
      // label take their edges before the Fill list takes the space left over.
      Controls.Add(lst);
      Controls.Add(lbl);
      Controls.Add(buttons);
    }

    Button CreateButton(string Text, SaveRecordMessageBoxResults Result)
    {
      Button btn = new Button { Text = Text, Name = "cmd" + Text };
      btn.Click += delegate { _Result = Result; Close(); };
      // Enter clicks Save and Escape clicks Cancel, and both go through the same handler.
      if (Result == SaveRecordMessageBoxResults.Save) { AcceptButton = btn; }
      if (Result == SaveRecordMessageBoxResults.Cancel) { CancelButton = btn; }
      return btn;
    }

    /// <summary>
    /// Shows the changed fields and returns the user's choice; closing the box is Cancel.
    /// </summary>
    public static SaveRecordMessageBoxResults ShowDialog(string[] Changes)
    {
      using (SaveRecordMessageBox box = new SaveRecordMessageBox(Changes))
      {
        box.ShowDialog();
        // The result is read inside the using block, before the form is disposed.
        return box._Result;
      }
    }
  }
}
