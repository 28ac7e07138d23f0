/*
 * Binds a check box as a bool field: a change to Checked, by the user or by the setter, raises the
 * value change, and focus moves are relayed.
 */
using System.Windows.Forms;
using SYTAREX.Services;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// A check box; the value is a bool.
    /// </summary>
    public class FieldTrueFalse : FieldBase
    {
        private CheckBox chkValue;

        public FieldTrueFalse()
        {
            this.chkValue = new CheckBox();
            this.chkValue.Dock = DockStyle.Fill;
            this.chkValue.Name = "chkValue";
            this.chkValue.CheckedChanged += delegate { DoValueChanged(); };
            this.chkValue.Enter += delegate { DoGotFocus(); };
            this.chkValue.Leave += delegate { DoLostFocus(); };
            this.Controls.Add(this.chkValue);
        }

        public override object Value
        {
            // The getter returns only a bool and never DBNull, so a stored NULL set here comes
            // back as a bool.
            get { return chkValue.Checked; }
            set { chkValue.Checked = SafeDataCaster.ToBool(value, false); }
        }
    }
}
