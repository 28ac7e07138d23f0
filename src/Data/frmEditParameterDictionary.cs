/*
 * Loads "name=value" pairs split on ';' into a two-column grid, shows the form as a modal dialog,
 * and on OK joins the grid's named rows back into that format. The grid and the OK and Cancel
 * buttons are built once by InitializeComponent; EditParameters clears the rows on every call, so
 * one form can edit several strings in turn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SYTAREX.Services;

namespace SYTAREX.DataUI.MetadataEditors
{
    /// <summary>
    /// Edits a parameter dictionary written as "name=value;name2=value2" (a field's ExtMetadata)
    /// in a two-column grid.
    /// </summary>
    public class frmEditParameterDictionary : Form
    {
        private DataGridView gridParams;
        private DataGridViewTextBoxColumn colName;
        private DataGridViewTextBoxColumn colValue;
        private Panel panelButtons;
        private Button cmdOK;
        private Button cmdCancel;

        public frmEditParameterDictionary()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.gridParams = new DataGridView();
            this.colName = new DataGridViewTextBoxColumn();
            this.colValue = new DataGridViewTextBoxColumn();
            this.panelButtons = new Panel();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            // 
            // gridParams
            // 
            this.colName.HeaderText = "Parameter";
            this.colName.Name = "colName";
            this.colValue.HeaderText = "Value";
            this.colValue.Name = "colValue";
            this.colValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.gridParams.Columns.AddRange(new DataGridViewColumn[] { this.colName, this.colValue });
            this.gridParams.Dock = DockStyle.Fill;
            this.gridParams.Name = "gridParams";
            this.gridParams.AllowUserToAddRows = true;
            this.gridParams.AllowUserToDeleteRows = true;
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
            // frmEditParameterDictionary
            // 
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(480, 300);
            this.Controls.Add(this.gridParams);
            this.Controls.Add(this.panelButtons);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEditParameterDictionary";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Parameters";
        }

        /// <summary>
        /// Shows the pairs of Parameters for editing; OK gives the edited pairs (rows without a
        /// name are left out), Cancel gives Parameters unchanged.
        /// </summary>
        public string EditParameters(string Parameters)
        {
            string strName;
            string strValue;
            gridParams.Rows.Clear();
            // Null Parameters is read as an empty string, and pieces whose parsed name is empty,
            // such as the empty piece after a trailing ';', add no row.
            foreach (string strPair in (Parameters ?? "").Split(';'))
            {
                Utility.ParseKey(strPair, "=", out strName, out strValue);
                if (strName.Length > 0) { gridParams.Rows.Add(strName, strValue); }
            }

            // Cancel, or closing the window, returns Parameters exactly as passed in, null
            // included.
            if (ShowDialog() != DialogResult.OK)
                return Parameters;

            List<string> colPairs = new List<string>();
            foreach (DataGridViewRow row in gridParams.Rows)
            {
                // Names are trimmed but values are not, so rows " a "/"1" and ""/"2" give "a=1".
                strName = SafeDataCaster.ToString(row.Cells[0].Value, "").Trim();
                if (strName.Length > 0)
                    colPairs.Add(string.Format("{0}={1}", strName, SafeDataCaster.ToString(row.Cells[1].Value, "")));
            }
            return string.Join(";", colPairs);
        }
    }
}
