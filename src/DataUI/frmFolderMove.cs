using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.UI.Plastic;
using SYTAREX.Data.Properties;

namespace SYTAREX.DataUI
{
    public class frmFolderMove : System.Windows.Forms.Form
    {
        private SYTAREX.UI.Plastic.PlasticToolStrip toolbar;
        private ToolStripButton cmdCancel;
        public ToolStripButton cmdOK;
        public RecordTree treeMove;
        private IContainer components;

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
            this.toolbar = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.cmdOK = new System.Windows.Forms.ToolStripButton();
            this.cmdCancel = new System.Windows.Forms.ToolStripButton();
            this.treeMove = new SYTAREX.DataUI.RecordTree();
            this.toolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolbar
            // 
            this.toolbar.AutoSize = false;
            this.toolbar.ClickThrough = true;
            this.toolbar.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolbar.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdOK,
            this.cmdCancel});
            this.toolbar.Location = new System.Drawing.Point(0, 0);
            this.toolbar.Name = "toolbar";
            this.toolbar.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.VisualStudio;
            this.toolbar.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.toolbar.ShowButtonAlways = false;
            this.toolbar.ShowDropButtonAlways = false;
            this.toolbar.Size = new System.Drawing.Size(513, 30);
            this.toolbar.SuppressHighlighting = false;
            this.toolbar.TabIndex = 0;
            this.toolbar.Text = "plasticToolStrip1";
            // 
            // cmdOK
            // 
            this.cmdOK.Image = global::SYTAREX.Data.Properties.Resources.FolderMove;
            this.cmdOK.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(57, 22);
            this.cmdOK.Text = "Move";
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Image = global::SYTAREX.Data.Properties.Resources.ButtonCancel;
            this.cmdCancel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(63, 22);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // treeMove
            // 
            this.treeMove.AllowFolders = true;
            this.treeMove.AllowRootSelection = true;
            this.treeMove.ConfirmDelete = true;
            this.treeMove.DataIsValid = true;
            this.treeMove.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeMove.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeMove.Location = new System.Drawing.Point(0, 30);
            this.treeMove.Name = "treeMove";
            this.treeMove.RootCaption = "Database";
            this.treeMove.SelectedNode = null;
            this.treeMove.ShowRecordRevert = false;
            this.treeMove.ShowRecordSave = false;
            this.treeMove.Size = new System.Drawing.Size(513, 480);
            this.treeMove.TabIndex = 1;
            this.treeMove.TableName = "PCFolders";
            this.treeMove.ToolbarShowButtonsAlways = false;
            this.treeMove.ToolbarVisible = false;
            this.treeMove.UUIDPath = "$";
            this.treeMove.Value = "";
            this.treeMove.ViewName = "vwPCTree";
            // 
            // frmFolderMove
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(513, 510);
            this.ControlBox = false;
            this.Controls.Add(this.treeMove);
            this.Controls.Add(this.toolbar);
            this.Name = "frmFolderMove";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Move Folder";
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            this.ResumeLayout(false);

        }

        public frmFolderMove()
        {
            InitializeComponent();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
