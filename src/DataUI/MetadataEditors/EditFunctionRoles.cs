/*
 * Modal editor for the MDFunctionRoles table, with function names on the left and role checkboxes
 * on the right. Selecting a function loads its roles into the role list. Save writes the checked
 * roles for the selected function, and Add and Delete insert or remove a function row directly in
 * the database. The static ShowDialog fills the form in the order it needs, shows it, and
 * refreshes the engine's cache after it closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using SYTAREX.UI.Plastic;
using SYTAREX.DataUI.Editors;

namespace SYTAREX.DataUI.MetadataEditors
{
    public class EditFunctionRoles : Form
    {
        private System.ComponentModel.IContainer components;
        private SplitContainer split;
        private ListBox lstFunctions;
        private RoleList roles;
        private ToolStripButton cmdApply;
        private PlasticToolStrip plasticToolStrip1;
        private ToolStripLabel toolStripLabel1;
        private ToolStripButton cmdAdd;
        private ToolStripButton cmdDelete;
        private ToolStripButton cmdRename;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton cmdAddRole;

        private SYTAREX.Data.DataEngine _Engine;

        public EditFunctionRoles()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.split = new System.Windows.Forms.SplitContainer();
            this.lstFunctions = new System.Windows.Forms.ListBox();
            this.roles = new SYTAREX.DataUI.Editors.RoleList();
            this.plasticToolStrip1 = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.cmdApply = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.cmdAdd = new System.Windows.Forms.ToolStripButton();
            this.cmdDelete = new System.Windows.Forms.ToolStripButton();
            this.cmdRename = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdAddRole = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.split)).BeginInit();
            this.split.Panel1.SuspendLayout();
            this.split.Panel2.SuspendLayout();
            this.split.SuspendLayout();
            this.plasticToolStrip1.SuspendLayout();
            this.SuspendLayout();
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
            this.split.Panel1.Controls.Add(this.lstFunctions);
            // 
            // split.Panel2
            // 
            this.split.Panel2.Controls.Add(this.roles);
            this.split.Size = new System.Drawing.Size(717, 294);
            this.split.SplitterDistance = 150;
            this.split.TabIndex = 3;
            // 
            // lstFunctions
            // 
            this.lstFunctions.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstFunctions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstFunctions.FormattingEnabled = true;
            this.lstFunctions.IntegralHeight = false;
            this.lstFunctions.Location = new System.Drawing.Point(0, 0);
            this.lstFunctions.Name = "lstFunctions";
            this.lstFunctions.Size = new System.Drawing.Size(150, 294);
            this.lstFunctions.TabIndex = 0;
            this.lstFunctions.SelectedIndexChanged += new System.EventHandler(this.lstFunctions_SelectedIndexChanged);
            // 
            // roles
            // 
            this.roles.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.roles.CheckBoxes = true;
            this.roles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.roles.Location = new System.Drawing.Point(0, 0);
            this.roles.Name = "roles";
            this.roles.Size = new System.Drawing.Size(563, 294);
            this.roles.TabIndex = 0;
            this.roles.UseCompatibleStateImageBehavior = false;
            this.roles.Value = "";
            this.roles.View = System.Windows.Forms.View.List;
            // 
            // plasticToolStrip1
            // 
            this.plasticToolStrip1.AutoSize = false;
            this.plasticToolStrip1.ClickThrough = true;
            this.plasticToolStrip1.Font = new System.Drawing.Font("Calibri", 10F);
            this.plasticToolStrip1.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.plasticToolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.plasticToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdApply,
            this.toolStripLabel1,
            this.cmdAdd,
            this.cmdDelete,
            this.cmdRename,
            this.toolStripSeparator1,
            this.cmdAddRole});
            this.plasticToolStrip1.Location = new System.Drawing.Point(0, 0);
            this.plasticToolStrip1.Name = "plasticToolStrip1";
            this.plasticToolStrip1.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Silver;
            this.plasticToolStrip1.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.plasticToolStrip1.ShowButtonAlways = false;
            this.plasticToolStrip1.Size = new System.Drawing.Size(717, 30);
            this.plasticToolStrip1.SuppressHighlighting = false;
            this.plasticToolStrip1.TabIndex = 2;
            this.plasticToolStrip1.Text = "plasticToolStrip1";
            // 
            // cmdApply
            // 
            this.cmdApply.Image = SYTAREX.Data.Properties.Resources.FileSave;
            this.cmdApply.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdApply.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdApply.Name = "cmdApply";
            this.cmdApply.Size = new System.Drawing.Size(54, 22);
            this.cmdApply.Text = "Save";
            this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(23, 22);
            this.toolStripLabel1.Text = "     ";
            // 
            // cmdAdd
            // 
            this.cmdAdd.Image = SYTAREX.Data.Properties.Resources.RecordAdd;
            this.cmdAdd.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdAdd.Name = "cmdAdd";
            this.cmdAdd.Size = new System.Drawing.Size(101, 22);
            this.cmdAdd.Text = "Add Function";
            this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
            // 
            // cmdDelete
            // 
            this.cmdDelete.Image = SYTAREX.Data.Properties.Resources.RecordDelete;
            this.cmdDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdDelete.Name = "cmdDelete";
            this.cmdDelete.Size = new System.Drawing.Size(117, 22);
            this.cmdDelete.Text = "Delete Function";
            this.cmdDelete.Click += new System.EventHandler(this.cmdDelete_Click);
            // 
            // cmdRename
            // 
            this.cmdRename.Image = SYTAREX.Data.Properties.Resources.Rename;
            this.cmdRename.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdRename.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdRename.Name = "cmdRename";
            this.cmdRename.Size = new System.Drawing.Size(126, 22);
            this.cmdRename.Text = "Rename Function";
            this.cmdRename.Visible = false;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // cmdAddRole
            // 
            this.cmdAddRole.Image = SYTAREX.Data.Properties.Resources.RoleAdd;
            this.cmdAddRole.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAddRole.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdAddRole.Name = "cmdAddRole";
            this.cmdAddRole.Size = new System.Drawing.Size(82, 22);
            this.cmdAddRole.Text = "New Role";
            this.cmdAddRole.Click += new System.EventHandler(this.cmdAddRole_Click);
            // 
            // EditFunctionRoles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(717, 324);
            this.Controls.Add(this.split);
            this.Controls.Add(this.plasticToolStrip1);
            this.Name = "EditFunctionRoles";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Function Roles";
            this.split.Panel1.ResumeLayout(false);
            this.split.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split)).EndInit();
            this.split.ResumeLayout(false);
            this.plasticToolStrip1.ResumeLayout(false);
            this.plasticToolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// roles.Init must run before SelectFunction("") because selecting an item fires
        /// SelectedIndexChanged, which asks the role list for that function's roles. The cache
        /// refresh runs whether or not anything was saved.
        /// </summary>
        public static void ShowDialog(SYTAREX.Data.DataEngine Engine)
        {
            using (EditFunctionRoles form = new EditFunctionRoles())
            {
                form._Engine = Engine;
                form.roles.Init(Engine);
                form.FetchFunctionList();
                form.SelectFunction("");
                form.ShowDialog();
                Engine.RefreshCache();
            }
        }

        /// <summary>
        /// Adds to the existing items without removing any first, so it is called only once, while
        /// the form is being set up.
        /// </summary>
        private void FetchFunctionList()
        {
            DataTable tblFunctions = _Engine.ExecuteTableReader("select FunctionName from MDFunctionRoles order by FunctionName", "MDFunctionRoles");
            this.lstFunctions.ClearSelected();
            foreach (DataRow dr in tblFunctions.Rows)
            {
                this.lstFunctions.Items.Add(dr["FunctionName"]);
            }
        }

        /// <summary>
        /// An empty name selects the first item. Otherwise the first case-insensitive match is
        /// selected. No match, or an empty list, leaves the selection as it was.
        /// </summary>
        private void SelectFunction(string FunctionName)
        {
            if (this.lstFunctions.Items.Count > 0)
            {
                if (FunctionName.Length == 0)
                {
                    this.lstFunctions.SelectedIndex = 0;
                    return;
                }

                foreach (string item in this.lstFunctions.Items)
                {
                    if (string.Compare(item, FunctionName, true) == 0)
                    {
                        this.lstFunctions.SelectedItem = item;
                        return;
                    }
                }
            }
        }

        private void cmdAdd_Click(object sender, EventArgs e)
        {
            string name;

            string btnOK = "Add";
            
            // An empty result from the input box ends the add without any change.
            name = SYTAREX.UI.Dialogs.InputBox.ShowDialog("Add Function", "Enter the new function name:", "", btnOK, "Cancel");
            
            if (name.Length == 0)
                return;

            // The duplicate check runs against the names in the list, ignoring case, so "Edit"
            // blocks "edit".
            if (FunctionExists(name))
            {
                MessageBox.Show(string.Format("There is already a function called {0}.", name), "Add Function",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            _Engine.ExecuteNonQuery("insert into MDFunctionRoles (FunctionName) values (@FunctionName)", name);
            this.lstFunctions.Items.Add(name);
            // Setting Sorted re-sorts the list, so the new name lands in alphabetical order before
            // it is selected.
            this.lstFunctions.Sorted = true;
            SelectFunction(name);
            this.roles.SelectFunctionRoles(this.lstFunctions.Text);
        }

        bool FunctionExists(string FunctionName)
        {
            foreach (string item in this.lstFunctions.Items)
            {
                if (0 == string.Compare(item, FunctionName, true))
                    return true;
            }
            return false;               
        }


        private void lstFunctions_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateToolbarState();
            this.roles.SelectFunctionRoles(this.lstFunctions.Text);
        }

        /// <summary>
        /// Writes the checked roles for whatever name is selected, and overwrites that row's
        /// previous Roles value.
        /// </summary>
        private void cmdApply_Click(object sender, EventArgs e)
        {
            _Engine.ExecuteNonQuery("update MDFunctionRoles set Roles=@Roles where FunctionName=@FunctionName", this.roles.SelectedRoles, this.lstFunctions.Text);
        }

        private void cmdAddRole_Click(object sender, EventArgs e)
        {
            if (frmAddRole.DoAddNewRole(_Engine) == DialogResult.OK)
            {
                this.roles.RefreshRoleList();
            }
        }

        private void cmdDelete_Click(object sender, EventArgs e)
        {
            if (DeleteMessageBox.ShowDialog("Are you sure you want to delete this function and all of its assigned roles?", "Delete Role") == DialogResult.OK)
            {
                // Deletes by the selected name, then removes the item and falls back to the first
                // function in the list.
                _Engine.ExecuteNonQuery("delete from MDFunctionRoles where FunctionName=@FunctionName", this.lstFunctions.Text);
                this.lstFunctions.Items.Remove(this.lstFunctions.SelectedItem);
                SelectFunction("");
            }
        }

        /// <summary>
        /// Delete is enabled only while a function is selected.
        /// </summary>
        void UpdateToolbarState()
        {
            this.cmdDelete.Enabled = this.lstFunctions.SelectedItem != null;
        }
    }
}
