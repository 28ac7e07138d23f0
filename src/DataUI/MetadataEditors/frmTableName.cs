namespace SYTAREX.DataUI.MetadataEditors
{
    /// <summary>
    /// Asks for the name of a table, starting from the one selected in EditMetadata, which syncs,
    /// adds to the PCache or creates a VTable under the name given.
    /// </summary>
    public class frmTableName : SYTAREX.UI.Dialogs.InputBox
    {
        public frmTableName() : base("Table Name", "Table name:", "", "OK", "Cancel")
        {
        }

        public string TableName
        {
            get { return txtValue.Text.Trim(); }
            set { txtValue.Text = value; }
        }

        protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (this.DialogResult == System.Windows.Forms.DialogResult.OK && TableName.Length == 0)
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
