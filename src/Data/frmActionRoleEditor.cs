/*
 * Modal dialog that edits which roles may perform each named action, stored as a single
 * action-role string. EditActionRoles parses the incoming string into a dictionary, adds any
 * missing default actions and lists the action names. Picking an action first writes back the
 * roles checked for the previous action, then shows the roles of the new one. Save rebuilds the
 * string from the dictionary and closes the dialog; closing it any other way returns the input
 * string unchanged.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.UI.Popups;
using System.ComponentModel;
using System.Drawing;
using System;
using SYTAREX.DataUI.Editors;
using SYTAREX.UI.Plastic;

namespace SYTAREX.Data
{
    class frmActionRoleEditor : Form
    {
		private System.ComponentModel.IContainer components = null;

		// UI Control defs.
		private ListBox lstActions;
		private RoleList Roles;
		private Panel panelActions;
		private Panel panelAddAction;
		private PictureBox picActionAdd;
		private TextBox txtNewAction;
		private ToolStripButton cmdSave;
		private ToolStripLabel toolStripSeparator1;
		private PlasticToolStrip toolbar;

		public string ActionRoleList = "";
        /// <summary>
        /// Maps each action name to the role names checked for it; the role list edits only the
        /// selected action's entry.
        /// </summary>
        internal Dictionary<string, string[]> _colActionRoles = new Dictionary<string, string[]>();
        /// <summary>
        /// Empty until the first action is picked, so SaveCurrent has nothing to write back before
        /// then.
        /// </summary>
        private string _strCurrentAction = "";

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region " Windows Form Designer generated code "
		private void InitializeComponent()
		{
			this.lstActions = new System.Windows.Forms.ListBox();
			this.panelActions = new System.Windows.Forms.Panel();
			this.panelAddAction = new System.Windows.Forms.Panel();
			this.txtNewAction = new System.Windows.Forms.TextBox();
			this.picActionAdd = new System.Windows.Forms.PictureBox();
			this.Roles = new SYTAREX.DataUI.Editors.RoleList();
			this.cmdSave = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripLabel();
			this.toolbar = new SYTAREX.UI.Plastic.PlasticToolStrip();
			this.panelActions.SuspendLayout();
			this.panelAddAction.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picActionAdd)).BeginInit();
			this.toolbar.SuspendLayout();
			this.SuspendLayout();
			// 
			// lstActions
			// 
			this.lstActions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstActions.FormattingEnabled = true;
			this.lstActions.IntegralHeight = false;
			this.lstActions.Location = new System.Drawing.Point(0, 0);
			this.lstActions.Name = "lstActions";
			this.lstActions.Size = new System.Drawing.Size(155, 276);
			this.lstActions.TabIndex = 3;
			this.lstActions.SelectedIndexChanged += new System.EventHandler(this.lstActions_SelectedIndexChanged);
			// 
			// panelActions
			// 
			this.panelActions.Controls.Add(this.lstActions);
			this.panelActions.Controls.Add(this.panelAddAction);
			this.panelActions.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelActions.Location = new System.Drawing.Point(0, 30);
			this.panelActions.Name = "panelActions";
			this.panelActions.Size = new System.Drawing.Size(155, 298);
			this.panelActions.TabIndex = 5;
			// 
			// panelAddAction
			// 
			this.panelAddAction.Controls.Add(this.txtNewAction);
			this.panelAddAction.Controls.Add(this.picActionAdd);
			this.panelAddAction.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelAddAction.Location = new System.Drawing.Point(0, 276);
			this.panelAddAction.Name = "panelAddAction";
			this.panelAddAction.Size = new System.Drawing.Size(155, 22);
			this.panelAddAction.TabIndex = 0;
			// 
			// txtNewAction
			// 
			this.txtNewAction.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtNewAction.Location = new System.Drawing.Point(0, 0);
			this.txtNewAction.Name = "txtNewAction";
			this.txtNewAction.Size = new System.Drawing.Size(135, 20);
			this.txtNewAction.TabIndex = 1;
			// 
			// picActionAdd
			// 
			this.picActionAdd.Dock = System.Windows.Forms.DockStyle.Right;
			this.picActionAdd.Image = global::SYTAREX.Data.Properties.Resources.ActionAdd;
			this.picActionAdd.Location = new System.Drawing.Point(135, 0);
			this.picActionAdd.Name = "picActionAdd";
			this.picActionAdd.Size = new System.Drawing.Size(20, 22);
			this.picActionAdd.TabIndex = 2;
			this.picActionAdd.TabStop = false;
			// 
			// Roles
			// 
			this.Roles.CheckBoxes = true;
			this.Roles.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Roles.Location = new System.Drawing.Point(155, 30);
			this.Roles.Name = "Roles";
			this.Roles.SelectedRolesArray = new string[0];
			this.Roles.Size = new System.Drawing.Size(404, 298);
			this.Roles.TabIndex = 4;
			this.Roles.UseCompatibleStateImageBehavior = false;
			this.Roles.Value = "";
			this.Roles.View = System.Windows.Forms.View.List;
			// 
			// cmdSave
			// 
			this.cmdSave.Image = global::SYTAREX.Data.Properties.Resources.FileSave;
			this.cmdSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.cmdSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.cmdSave.Name = "cmdSave";
			this.cmdSave.Size = new System.Drawing.Size(51, 22);
			this.cmdSave.Text = "Save";
			this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(16, 22);
			this.toolStripSeparator1.Text = "   ";
			// 
			// toolbar
			// 
			this.toolbar.AutoSize = false;
			this.toolbar.ClickThrough = true;
			this.toolbar.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.toolbar.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.toolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdSave,
            this.toolStripSeparator1});
			this.toolbar.Location = new System.Drawing.Point(0, 0);
			this.toolbar.Name = "toolbar";
			this.toolbar.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.VS2008;
			this.toolbar.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
			this.toolbar.ShowButtonAlways = false;
			this.toolbar.ShowDropButtonAlways = false;
			this.toolbar.Size = new System.Drawing.Size(559, 30);
			this.toolbar.SuppressHighlighting = false;
			this.toolbar.TabIndex = 2;
			this.toolbar.Text = "plasticToolStrip1";
			// 
			// frmActionRoleEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(559, 328);
			this.Controls.Add(this.Roles);
			this.Controls.Add(this.panelActions);
			this.Controls.Add(this.toolbar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmActionRoleEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Action Role Editor";
			this.panelActions.ResumeLayout(false);
			this.panelAddAction.ResumeLayout(false);
			this.panelAddAction.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picActionAdd)).EndInit();
			this.toolbar.ResumeLayout(false);
			this.toolbar.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public frmActionRoleEditor()
        {


            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Roles.Init runs before any action is selected so that the list has its roles ready. The
        /// returned ActionRoleList is rewritten only by cmdSave_Click.
        /// </summary>
        public static string EditActionRoles(AdvancedDataEngine Egine, string Value)
        {
            using (frmActionRoleEditor frm = new frmActionRoleEditor())
            {
                frm.ActionRoleList = Value;
                frm.Roles.Init(Egine);

                frm._colActionRoles = MetadataTable.LoadActionRoles(frm.ActionRoleList);
                frm.LoadActions();

                frm.ShowDialog();
                return frm.ActionRoleList;
            }
        }

        /// <summary>
        /// Make sure we have the default action and then load up the list box with the action names
        /// </summary>
        /// <remarks></remarks>
        private void LoadActions()
        {
            // Defaults are added only when missing, so roles already loaded for View, Add, Edit or
            // Delete are kept; a new default starts with no roles.
            if (!_colActionRoles.ContainsKey("View"))
            {
                _colActionRoles.Add("View", new string[] { });
            }
            if (!_colActionRoles.ContainsKey("Add"))
            {
                _colActionRoles.Add("Add", new string[] { });
            }
            if (!_colActionRoles.ContainsKey("Edit"))
            {
                _colActionRoles.Add("Edit", new string[] { });
            }
            if (!_colActionRoles.ContainsKey("Delete"))
            {
                _colActionRoles.Add("Delete", new string[] { });
            }

            lstActions.Items.Clear();
            foreach (string Action in _colActionRoles.Keys)
            {
                lstActions.Items.Add(Action);
            }
        }

        /// <summary>
        /// Save current list
        /// Get the new action from the list box
        /// load the associated role list for the action.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks></remarks>
        private void lstActions_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Writing back before _strCurrentAction changes files the checked roles under the
            // action being left; otherwise they would be lost.
            SaveCurrent();
            this._strCurrentAction = lstActions.Text;
            this.Roles.SelectedRolesArray = this._colActionRoles[this._strCurrentAction];
        }

        #region "Helpers"
        /// <summary>
        /// Construct the action role list string from the internal action roles structure.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks></remarks>
        private void cmdSave_Click(object sender, System.EventArgs e)
        {
            // Catches roles checked for the selected action that no list change has written back
            // yet.
            SaveCurrent();
            System.Text.StringBuilder sbActionRoleList = new System.Text.StringBuilder();

            foreach (string strAction in this._colActionRoles.Keys)
            {
                string[] astrRoles = this._colActionRoles[strAction];
                // Actions with no roles are left out of the string, so the defaults reappear only
                // through LoadActions.
                if (astrRoles.Length > 0)
                {
                    if (sbActionRoleList.Length > 0)
                    {
                        sbActionRoleList.Append(";");
                    }
                    // For example, View with Admin and User, Edit with none and Delete with Admin
                    // gives "View:Admin,User;Delete:Admin".
                    sbActionRoleList.Append(string.Format("{0}:{1}", strAction, string.Join(",", this._colActionRoles[strAction])));
                }
            }

            this.ActionRoleList = sbActionRoleList.ToString();

            this.Close();
        }

        private void SaveCurrent()
        {
            if (_strCurrentAction.Length > 0)
            {
                this._colActionRoles[this._strCurrentAction] = Roles.SelectedRolesArray;
            }
        }
        #endregion

    }

}
