/*
 * Numeric form field that right-aligns the text in its value box.
 */
using System.Windows.Forms;

namespace SYTAREX.DataUI.FormPageFields
{
    internal class FieldNumericAlignRight : FieldNumeric
    {

		public FieldNumericAlignRight()
        {
            txtValue.TextAlign = HorizontalAlignment.Right;
        }
    }
}
