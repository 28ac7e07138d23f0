using System.Windows.Forms;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// Asks the user to confirm a deletion: Delete gives OK, Cancel (the default) gives Cancel.
    /// </summary>
    public class DeleteMessageBox : Form
    {
        public static DialogResult ShowDialog(string Message, string Caption)
        {
            using (DeleteMessageBox dlg = new DeleteMessageBox())
            {
                Label lbl = new Label();
                lbl.Text = Message;
                lbl.SetBounds(12, 12, 360, 60);
                SYTAREX.UI.Dialogs.InputBox.Arrange(dlg, Caption, 384, 80, "Delete", "Cancel", lbl);
                dlg.ActiveControl = (Control)dlg.CancelButton;
                return dlg.ShowDialog();
            }
        }
    }
}
