using System;
using System.Windows.Forms;
using SYTAREX.Data;

namespace SYTAREX.DataUI.MetadataEditors
{
    /// <summary>
    /// Asks for the name of a new database role and creates it through DataEngine.RoleAdd; a
    /// name the server refuses is reported and the dialog stays open.
    /// </summary>
    public class frmAddRole : SYTAREX.UI.Dialogs.InputBox
    {
        private DataEngine _Engine;

        public frmAddRole() : base("New Role", "Enter the name of the new role:", "", "Add", "Cancel")
        {
        }

        public static DialogResult DoAddNewRole(DataEngine Engine)
        {
            using (frmAddRole frm = new frmAddRole())
            {
                frm._Engine = Engine;
                return frm.ShowDialog();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (this.DialogResult != DialogResult.OK)
                return;
            if (this.txtValue.Text.Trim().Length == 0)
            {
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            try
            {
                _Engine.RoleAdd(this.txtValue.Text.Trim());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "New Role", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                e.Cancel = true;
            }
        }
    }
}
