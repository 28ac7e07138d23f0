using SYTAREX.Data.Properties;
using SYTAREX.UI.Plastic;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.DataUI.MetadataEditors
{
    /// <summary>
    /// Edits the MDParameters rows in a grid. Save writes them through the engine, and the metadata
    /// cache is refreshed when the dialog closes.
    /// </summary>
    public class EditParameters : Form
    {
        private SYTAREX.Data.MetadataCache _metadataCache;

        private IContainer components;
        private DataGridView gridParams;
        private SYTAREX.UI.Plastic.PlasticToolStrip toolbar;
        private ToolStripButton cmdSave;
        protected ToolStripButton cmdClose;
        private DataGridViewTextBoxColumn colParameter;
        private DataGridViewTextBoxColumn colValue;
        private ToolStripLabel toolStripSeparator1;
        private ToolStripButton cmdAdd;

        public EditParameters()
        {
            this.InitializeComponent();
        }

        public static void ShowDialog(SYTAREX.Data.MetadataCache metadataCache)
        {
            using (var dlg = new EditParameters())
            {
                dlg._metadataCache = metadataCache;
                // KeyInfo loads the table's key columns along with the rows.
                DataTable dtMDParameters = metadataCache.Engine.OpenQuery("select * from MDParameters", "MDParameters", CommandBehavior.KeyInfo);
                dlg.gridParams.DataSource = dtMDParameters;
                dlg.gridParams.Columns[0].HeaderText = "Parameter";
                dlg.gridParams.Columns[0].Frozen = true;
                dlg.gridParams.Columns[0].ReadOnly = true;
                dlg.gridParams.Columns[0].DefaultCellStyle.BackColor = Color.WhiteSmoke;
                dlg.gridParams.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;

                dlg.ShowDialog();
                // The refresh runs however the dialog closed. Edits never saved are lost with the
                // DataTable.
                metadataCache.RefreshCache();
            }
        }

        private void gridParams_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // The grid's EditMode is EditOnKeystroke, so this starts editing on a click as well.
            this.gridParams.BeginEdit(false);
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            // Writes every pending change in the table. Save can be pressed more than once.
            _metadataCache.Engine.UpdateDataTable(this.gridParams.DataSource as DataTable, null, false);
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            // Closes without writing. Unsaved rows are dropped when the dialog's table is
            // released.
            this.Close();
        }

        private void cmdAdd_Click(object sender, EventArgs e)
        {
            string caption = "Add Parameter";
            string newName = SYTAREX.UI.Dialogs.InputBox.ShowDialog(caption, "Enter the name of the new parameter:", "", caption, "Cancel");
            // An empty name adds no row.
            if (newName.Length == 0)
                return;
            (gridParams.DataSource as DataTable).Rows.Add(new Object[] { newName, "" });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EditParameters));
            this.gridParams = new DataGridView();
            this.colParameter = new DataGridViewTextBoxColumn();
            this.colValue = new DataGridViewTextBoxColumn();
            this.toolbar = new PlasticToolStrip();
            this.cmdSave = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripLabel();
            this.cmdAdd = new ToolStripButton();
            this.cmdClose = new ToolStripButton();
            ((ISupportInitialize)this.gridParams).BeginInit();
            this.toolbar.SuspendLayout();
            base.SuspendLayout();
            this.gridParams.AllowUserToAddRows = false;
            this.gridParams.AllowUserToDeleteRows = false;
            this.gridParams.AllowUserToResizeRows = false;
            this.gridParams.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.gridParams.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.gridParams.BorderStyle = BorderStyle.None;
            this.gridParams.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridParams.Columns.AddRange(new DataGridViewColumn[] { this.colParameter, this.colValue });
            this.gridParams.Dock = DockStyle.Fill;
            this.gridParams.EditMode = DataGridViewEditMode.EditOnKeystroke;
            this.gridParams.Location = new Point(0, 30);
            this.gridParams.MultiSelect = false;
            this.gridParams.Name = "gridParams";
            this.gridParams.RowHeadersVisible = false;
            this.gridParams.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gridParams.ShowCellErrors = false;
            this.gridParams.ShowCellToolTips = false;
            this.gridParams.ShowEditingIcon = false;
            this.gridParams.ShowRowErrors = false;
            this.gridParams.Size = new Size(0x203, 0x159);
            this.gridParams.TabIndex = 0;
            this.gridParams.CellContentClick += new DataGridViewCellEventHandler(this.gridParams_CellContentClick);
            this.colParameter.DataPropertyName = "Name";
            this.colParameter.Frozen = true;
            this.colParameter.HeaderText = "Parameter";
            this.colParameter.Name = "colParameter";
            this.colParameter.ReadOnly = true;
            this.colParameter.Width = 80;
            this.colValue.DataPropertyName = "Value";
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.colValue.DefaultCellStyle = dataGridViewCellStyle2;
            this.colValue.HeaderText = "Value";
            this.colValue.Name = "colValue";
            this.colValue.Width = 0x3b;
            this.toolbar.AutoSize = false;
            this.toolbar.ClickThrough = true;
            this.toolbar.Font = new Font("Segoe UI", 9f);
            this.toolbar.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolbar.GripStyle = ToolStripGripStyle.Hidden;
            this.toolbar.Items.AddRange(new ToolStripItem[] { this.cmdSave, this.cmdClose, this.toolStripSeparator1, this.cmdAdd });
            this.toolbar.Location = new Point(0, 0);
            this.toolbar.Name = "toolbar";
            this.toolbar.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.VisualStudio2013;
            this.toolbar.Padding = new Padding(3, 3, 3, 2);
            this.toolbar.ShowButtonAlways = false;
            this.toolbar.ShowDropButtonAlways = false;
            this.toolbar.Size = new Size(0x203, 30);
            this.toolbar.SuppressHighlighting = false;
            this.toolbar.TabIndex = 1;
            this.toolbar.Text = "plasticToolStrip1";
            this.cmdSave.Image = Resources.FileSave;
            this.cmdSave.ImageScaling = ToolStripItemImageScaling.None;
            this.cmdSave.ImageTransparentColor = Color.Magenta;
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new Size(0x33, 0x16);
            this.cmdSave.Text = "Save";
            this.cmdSave.Click += new EventHandler(this.cmdSave_Click);
            this.toolStripSeparator1.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(0x10, 0x16);
            this.toolStripSeparator1.Text = "   ";
            this.cmdAdd.Image = Resources.RecordAdd;
            this.cmdAdd.ImageScaling = ToolStripItemImageScaling.None;
            this.cmdAdd.ImageTransparentColor = Color.Magenta;
            this.cmdAdd.Name = "cmdAdd";
            this.cmdAdd.Size = new Size(0x6a, 0x16);
            this.cmdAdd.Text = "Add Parameter";
            this.cmdAdd.Click += new EventHandler(this.cmdAdd_Click);
            this.cmdClose.Image = Resources.FileClose;
            this.cmdClose.ImageScaling = ToolStripItemImageScaling.None;
            this.cmdClose.ImageTransparentColor = Color.Magenta;
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new Size(0x42, 0x16);
            this.cmdClose.Text = "Discard";
            this.cmdClose.Click += new EventHandler(this.cmdClose_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x203, 0x177);
            base.Controls.Add(this.gridParams);
            base.Controls.Add(this.toolbar);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "EditParameters";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Parameter Editor";
            ((ISupportInitialize)this.gridParams).EndInit();
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
