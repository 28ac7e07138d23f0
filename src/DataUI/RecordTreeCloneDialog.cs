/*
 * Asks how many copies of a node to make. The caller sets NodeName to word the prompt and reads
 * NumClones after the dialog closes.
 */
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

        public RecordTreeCloneDialog()
        {
            label.SetBounds(12, 12, 260, 20);
            numClones.SetBounds(12, 36, 80, 20);
            // The NumericUpDown keeps its Value within these bounds, so NumClones always lies from
            // 1 to 1000.
            numClones.Minimum = 1;
            numClones.Maximum = 1000;
            SYTAREX.UI.Dialogs.InputBox.Arrange(this, "Clone", 284, 72, "OK", "Cancel", label, numClones);
        }

        public string NodeName
        {
            // Write-only: setting it rewrites the prompt, for example "Number of copies of
            // Tasks:".
            set { label.Text = string.Format("Number of copies of {0}:", value); }
        }

        public int NumClones
        {
            get { return (int)numClones.Value; }
        }
    }
}
