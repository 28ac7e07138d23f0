using System.Drawing;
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
                Button cmdDelete = new Button(), cmdCancel = new Button();
                lbl.Text = Message;
                lbl.SetBounds(12, 12, 360, 60);
                cmdDelete.Text = "Delete";
                cmdDelete.DialogResult = DialogResult.OK;
                cmdDelete.SetBounds(216, 80, 75, 23);
                cmdCancel.Text = "Cancel";
                cmdCancel.DialogResult = DialogResult.Cancel;
                cmdCancel.SetBounds(297, 80, 75, 23);
                dlg.Controls.AddRange(new Control[] { lbl, cmdDelete, cmdCancel });
                dlg.Text = Caption;
                dlg.ClientSize = new Size(384, 115);
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.AcceptButton = cmdDelete;
                dlg.CancelButton = cmdCancel;
                dlg.ActiveControl = cmdCancel;
                return dlg.ShowDialog();
            }
        }
    }
}
