using System.Windows.Forms;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// Asks for the name to save a filter under, offering the table's saved names to overwrite.
    /// </summary>
    public class frmFilterSave : Form
    {
        private ComboBox cboName = new ComboBox();

        public frmFilterSave()
        {
            Label lbl = new Label();
            lbl.Text = "Filter name:";
            lbl.SetBounds(9, 9, 200, 13);
            cboName.SetBounds(12, 25, 300, 21);
            SYTAREX.UI.Dialogs.InputBox.Arrange(this, "Save Filter", 324, 55, "Save", "Cancel", lbl, cboName);
        }

        /// <summary>
        /// The system filter names of the table (iMDSavedQueries).
        /// </summary>
        public static string GetFilterName(SYTAREX.Data.DataEngine Engine, string TableName)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            foreach (System.Data.DataRow dr in Engine.ExecuteTableReader("select FilterName from iMDSavedQueries where TableName=@TableName order by FilterName", "iMDSavedQueries", TableName).Rows)
            {
                names.Add(dr["FilterName"].ToString());
            }
            return GetFilterName(names.ToArray(), TableName);
        }

        /// <summary>
        /// The name typed or picked, or "" when cancelled.
        /// </summary>
        public static string GetFilterName(string[] Names, string TableName)
        {
            using (frmFilterSave dlg = new frmFilterSave())
            {
                dlg.Text = "Save " + TableName + " Filter";
                dlg.cboName.Items.AddRange(Names);
                if (dlg.ShowDialog() != DialogResult.OK) return "";
                return dlg.cboName.Text.Trim();
            }
        }
    }
}
