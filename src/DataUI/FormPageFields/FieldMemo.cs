/*
 * Turns the inherited single-line text field into a multiline memo box with a vertical scrollbar
 * and a taller input.
 */
using System.Drawing;
using SYTAREX.Services;
using System.Windows.Forms;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// Provides access to a "memo" or multiline field
    /// </summary>
    public class FieldMemo : FieldText
    {
        public FieldMemo()
        {
            InitializeComponent();
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // txtValue
            // 
            this.txtValue.Font = new System.Drawing.Font(FIELD_FONT_NAME, 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,((byte)(0)));
            this.txtValue.Multiline = true;
            this.txtValue.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtValue.Size = new System.Drawing.Size(418, 96);
            // 
            // FieldMemo
            // 
            this.Name = "FieldMemo";
            this.Size = new System.Drawing.Size(526, 100);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
