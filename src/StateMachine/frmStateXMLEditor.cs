/*
 * Provides a dialog for editing a table's state machine XML as plain text in a monospaced,
 * non-wrapping text box that accepts tabs. The caller sets and reads Editor.XML around ShowDialog,
 * and the buttons' DialogResult values close the form with OK or Cancel.
 */
using System;
using System.Windows.Forms;

namespace sytarexStateMachine
{
    /// <summary>
    /// A text box that holds a table's state machine XML.
    /// </summary>
    public class StateXMLEditor : TextBox
    {
        public StateXMLEditor()
        {
            this.Multiline = true;
            this.ScrollBars = ScrollBars.Both;
            this.WordWrap = false;
            this.AcceptsTab = true;
            this.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
        }

        public string XML
        {
            get { return this.Text; }
            // A null value becomes empty text.
            set { this.Text = value ?? ""; }
        }
    }

    /// <summary>
    /// Dialog in which the state machine XML of a table is edited; OK keeps the edit.
    /// </summary>
    public class frmStateXMLEditor : Form
    {
        public StateXMLEditor Editor;
        private Panel panelButtons;
        private Button cmdOK;
        private Button cmdCancel;

        public frmStateXMLEditor()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Editor = new StateXMLEditor();
            this.panelButtons = new Panel();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            // 
            // Editor
            // 
            this.Editor.Dock = DockStyle.Fill;
            this.Editor.Name = "Editor";
            // 
            // panelButtons
            // 
            this.cmdOK.Text = "OK";
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.Dock = DockStyle.Right;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Dock = DockStyle.Right;
            this.panelButtons.Controls.Add(this.cmdOK);
            this.panelButtons.Controls.Add(this.cmdCancel);
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Height = 28;
            // 
            // frmStateXMLEditor
            // 
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(600, 420);
            this.Controls.Add(this.Editor);
            this.Controls.Add(this.panelButtons);
            this.MinimizeBox = false;
            this.Name = "frmStateXMLEditor";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "State Machine XML";
        }
    }
}
