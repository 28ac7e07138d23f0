using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.DataUI.Pickers;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// A contact picked with a ContactPicker (from frmFind), stored as its UUID; no contact is NULL.
    /// </summary>
    public class FieldContactPicker : FieldBase
    {
        private ContactPicker cboValue;

        public FieldContactPicker()
        {
            this.cboValue = new ContactPicker();
            this.cboValue.Dock = DockStyle.Fill;
            this.cboValue.Name = "cboValue";
            this.cboValue.Enter += delegate { DoGotFocus(); };
            this.cboValue.Leave += delegate { DoLostFocus(); };
            this.Controls.Add(this.cboValue);
        }

        public override void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
            cboValue.Init(Binder, fieldMetadata);
        }

        public override object Value
        {
            get { return cboValue.Value; }
            set { cboValue.Value = value; }
        }

        public override string DisplayValue()
        {
            return cboValue.DisplayValue();
        }
    }
}
