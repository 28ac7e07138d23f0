/*
 * Provides a base form for editing one record through a DataBinder, with a toolbar for Save and
 * Discard, an optional print menu, Add Time and Add Reminder buttons, and an e-mail link button.
 * Derived forms fill in behaviour by overriding the virtual hooks and adding toolbar commands.
 * Saving runs Validate, then Update, then AcceptChanges, then notifies UpdateDelegate, sets
 * DialogResult to OK, releases the record and closes the form. Every other close path goes through
 * CloseRecord, which prompts about unsaved changes and can stop the close. Mode and UpdateDelegate
 * must be set before Select(binder) is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.UI.Popups;
using SYTAREX.UI.Plastic;
using SYTAREX.Services;
using SYTAREX.Data.Properties;

namespace SYTAREX.DataUI.Base
{
	/// <summary>
	/// Matches the signature of DataBinder.Updating so that the constructor can pass that event
	/// straight on to BeforeUpdatingEvent.
	/// </summary>
	public delegate void BeforeUpdatingEventHandel(SYTAREX.Data.DataBinder sender, SYTAREX.Data.DataBinder.UpdatingEventArgs e);

	public partial class baseRecordDetailForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton cmdEditCut;
		private System.Windows.Forms.ToolStripButton cmdEditCopy;
		private System.Windows.Forms.ToolStripButton cmdEditPaste;
		public SYTAREX.Data.DataBinder DataBinder;
        protected SYTAREX.UI.Plastic.PlasticToolStrip toolBar;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripDropDownButton cmdPrint;
		private System.Windows.Forms.ToolStripSeparator sepPrint;
        protected C1.Win.C1SpellChecker.C1SpellChecker SpellChecker;
        private System.Windows.Forms.ToolStripDropDownButton cmdAddTime;
		private System.Windows.Forms.ToolStripButton cmdAddReminder;
        private System.Windows.Forms.ToolStripDropDownButton cmdEMailLink;
        protected System.Windows.Forms.ToolStripButton cmdSave;
        protected System.Windows.Forms.ToolStripButton cmdClose;
        protected SYTAREX.UI.Popups.SuperTooltip tips;
        protected System.Windows.Forms.ImageList imageList;
        /// <summary>
        /// Backing flags for ShowAddReminder and ShowAddTime; UpdateToolbarState reads them to show
        /// or hide the two buttons.
        /// </summary>
        bool _blnShowAddReminder;
		bool _blnShowAddTime;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and components; each of the twelve Add Time menu items calls
        /// AddTime_Clicked, and its Text is the number of hours parsed there.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem11;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem12;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem13;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(baseRecordDetailForm));
            this.toolBar = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.cmdSave = new System.Windows.Forms.ToolStripButton();
            this.cmdClose = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdEditCut = new System.Windows.Forms.ToolStripButton();
            this.cmdEditCopy = new System.Windows.Forms.ToolStripButton();
            this.cmdEditPaste = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdPrint = new System.Windows.Forms.ToolStripDropDownButton();
            this.sepPrint = new System.Windows.Forms.ToolStripSeparator();
            this.cmdAddReminder = new System.Windows.Forms.ToolStripButton();
            this.cmdAddTime = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmdEMailLink = new System.Windows.Forms.ToolStripDropDownButton();
            this.SpellChecker = new C1.Win.C1SpellChecker.C1SpellChecker(this.components);
            this.tips = new SYTAREX.UI.Popups.SuperTooltip(this.components);
            this.DataBinder = new SYTAREX.Data.DataBinder(this.components);
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpellChecker)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem2.Text = ".5";
            this.tips.SetToolTipImage(toolStripMenuItem2, null);
            toolStripMenuItem2.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem3
            // 
            toolStripMenuItem3.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem3.Text = "1";
            this.tips.SetToolTipImage(toolStripMenuItem3, null);
            toolStripMenuItem3.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem4
            // 
            toolStripMenuItem4.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem4.Name = "toolStripMenuItem4";
            toolStripMenuItem4.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem4.Text = "1.5";
            this.tips.SetToolTipImage(toolStripMenuItem4, null);
            toolStripMenuItem4.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem5
            // 
            toolStripMenuItem5.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem5.Name = "toolStripMenuItem5";
            toolStripMenuItem5.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem5.Text = "2";
            this.tips.SetToolTipImage(toolStripMenuItem5, null);
            toolStripMenuItem5.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem6
            // 
            toolStripMenuItem6.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem6.Name = "toolStripMenuItem6";
            toolStripMenuItem6.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem6.Text = "2.5";
            this.tips.SetToolTipImage(toolStripMenuItem6, null);
            toolStripMenuItem6.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem7
            // 
            toolStripMenuItem7.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem7.Name = "toolStripMenuItem7";
            toolStripMenuItem7.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem7.Text = "3";
            this.tips.SetToolTipImage(toolStripMenuItem7, null);
            toolStripMenuItem7.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem8
            // 
            toolStripMenuItem8.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem8.Name = "toolStripMenuItem8";
            toolStripMenuItem8.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem8.Text = "3.5";
            this.tips.SetToolTipImage(toolStripMenuItem8, null);
            toolStripMenuItem8.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem9
            // 
            toolStripMenuItem9.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem9.Name = "toolStripMenuItem9";
            toolStripMenuItem9.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem9.Text = "4";
            this.tips.SetToolTipImage(toolStripMenuItem9, null);
            toolStripMenuItem9.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem10
            // 
            toolStripMenuItem10.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem10.Name = "toolStripMenuItem10";
            toolStripMenuItem10.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem10.Text = "5";
            this.tips.SetToolTipImage(toolStripMenuItem10, null);
            toolStripMenuItem10.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem11
            // 
            toolStripMenuItem11.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem11.Name = "toolStripMenuItem11";
            toolStripMenuItem11.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem11.Text = "6";
            this.tips.SetToolTipImage(toolStripMenuItem11, null);
            toolStripMenuItem11.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem12
            // 
            toolStripMenuItem12.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem12.Name = "toolStripMenuItem12";
            toolStripMenuItem12.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem12.Text = "7";
            this.tips.SetToolTipImage(toolStripMenuItem12, null);
            toolStripMenuItem12.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolStripMenuItem13
            // 
            toolStripMenuItem13.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripMenuItem13.Name = "toolStripMenuItem13";
            toolStripMenuItem13.Size = new System.Drawing.Size(89, 22);
            toolStripMenuItem13.Text = "8";
            this.tips.SetToolTipImage(toolStripMenuItem13, null);
            toolStripMenuItem13.Click += new System.EventHandler(this.AddTime_Clicked);
            // 
            // toolBar
            // 
            this.toolBar.AutoSize = false;
            this.toolBar.ClickThrough = true;
            this.DataBinder.SetDataLabel(this.toolBar, null);
            this.toolBar.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolBar.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdSave,
            this.cmdClose,
            this.toolStripSeparator1,
            this.cmdEditCut,
            this.cmdEditCopy,
            this.cmdEditPaste,
            this.toolStripSeparator2,
            this.cmdPrint,
            this.sepPrint,
            this.cmdAddReminder,
            this.cmdAddTime,
            this.cmdEMailLink});
            this.toolBar.Location = new System.Drawing.Point(0, 0);
            this.toolBar.Margin = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.toolBar.Name = "toolBar";
            this.toolBar.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Plastic;
            this.toolBar.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.toolBar.ShowButtonAlways = false;
            this.toolBar.ShowDropButtonAlways = false;
            this.toolBar.ShowItemToolTips = false;
            this.toolBar.Size = new System.Drawing.Size(747, 30);
            this.toolBar.SuppressHighlighting = false;
            this.toolBar.TabIndex = 0;
            this.toolBar.Text = "toolStrip1";
            this.tips.SetToolTipImage(this.toolBar, null);
            // 
            // cmdSave
            // 
            this.cmdSave.Image = global::SYTAREX.Data.Properties.Resources.FileSave;
            this.cmdSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(51, 22);
            this.cmdSave.Text = "Save";
            this.tips.SetToolTip(this.cmdSave, "Save\nSave changes and close the record edit form.");
            this.tips.SetToolTipImage(this.cmdSave, null);
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // cmdClose
            // 
            this.cmdClose.Image = global::SYTAREX.Data.Properties.Resources.FileClose;
            this.cmdClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(66, 22);
            this.cmdClose.Text = "Discard";
            this.tips.SetToolTip(this.cmdClose, "Cancel\nDiscard changes and close the record edit form.\nNote: Any changes you ha" +
        "ve made will be lost.");
            this.tips.SetToolTipImage(this.cmdClose, null);
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            this.tips.SetToolTipImage(this.toolStripSeparator1, null);
            this.toolStripSeparator1.Visible = false;
            // 
            // cmdEditCut
            // 
            this.cmdEditCut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdEditCut.Image = global::SYTAREX.Data.Properties.Resources.EditCut;
            this.cmdEditCut.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdEditCut.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdEditCut.Name = "cmdEditCut";
            this.cmdEditCut.Size = new System.Drawing.Size(23, 22);
            this.cmdEditCut.Text = "toolStripButton3";
            this.tips.SetToolTipImage(this.cmdEditCut, null);
            this.cmdEditCut.Visible = false;
            this.cmdEditCut.Click += new System.EventHandler(this.cmdEditCut_Click);
            // 
            // cmdEditCopy
            // 
            this.cmdEditCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdEditCopy.Image = global::SYTAREX.Data.Properties.Resources.EditCopy;
            this.cmdEditCopy.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdEditCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdEditCopy.Name = "cmdEditCopy";
            this.cmdEditCopy.Size = new System.Drawing.Size(23, 22);
            this.cmdEditCopy.Text = "toolStripButton4";
            this.tips.SetToolTipImage(this.cmdEditCopy, null);
            this.cmdEditCopy.Visible = false;
            this.cmdEditCopy.Click += new System.EventHandler(this.cmdEditCopy_Click);
            // 
            // cmdEditPaste
            // 
            this.cmdEditPaste.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdEditPaste.Image = global::SYTAREX.Data.Properties.Resources.EditPaste;
            this.cmdEditPaste.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdEditPaste.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdEditPaste.Name = "cmdEditPaste";
            this.cmdEditPaste.Size = new System.Drawing.Size(23, 22);
            this.cmdEditPaste.Text = "toolStripButton5";
            this.tips.SetToolTipImage(this.cmdEditPaste, null);
            this.cmdEditPaste.Visible = false;
            this.cmdEditPaste.Click += new System.EventHandler(this.cmdEditPaste_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            this.tips.SetToolTipImage(this.toolStripSeparator2, null);
            this.toolStripSeparator2.Visible = false;
            // 
            // cmdPrint
            // 
            this.cmdPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdPrint.Image = global::SYTAREX.Data.Properties.Resources.FilePrint;
            this.cmdPrint.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdPrint.Name = "cmdPrint";
            this.cmdPrint.Size = new System.Drawing.Size(29, 22);
            this.cmdPrint.Text = "toolStripButton1";
            this.tips.SetToolTipImage(this.cmdPrint, null);
            // 
            // sepPrint
            // 
            this.sepPrint.Name = "sepPrint";
            this.sepPrint.Size = new System.Drawing.Size(6, 25);
            this.tips.SetToolTipImage(this.sepPrint, null);
            // 
            // cmdAddReminder
            // 
            this.cmdAddReminder.Image = global::SYTAREX.Data.Properties.Resources.ReminderAdd;
            this.cmdAddReminder.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAddReminder.Name = "cmdAddReminder";
            this.cmdAddReminder.Size = new System.Drawing.Size(23, 22);
            this.tips.SetToolTipImage(this.cmdAddReminder, null);
            this.cmdAddReminder.Click += new System.EventHandler(this.cmdAddReminder_Click);
            // 
            // cmdAddTime
            // 
            this.cmdAddTime.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItem2,
            toolStripMenuItem3,
            toolStripMenuItem4,
            toolStripMenuItem5,
            toolStripMenuItem6,
            toolStripMenuItem7,
            toolStripMenuItem8,
            toolStripMenuItem9,
            toolStripMenuItem10,
            toolStripMenuItem11,
            toolStripMenuItem12,
            toolStripMenuItem13});
            this.cmdAddTime.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAddTime.Name = "cmdAddTime";
            this.cmdAddTime.Size = new System.Drawing.Size(13, 22);
            this.tips.SetToolTipImage(this.cmdAddTime, null);
            // 
            // cmdEMailLink
            // 
            this.cmdEMailLink.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdEMailLink.Name = "cmdEMailLink";
            this.cmdEMailLink.Size = new System.Drawing.Size(13, 22);
            this.tips.SetToolTipImage(this.cmdEMailLink, null);
            // 
            // SpellChecker
            // 
            this.SpellChecker.Options.DialogLanguage = C1.Win.C1SpellChecker.DialogLanguage.English;
            // 
            // tips
            // 
            this.tips.InitialDelay = 1000;
            this.tips.ShowDelay = 10000;
            // 
            // DataBinder
            // 
            this.DataBinder.AdditionalSelectFields = "";
            this.DataBinder.DebugField = "";
            this.DataBinder.ParentControl = this;
            this.DataBinder.Record = null;
            this.DataBinder.SelectBoundColumnsOnly = true;
            this.DataBinder.TableName = null;
            this.DataBinder.TipProvider = this.tips;
            this.DataBinder.UpdateCaptionField = false;
            this.DataBinder.UUID = null;
            this.DataBinder.AfterSelect += new SimpleEventHandler(DataBinder_AfterSelect);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Activity");
            this.imageList.Images.SetKeyName(1, "Asset");
            this.imageList.Images.SetKeyName(2, "Certificate");
            this.imageList.Images.SetKeyName(3, "Contacts");
            this.imageList.Images.SetKeyName(4, "ContactTraining");
            this.imageList.Images.SetKeyName(5, "Costing");
            this.imageList.Images.SetKeyName(6, "Details");
            this.imageList.Images.SetKeyName(7, "DMS");
            this.imageList.Images.SetKeyName(8, "EventLog");
            this.imageList.Images.SetKeyName(9, "Expense");
            this.imageList.Images.SetKeyName(10, "Items");
            this.imageList.Images.SetKeyName(11, "Locked");
            this.imageList.Images.SetKeyName(12, "Notes");
            this.imageList.Images.SetKeyName(13, "Package");
            this.imageList.Images.SetKeyName(14, "Parts");
            this.imageList.Images.SetKeyName(15, "Picture");
            this.imageList.Images.SetKeyName(16, "PurchaseOrder");
            this.imageList.Images.SetKeyName(17, "Research");
            this.imageList.Images.SetKeyName(18, "SalesOrder");
            this.imageList.Images.SetKeyName(19, "Screenshot");
            this.imageList.Images.SetKeyName(20, "Serial");
            this.imageList.Images.SetKeyName(21, "Shipment");
            this.imageList.Images.SetKeyName(22, "SRED");
            this.imageList.Images.SetKeyName(23, "Duty");
            // 
            // baseRecordDetailForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(747, 339);
            this.Controls.Add(this.toolBar);
            this.DataBinder.SetDataLabel(this, null);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "baseRecordDetailForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Tag = " ";
            this.Text = "frmRecordDetail";
            this.tips.SetToolTipImage(this, null);
            this.Activated += new System.EventHandler(this.frmRecordDetail_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmRecordDetail_FormClosing);
            this.Load += new System.EventHandler(this.frmRecordDetail_Load);
            this.toolBar.ResumeLayout(false);
            this.toolBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpellChecker)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Called with the saved record's UUID after a successful save; any exception it throws is
        /// swallowed and does not stop the close.
        /// </summary>
        public event SYTAREX.Data.UpdateNotificationHandler UpdateDelegate;
        /// <summary>
        /// Raised inside the save's transaction before the record is written; setting Cancel stops
        /// the save.
        /// </summary>
        public event BeforeUpdatingEventHandel BeforeUpdatingEvent;

		/// <summary>
		/// Decides whether Init loads an existing row or creates a new one, and whether a discard
		/// in CloseRecord deletes the row.
		/// </summary>
		public RecordEditModes Mode = RecordEditModes.Edit;

		public baseRecordDetailForm()
		{
			InitializeComponent();
			// The handler reads BeforeUpdatingEvent each time it fires, so subscribers added after
			// construction are still called.
			DataBinder.Updating += delegate(SYTAREX.Data.DataBinder sender, SYTAREX.Data.DataBinder.UpdatingEventArgs e)
			{
				if (BeforeUpdatingEvent != null) BeforeUpdatingEvent(sender, e);
			};
		}

        private void frmRecordDetail_Load(object sender, EventArgs e)
		{
			UpdateToolbarState();
		}

		private void UpdateToolbarState()
		{
			// The print button shows only once AddPrintCommand has added items, and its separator
			// follows it; this runs on Load, on Activated and whenever ShowAddTime or
			// ShowAddReminder changes.
			cmdPrint.Visible = cmdPrint.DropDownItems.Count > 0;
			sepPrint.Visible = cmdPrint.Visible;
			
			cmdAddTime.Visible = _blnShowAddTime;
			cmdAddReminder.Visible = _blnShowAddReminder;
		}

        public virtual void ShowDMS()
        {
        }

        /// <summary>
        /// Returns an empty string here, so the e-mail link stays hidden unless a derived form
        /// returns a non-empty ID.
        /// </summary>
        protected virtual string GetSecondaryKeyID()
        {
            return "";
        }
        
		void DataBinder_AfterSelect(object Sender)
        {
            // Runs after each DataBinder select, so the button tracks the record that is currently
            // loaded.
            cmdEMailLink.Visible = GetSecondaryKeyID().Length > 0;
        }

		/// <summary>
		/// Every close path, including the window's close box, goes through the unsaved-changes
		/// prompt, but for a record that SaveRecord has saved and closed with OK (Mono raises the
		/// closing events as soon as a modal form's DialogResult is set, while the record is held).
		/// </summary>
		void frmRecordDetail_FormClosing(object sender, FormClosingEventArgs e)
		{
			// When CloseRecord returns false because the user chose Save or Cancel in the prompt,
			// the close is stopped.
			e.Cancel = DialogResult != DialogResult.OK && !CloseRecord();
		}

		/// <summary>
		/// Returns false and closes the form when no row matches the UUID, so the caller should not
		/// go on to show the form.
		/// </summary>
		public virtual bool Select(SYTAREX.Data.MetadataCache metadata, string UUID)
		{

			DataBinder.Init(metadata);
			DataBinder.Select(UUID);

			if (DataBinder.Record == null)
			{
				Close();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Closes the form on a missing row, like the UUID overload, but gives the caller no result
		/// to check.
		/// </summary>
		public virtual void Select(SYTAREX.Data.MetadataCache metadata, DataRow dr)
		{
			DataBinder.Init(metadata);
			DataBinder.Select(dr);

			if (DataBinder.Record == null)
			{
				Close();
			}
		}

		/// <summary>
		/// Takes the table and record of another binder; Mode and UpdateDelegate must be set
		/// before calling it.
		/// </summary>
		public void Select(SYTAREX.Data.DataBinder binder)
		{
			// Init is virtual, so a derived override runs at this point with _binder already set.
			_binder = binder;
			Init();
		}

		private SYTAREX.Data.DataBinder _binder;

		/// <summary>
		/// Edit mode loads the binder's row and titles the form from its second column; any other
		/// mode starts a new row for the binder's table.
		/// </summary>
		protected virtual void Init()
		{
			DataBinder.TableName = _binder.TableName;
			DataBinder.Init(_binder.Metadata);
			if (Mode == RecordEditModes.Edit)
			{
				// Using "as string" yields null when column 1 is not a string.
				this.Text = _binder.Record[1] as string;
				DataBinder.Select(_binder.Record);
			}
			else
			{
				this.Text = "Add new - " + _binder.TableMetadata.Singular;
				// The new row comes from the table's engine for the binder's table, and the form
				// is bound to it.
				DataRow dr = _binder.Metadata.Engine.NewDataRow(_binder.TableName);
				DataBinder.Select(dr);
			}
		}

		public bool ShowAddReminder
		{
			get { return _blnShowAddReminder; }
			// Setting either flag refreshes the toolbar at once instead of waiting for the next
			// Activated.
			set
			{
				_blnShowAddReminder = value;
				UpdateToolbarState();
			}
		}

		public bool ShowAddTime
		{
			get { return _blnShowAddTime; }
			set
			{
				_blnShowAddTime = value;
				UpdateToolbarState();
			}
		}

		protected bool IsAdding
		{
            get { return Mode == RecordEditModes.Add; }
		}

		protected bool IsEditing
		{
            get { return Mode == RecordEditModes.Edit; }
		}

        public bool HideToolbar
        {
            get { return !toolBar.Visible; }
            set { toolBar.Visible = !value; }
        }

        public ToolStripButton AddCommand(string Text, Image Image, EventHandler onClick, ToolStripItemDisplayStyle DisplayStyle)
        {
            var it = new ToolStripButton(Text, Image, onClick);
            it.DisplayStyle = DisplayStyle;

            // The toolbar starts with 12 items, so this separator is added only after items have
            // been removed.
            if (toolBar.Items.Count < 9)
            {
                toolBar.Items.Add(new ToolStripSeparator());
            }

            toolBar.Items.Add(it);

            return it;
        }

        public ToolStripDropDownButton AddDropDown(string Text, Image Image, ToolStripItemDisplayStyle DisplayStyle)
        {
            var it = new ToolStripDropDownButton(Text, Image);
            it.DisplayStyle = DisplayStyle;

            if (toolBar.Items.Count < 9)
            {
                toolBar.Items.Add(new ToolStripSeparator());
            }

            toolBar.Items.Add(it);

            return it;
        }

        public ToolStripMenuItem AddDropDownCommand(ToolStripDropDownButton DropDown, string Text, Image Image, EventHandler onClick)
        {
            // AutoSize lets the drop-down button resize to fit its own text and image once it has
            // commands.
            DropDown.AutoSize = true;
            var it = new ToolStripMenuItem(Text, Image, onClick);
            DropDown.DropDownItems.Add(it);
            return it;
        }

        public void AddSeperator()
        {
            toolBar.Items.Add(new ToolStripSeparator());
        }

        public ToolStripMenuItem AddPrintCommand(string Text, Image Image, EventHandler onClick)
        {
            var it = new ToolStripMenuItem(Text, Image, onClick);
            cmdPrint.DropDownItems.Add(it);
            return it;
        }

        public void AddPrintSeperator()
        {
            cmdPrint.DropDownItems.Add(new ToolStripSeparator());
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            SaveRecord();
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            OnClose();
        }

        private void cmdEditCut_Click(object sender, EventArgs e)
        {
            // SendKeys sends Ctrl+X to whichever control has focus.
            SendKeys.Send("^x");
        }

        private void cmdEditCopy_Click(object sender, EventArgs e)
        {
            SendKeys.Send("^c");
        }

        private void cmdEditPaste_Click(object sender, EventArgs e)
        {
            SendKeys.Send("^v");
        }

        private void frmRecordDetail_Activated(object sender, EventArgs e)
        {
            UpdateToolbarState();
        }

        private void AddTime_Clicked(object sender, EventArgs e)
        {
            // A menu text such as "2.5" becomes the hours value; only a positive result reaches
            // OnAddTime.
            float F = (sender as ToolStripItem).Text.ToFloat();
            if (F > 0)
            {
                OnAddTime(F);
            }
        }

        private void cmdAddReminder_Click(object sender, EventArgs e)
        {
            OnAddReminder();
        }
        
        /// <summary>
        /// If Validate or Update returns false the form stays open with no message; if an exception
        /// is thrown, it is shown in a message box and the form stays open.
        /// </summary>
        public virtual void SaveRecord()
		{
			try
			{
				if (DataBinder.Validate(true) && DataBinder.Update())
				{
					// Marking the row unchanged means later change checks find nothing left to
					// save.
					DataBinder.Record.AcceptChanges();

					if (UpdateDelegate != null)
					{
						try
						{
							UpdateDelegate(DataBinder.UUID);
						}
						catch
						{
						}
					}

					// Set before Close so that frmRecordDetail_FormClosing lets the close through
					// without calling CloseRecord.
					this.DialogResult = DialogResult.OK;
					OnSaveComplete();

					DataBinder.Record = null;
					this.Close();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Save Record", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Runs after DialogResult is set but before the record is released, so an override can
		/// still read DataBinder.Record.
		/// </summary>
		protected virtual void OnSaveComplete()
		{
		}

		/// <summary>
		/// A derived form books the hours chosen from the Add Time menu.
		/// </summary>
		protected virtual void OnAddTime(float Hours)
		{
		}

		/// <summary>
		/// A derived form adds a reminder for the record.
		/// </summary>
		protected virtual void OnAddReminder()
		{
		}

		protected virtual void OnClose()
		{
			// The form closes only when CloseRecord allows it.
			if (CloseRecord())
				this.Close();
		}

		/// <summary>
		/// Returns true when the form may close; a null binder or null record counts as nothing to
		/// lose.
		/// </summary>
		public bool CloseRecord()
		{
			if (DataBinder == null || DataBinder.Record == null)
				return true;

			List<string> lstChanges;
			if (DataBinder.Changes(out lstChanges))
			{
				// This early return skips the discard steps below, so DialogResult is not set and
				// an Add-mode row is not deleted.
				if (DataBinder.Record.RowState == DataRowState.Unchanged)
				{
					return true;
				}

				var resp = SaveRecordMessageBox.ShowDialog(lstChanges.ToArray());

				if (resp == SaveRecordMessageBox.SaveRecordMessageBoxResults.Save)
				{
					// A successful SaveRecord closes the form itself, so false stops the close
					// already under way; a failed save leaves the form open.
					SaveRecord();
					return false;
				}
				else if (resp == SaveRecordMessageBox.SaveRecordMessageBoxResults.Cancel)
				{
					return false;
				}
			}

			// Reached on Discard or when there are no changes. In Add mode the row was already
			// written before editing, so it is deleted to leave no unsaved record behind.
			// The record is let go first: nothing is left to ask about when the close that
			// follows (at once, for a modal form, on setting DialogResult) runs this again.
			DataBinder.Record = null;
			this.DialogResult = DialogResult.Cancel;

			if (Mode == RecordEditModes.Add)
			{
				// DataBinder.UUID is still read here after the record has been released.
				DataBinder.DeleteRecord(DataBinder.TableName, DataBinder.UUID);
			}

			return true;
		}
	}
}
