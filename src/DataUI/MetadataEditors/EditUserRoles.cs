using System;
using System.Data;
using System.Windows.Forms;

using SYTAREX.Data;

namespace SYTAREX.DataUI.MetadataEditors
{
    public partial class EditUserRoles : Form
    {
        private DataEngine _Engine;


        
        
        
        
        
        
        public EditUserRoles()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cache is refreshed after the dialog closes, whether or not Apply was pressed.
        /// </summary>
        public static void ShowDialog(DataEngine Engine)
        {
            using (EditUserRoles frm = new EditUserRoles())
            {
                frm._Engine = Engine;

                frm.roles.Init(Engine);
                frm.InitUserList();

                frm.ShowDialog();

                Engine.RefreshCache();
            }
        }


        /// <summary>
        /// Populates user list by querying database for current database users
        /// </summary>
        private void InitUserList()
        {
            lstUsers.Items.Clear();
            // Lists only principals that are SQL logins, Windows users or Windows groups, so
            // database roles are left out of the list.
            string sql = "select name from dbo.sysUsers u WHERE u.islogin = 1 or u.isntname = 1 or u.isntgroup = 1";
            DataTable users = _Engine.OpenTable(sql);
            foreach (DataRow dr in users.Rows)
                lstUsers.Items.Add(dr["name"]);
        }





        /// <summary>
        /// When user is selected, lookup assigned roles and visually select assigned checkbox items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // lstUsers.Text is the selected user's name.
            roles.SelectUserRoles(lstUsers.Text);
        }

        /// <summary>
        /// Apply Role assginments
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdApply_Click(object sender, EventArgs e)
        {
            // Nothing is written to the database until Apply is pressed.
            roles.UpdateUserRoles();
        }
    }
}
