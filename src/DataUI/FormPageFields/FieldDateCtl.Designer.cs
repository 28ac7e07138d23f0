using System.Windows.Forms;
namespace SYTAREX.DataUI.FormPageFields
{
    public partial class FieldDate : FieldBase
    {
        private NullableDatePicker datePicker;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.datePicker = new SYTAREX.DataUI.NullableDatePicker();
            this.SuspendLayout();
            // 
            // datePicker
            // 
            this.datePicker.Dock = System.Windows.Forms.DockStyle.Left;
            this.datePicker.Format = "MMMM d, yyyy";
            this.datePicker.Location = new System.Drawing.Point(106, 2);
            this.datePicker.MaximumSize = new System.Drawing.Size(1000, 21);
            this.datePicker.MinimumSize = new System.Drawing.Size(21, 21);
            this.datePicker.Name = "datePicker";
            this.datePicker.Size = new System.Drawing.Size(248, 21);
            this.datePicker.TabIndex = 0;
            this.datePicker.Text = "nullableDatePicker1";
            this.datePicker.Value = null;
            this.datePicker.ValueInt = 0;
            this.datePicker.Leave += new System.EventHandler(this.datePicker_Leave);
            this.datePicker.Enter += new System.EventHandler(this.datePicker_Enter);
            // 
            // FieldDate
            // 
            this.Controls.Add(this.datePicker);
            this.Name = "FieldDate";
            this.Size = new System.Drawing.Size(526, 27);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
