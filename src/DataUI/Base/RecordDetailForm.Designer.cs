namespace SYTAREX.DataUI.Base
{
    partial class RecordDetailForm
    {
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RecordDetailForm
            // 
            this.ClientSize = new System.Drawing.Size(472, 339);
            this.Name = "RecordDetailForm";
            this.Text = "Record Detail";
            this.ResumeLayout(false);
        }
    }
}
