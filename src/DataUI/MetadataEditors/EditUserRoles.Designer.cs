namespace SYTAREX.DataUI.MetadataEditors
{
    partial class EditUserRoles
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditUserRoles));
            this.plasticToolStrip1 = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.cmdApply = new System.Windows.Forms.ToolStripButton();
            this.split = new System.Windows.Forms.SplitContainer();
            this.lstUsers = new System.Windows.Forms.ListBox();
            this.roles = new SYTAREX.DataUI.Editors.RoleList();
            this.plasticToolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split)).BeginInit();
            this.split.Panel1.SuspendLayout();
            this.split.Panel2.SuspendLayout();
            this.split.SuspendLayout();
            this.SuspendLayout();
            // 
            // plasticToolStrip1
            // 
            this.plasticToolStrip1.AutoSize = false;
            this.plasticToolStrip1.ClickThrough = true;
            this.plasticToolStrip1.Font = new System.Drawing.Font("Calibri", 10F);
            this.plasticToolStrip1.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.plasticToolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.plasticToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdApply});
            this.plasticToolStrip1.Location = new System.Drawing.Point(0, 0);
            this.plasticToolStrip1.Name = "plasticToolStrip1";
            this.plasticToolStrip1.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.BlackAndWhite;
            this.plasticToolStrip1.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.plasticToolStrip1.ShowButtonAlways = false;
            this.plasticToolStrip1.Size = new System.Drawing.Size(666, 30);
            this.plasticToolStrip1.SuppressHighlighting = false;
            this.plasticToolStrip1.TabIndex = 0;
            this.plasticToolStrip1.Text = "plasticToolStrip1";
            // 
            // cmdApply
            // 
            this.cmdApply.Image = global::SYTAREX.Data.Properties.Resources.FileSave;
            this.cmdApply.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdApply.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdApply.Name = "cmdApply";
            this.cmdApply.Size = new System.Drawing.Size(59, 22);
            this.cmdApply.Text = "Apply";
            this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
            // 
            // split
            // 
            this.split.BackColor = System.Drawing.Color.DarkGray;
            this.split.Dock = System.Windows.Forms.DockStyle.Fill;
            this.split.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.split.Location = new System.Drawing.Point(0, 30);
            this.split.Name = "split";
            // 
            // split.Panel1
            // 
            this.split.Panel1.Controls.Add(this.lstUsers);
            // 
            // split.Panel2
            // 
            this.split.Panel2.Controls.Add(this.roles);
            this.split.Size = new System.Drawing.Size(666, 252);
            this.split.SplitterDistance = 150;
            this.split.TabIndex = 1;
            // 
            // lstUsers
            // 
            this.lstUsers.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstUsers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstUsers.FormattingEnabled = true;
            this.lstUsers.IntegralHeight = false;
            this.lstUsers.Location = new System.Drawing.Point(0, 0);
            this.lstUsers.Name = "lstUsers";
            this.lstUsers.Size = new System.Drawing.Size(150, 252);
            this.lstUsers.TabIndex = 0;
            this.lstUsers.SelectedIndexChanged += new System.EventHandler(this.lstUsers_SelectedIndexChanged);
            // 
            // roles
            // 
            this.roles.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.roles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.roles.Location = new System.Drawing.Point(0, 0);
            this.roles.Name = "roles";
            this.roles.Size = new System.Drawing.Size(512, 252);
            this.roles.TabIndex = 0;
            this.roles.Value = "";
            // 
            // EditUserRoles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(666, 282);
            this.Controls.Add(this.split);
            this.Controls.Add(this.plasticToolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "EditUserRoles";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "EditUserRoles";
            this.plasticToolStrip1.ResumeLayout(false);
            this.plasticToolStrip1.PerformLayout();
            this.split.Panel1.ResumeLayout(false);
            this.split.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split)).EndInit();
            this.split.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private SYTAREX.UI.Plastic.PlasticToolStrip plasticToolStrip1;
        private System.Windows.Forms.ToolStripButton cmdApply;
        private System.Windows.Forms.SplitContainer split;
        private System.Windows.Forms.ListBox lstUsers;
        private SYTAREX.DataUI.Editors.RoleList roles;
    }
}
