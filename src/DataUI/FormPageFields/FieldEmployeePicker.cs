using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.DataUI.Pickers;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// An employee picked with an EmployeePicker, stored as its UUID; no employee is NULL.
    /// </summary>
    public class FieldEmployeePicker : FieldBase
    {
        private EmployeePicker cboValue;

        public FieldEmployeePicker()
        {
            this.cboValue = new EmployeePicker();
            this.cboValue.Dock = DockStyle.Fill;
            this.cboValue.Name = "cboValue";
            this.cboValue.Changed += delegate { DoValueChanged(); };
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
