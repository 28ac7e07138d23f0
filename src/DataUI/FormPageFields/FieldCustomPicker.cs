using System;
using System.Windows.Forms;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// Text that the host fills: the button sends the message "CustomPicker" with the field's
    /// ExtMetadata through FieldSendMessage (FormPage.FieldMessage), and the host sets Value.
    /// </summary>
    public class FieldCustomPicker : FieldText
    {
        private Button cmdPick;

        public FieldCustomPicker()
        {
            this.cmdPick = new Button();
            this.cmdPick.Dock = DockStyle.Right;
            this.cmdPick.Name = "cmdPick";
            this.cmdPick.Text = "...";
            this.cmdPick.Width = 30;
            this.cmdPick.Click += delegate { DoSendMessage("CustomPicker", ExtMetadata); };
            this.Controls.Add(this.cmdPick);
        }
    }
}
