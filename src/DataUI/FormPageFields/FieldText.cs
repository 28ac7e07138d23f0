/*
 * FieldText returns the text box's text as typed, and FieldNumeric reads the same box as an
 * invariant decimal. Focus moves are relayed, but typing raises no value change in either class.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using SYTAREX.Services;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// A single line of text.
    /// </summary>
    public class FieldText : FieldBase
    {
        protected TextBox txtValue;

        public FieldText()
        {
            this.txtValue = new TextBox();
            this.txtValue.Dock = DockStyle.Fill;
            this.txtValue.Name = "txtValue";
            this.txtValue.Enter += delegate { DoGotFocus(); };
            this.txtValue.Leave += delegate { DoLostFocus(); };
            this.Controls.Add(this.txtValue);
        }

        public override object Value
        {
            get { return txtValue.Text; }
            set { txtValue.Text = SafeDataCaster.ToString(value, ""); }
        }
    }

    /// <summary>
    /// A number typed as invariant text; empty text is NULL.
    /// </summary>
    public class FieldNumeric : FieldText
    {
        public override object Value
        {
            get
            {
                decimal decValue;
                // Trims, then parses with NumberStyles.Float in the invariant culture: " 1.5e2 "
                // gives 150, while "1,5" or blank text fails and returns DBNull.
                if (decimal.TryParse(txtValue.Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decValue))
                {
                    return decValue;
                }
                return DBNull.Value;
            }
            // DBNull is passed on as null, which Convert.ToString turns into an empty string, so
            // NULL shows as a blank box; a decimal 2.50 shows as "2.50".
            set { txtValue.Text = Convert.ToString(value is DBNull ? null : value, CultureInfo.InvariantCulture); }
        }
    }
}
