using SYTAREX.DataUI.Pickers;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// An employee picked with an EmployeePicker, stored as its UUID; no employee is NULL.
    /// </summary>
    public class FieldEmployeePicker : FieldPicker<EmployeePicker>
    {
        public FieldEmployeePicker()
        {
            this.cboValue.Changed += delegate { DoValueChanged(); };
        }
    }
}
