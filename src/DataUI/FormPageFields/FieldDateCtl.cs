/*
 * Wraps a nullable date picker as a form field. Value reads and writes the picker's value
 * directly, and the picker's Enter and Leave events become DoGotFocus and DoLostFocus calls on the
 * base.
 */
using System;

using System.Windows.Forms;

namespace SYTAREX.DataUI.FormPageFields
{
    public partial class FieldDate : FieldBase
    {

        public FieldDate()
        {
            InitializeComponent();
        }

        #region FieldBase Members
        /// <summary>
        /// No conversion happens here, so the object passed in must be something the picker's Value
        /// accepts.
        /// </summary>
        public override object Value
        {
            get
            {
                return datePicker.Value;
            }
            set
            {
                datePicker.Value = value;
            }
        }
        #endregion        

        private void datePicker_Enter(object sender, EventArgs e)
        {
            DoGotFocus();
        }

        private void datePicker_Leave(object sender, EventArgs e)
        {
            DoLostFocus();
        }
    }
}
