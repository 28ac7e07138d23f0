/*
 * Adds a nullable column to a table and records it in MDFields with its own name as caption. The
 * static ShowDialog sets the metadata cache and table name that closing needs. Both statements run
 * while the form closes with OK, and a refused statement keeps the form open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.Data;

namespace SYTAREX.DataUI.MetadataEditors
{
    /// <summary>
    /// Asks for the name and SQL type of a new column, adds it to the table (ALTER TABLE ... ADD,
    /// nullable) and gives it an MDFields row captioned with its name. A statement the server
    /// refuses is reported and the dialog stays open.
    /// </summary>
    public class frmColumnAdd : Form
    {
        private MetadataCache _Metadata;
        private string _TableName;
        private TextBox txtColumnName = new TextBox();
        private ComboBox cboDataType = new ComboBox();

        public frmColumnAdd()
        {
            Label lblName = new Label { Text = "Column name:", AutoSize = true, Location = new Point(12, 15) };
            Label lblType = new Label { Text = "Data type:", AutoSize = true, Location = new Point(12, 43) };
            txtColumnName.SetBounds(100, 12, 212, 20);
            cboDataType.SetBounds(100, 40, 212, 21);
            // The combo stays editable, so a typed type name is used as well as the listed ones.
            cboDataType.Items.AddRange(new object[] { "nvarchar(50)", "nvarchar(255)", "nvarchar(max)", "int", "bigint", "bit", "float", "money", "datetime", "uniqueidentifier", "varbinary(max)" });
            cboDataType.Text = "nvarchar(50)";
            SYTAREX.UI.Dialogs.InputBox.Arrange(this, "", 324, 74, "Add", "Cancel", lblName, txtColumnName, lblType, cboDataType);
        }

        public static DialogResult ShowDialog(MetadataCache Metadata, string TableName)
        {
            using (frmColumnAdd frm = new frmColumnAdd())
            {
                frm._Metadata = Metadata;
                frm._TableName = TableName;
                frm.Text = "Add Column to " + TableName;
                return frm.ShowDialog();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            string column = txtColumnName.Text.Trim();
            // Closing without OK, or with a blank name, ends as Cancel and runs no SQL.
            if (this.DialogResult != DialogResult.OK || column.Length == 0)
            {
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            try
            {
                // Both names are bracketed with ] doubled, so a name that holds ] stays one
                // identifier: a column named a]b becomes [a]]b].
                _Metadata.Engine.ExecuteNonQuery(string.Format("ALTER TABLE [{0}] ADD [{1}] {2} NULL", _TableName.Replace("]", "]]"), column.Replace("]", "]]"), cboDataType.Text));
                // Runs only once the ALTER has succeeded; the new field's caption starts as the
                // column name.
                _Metadata.Engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName, Caption) values (@TableName, @FieldName, @Caption)", _TableName, column, column);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // Cancelling the close keeps the dialog open, so the name or type can be changed
                // and tried again.
                e.Cancel = true;
            }
        }
    }
}
