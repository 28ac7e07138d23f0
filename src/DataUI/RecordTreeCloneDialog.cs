using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// Asks how many copies of a RecordTree node to make
    /// </summary>
    public class RecordTreeCloneDialog : Form
    {
        private Label label = new Label();
        private NumericUpDown numClones = new NumericUpDown();
        private Button cmdOK = new Button();
        private Button cmdCancel = new Button();

        public RecordTreeCloneDialog()
        {
            label.SetBounds(12, 12, 260, 20);
            numClones.SetBounds(12, 36, 80, 20);
            numClones.Minimum = 1;
            numClones.Maximum = 1000;
            cmdOK.SetBounds(116, 72, 75, 23);
            cmdOK.Text = "OK";
            cmdOK.DialogResult = DialogResult.OK;
            cmdCancel.SetBounds(197, 72, 75, 23);
            cmdCancel.Text = "Cancel";
            cmdCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { label, numClones, cmdOK, cmdCancel });
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            ClientSize = new Size(284, 107);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Clone";
        }

        public string NodeName
        {
            set { label.Text = string.Format("Number of copies of {0}:", value); }
        }

        public int NumClones
        {
            get { return (int)numClones.Value; }
        }
    }
}
