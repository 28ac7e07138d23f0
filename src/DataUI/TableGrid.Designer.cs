using System;
using System.Windows.Forms;

namespace SYTAREX.DataUI
{
    public partial class TableGrid
    {
        private System.ComponentModel.IContainer components;
        public SYTAREX.UI.Plastic.PlasticToolStrip toolBar;
        private System.Windows.Forms.ToolStripButton cmdRecordAdd;
        private System.Windows.Forms.ToolStripButton cmdRecordDelete;
        private System.Windows.Forms.ToolStripDropDownButton cmdFilters;
        private System.Windows.Forms.ToolStripDropDownButton cmdReports;
        private System.Windows.Forms.ToolStripDropDownButton cmdActions;
        private System.Windows.Forms.ToolStripMenuItem cmdFilterSave;
        private System.Windows.Forms.ToolStripMenuItem cmdFilterDelete;
        private System.Windows.Forms.ContextMenuStrip mnuFilters;
        private System.Windows.Forms.ToolStripMenuItem saveFilterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteFilterToolStripMenuItem;
        private System.Windows.Forms.TextBox txtSQL;
        private System.Windows.Forms.Panel panel;
        private SYTAREX.UI.Plastic.PlasticStatusStrip status;
        private System.Windows.Forms.ToolStripStatusLabel lblRows;
        private System.Windows.Forms.ToolStripStatusLabel lblSum;
        private System.Windows.Forms.ToolStripDropDownButton cmdAdmin;
        private System.Windows.Forms.ToolStripMenuItem cmdAdminCopyXML;
        private System.Windows.Forms.ToolStripMenuItem cmdAdminCopyUUID;
        private System.Windows.Forms.ToolStripMenuItem cmdAdminShowDebug;
        private System.Windows.Forms.ToolStripButton cmdRecordClone;
        private System.Windows.Forms.ToolStripMenuItem cmdReportList;
        public System.Windows.Forms.ToolStripButton cmdFilterRefresh;
        private System.Windows.Forms.ToolStripLabel lblCaption;
        private System.Windows.Forms.ToolStripDropDownButton cmdRecordAddCustom;
        private System.Windows.Forms.ToolStripSeparator sepCaption;
        private System.Windows.Forms.ToolStripLabel sepRecordButtons;
        private System.Windows.Forms.ToolStripLabel sepFilters;
        private System.Windows.Forms.ToolStripLabel sepReports;
        private System.Windows.Forms.ToolStripMenuItem mnuReportCurrentTableHTML;
        private SYTAREX.UI.Popups.SuperTooltip tips;
        private System.Windows.Forms.ToolStripMenuItem cmdFilterPaste;
        private System.Windows.Forms.ToolStripMenuItem cmdFilterCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem cmdCopyCriteria;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        protected SimpleFilter FilterList;
        private SYTAREX.UI.Graphite.FilterBuilder AdvancedFilterBuilder;
        private System.Windows.Forms.ToolStripMenuItem cmdAdminShowAdvancedFilter;
        protected SYTAREX.UI.SuperList.SuperListView lstTable;
        private System.Windows.Forms.ToolStripButton cmdLockLayout;
        private System.Windows.Forms.ToolStripButton cmdAutosizeColumns;
        private System.Windows.Forms.ToolStripStatusLabel lblPAD;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem cmdAdminShowSimpleFilter;
        private System.Windows.Forms.ToolStripSplitButton cmdFilterClear;
        private System.Windows.Forms.ToolStripMenuItem cmdFilterClearValues;
        private System.Windows.Forms.ToolStripMenuItem cmdFilterClearCriteria;
        private System.Windows.Forms.ToolStripLabel sepFilterRefresh;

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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            SYTAREX.UI.SuperList.Sections.SectionFactory sectionFactory1 = new SYTAREX.UI.SuperList.Sections.SectionFactory();
            this.mnuFilters = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.saveFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.txtSQL = new System.Windows.Forms.TextBox();
            this.panel = new System.Windows.Forms.Panel();
            this.lstTable = new SYTAREX.UI.SuperList.SuperListView();
            this.FilterList = new SimpleFilter();
            this.AdvancedFilterBuilder = new SYTAREX.UI.Graphite.FilterBuilder();
            this.toolBar = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.lblCaption = new System.Windows.Forms.ToolStripLabel();
            this.sepCaption = new System.Windows.Forms.ToolStripSeparator();
            this.cmdRecordAdd = new System.Windows.Forms.ToolStripButton();
            this.cmdRecordAddCustom = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmdRecordDelete = new System.Windows.Forms.ToolStripButton();
            this.cmdRecordClone = new System.Windows.Forms.ToolStripButton();
            this.sepRecordButtons = new System.Windows.Forms.ToolStripLabel();
            this.cmdFilterRefresh = new System.Windows.Forms.ToolStripButton();
            this.sepFilterRefresh = new System.Windows.Forms.ToolStripLabel();
            this.cmdFilterClear = new System.Windows.Forms.ToolStripSplitButton();
            this.cmdFilterClearValues = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdFilterClearCriteria = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdFilters = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmdFilterSave = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdFilterDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.sepFilters = new System.Windows.Forms.ToolStripLabel();
            this.cmdReports = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmdReportList = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuReportCurrentTableHTML = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdActions = new System.Windows.Forms.ToolStripDropDownButton();
            this.sepReports = new System.Windows.Forms.ToolStripLabel();
            this.status = new SYTAREX.UI.Plastic.PlasticStatusStrip();
            this.cmdAdmin = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmdAdminCopyXML = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdAdminCopyUUID = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdFilterCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdFilterPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdCopyCriteria = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdAdminShowDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdAdminShowAdvancedFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdAdminShowSimpleFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.lblRows = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblPAD = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSum = new System.Windows.Forms.ToolStripStatusLabel();
            this.cmdLockLayout = new System.Windows.Forms.ToolStripButton();
            this.cmdAutosizeColumns = new System.Windows.Forms.ToolStripButton();
            this.tips = new SYTAREX.UI.Popups.SuperTooltip(this.components);
            this.mnuFilters.SuspendLayout();
            this.panel.SuspendLayout();
            this.toolBar.SuspendLayout();
            this.status.SuspendLayout();
            this.SuspendLayout();
            // mnuFilters
            this.mnuFilters.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.saveFilterToolStripMenuItem,
                this.deleteFilterToolStripMenuItem});
            this.mnuFilters.Name = "mnuFilters";
            this.mnuFilters.Size = new System.Drawing.Size(137, 48);
            this.tips.SetToolTipImage(this.mnuFilters, null);
            // saveFilterToolStripMenuItem
            this.saveFilterToolStripMenuItem.Name = "saveFilterToolStripMenuItem";
            this.saveFilterToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.saveFilterToolStripMenuItem.Text = "Save Filter";
            this.tips.SetToolTipImage(this.saveFilterToolStripMenuItem, null);
            // deleteFilterToolStripMenuItem
            this.deleteFilterToolStripMenuItem.Name = "deleteFilterToolStripMenuItem";
            this.deleteFilterToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.deleteFilterToolStripMenuItem.Text = "Delete Filter";
            this.tips.SetToolTipImage(this.deleteFilterToolStripMenuItem, null);
            // txtSQL
            this.txtSQL.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txtSQL.Location = new System.Drawing.Point(0, 358);
            this.txtSQL.Multiline = true;
            this.txtSQL.Name = "txtSQL";
            this.txtSQL.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtSQL.Size = new System.Drawing.Size(870, 63);
            this.txtSQL.TabIndex = 4;
            this.tips.SetToolTipImage(this.txtSQL, null);
            this.txtSQL.Visible = false;
            // panel
            this.panel.Controls.Add(this.lstTable);
            this.panel.Controls.Add(this.FilterList);
            this.panel.Controls.Add(this.AdvancedFilterBuilder);
            this.panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel.Location = new System.Drawing.Point(0, 30);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(870, 281);
            this.panel.TabIndex = 5;
            this.tips.SetToolTipImage(this.panel, null);
            // lstTable
            this.lstTable.AllowDrop = true;
            this.lstTable.AllowRowDragDrop = false;
            this.lstTable.AllowSorting = true;
            this.lstTable.AlternatingRowColor = System.Drawing.Color.WhiteSmoke;
            this.lstTable.ColumnHeaderFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstTable.FocusedItem = null;
            this.lstTable.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstTable.GroupSectionFont = null;
            this.lstTable.GroupSectionForeColor = System.Drawing.Color.FromArgb(30, 52, 133);
            this.lstTable.GroupSectionTextPlural = "Items";
            this.lstTable.GroupSectionTextSingular = "Item";
            this.lstTable.GroupSectionVerticalAlignment = SYTAREX.UI.SuperList.Utility.WinFormsUtility.Drawing.GdiPlusEx.VAlignment.Center;
            this.lstTable.IndentColor = System.Drawing.Color.White;
            this.lstTable.Location = new System.Drawing.Point(0, 154);
            this.lstTable.MultiSelect = true;
            this.lstTable.Name = "lstTable";
            this.lstTable.SectionFactory = sectionFactory1;
            this.lstTable.SeparatorColor = System.Drawing.Color.FromArgb(30, 52, 133);
            this.lstTable.ShowCustomizeSection = true;
            this.lstTable.ShowHeaderSection = true;
            this.lstTable.Size = new System.Drawing.Size(870, 127);
            this.lstTable.TabIndex = 3;
            this.tips.SetToolTipImage(this.lstTable, null);
            this.lstTable.XMLState = "<ColumnStates />";
            this.lstTable.MouseClickedRow += new SYTAREX.UI.SuperList.SuperListView.RowMouseClickedEventArgsHandler(this.lstTable_MouseClickedRow);
            this.lstTable.NonSectionDragOver += new System.Windows.Forms.DragEventHandler(this.lstTable_NonSectionDragOver);
            this.lstTable.NonSectionDragDrop += new System.Windows.Forms.DragEventHandler(this.lstTable_NonSectionDragDrop);
            this.lstTable.NonSectionDragEnter += new System.Windows.Forms.DragEventHandler(this.lstTable_NonSectionDragEnter);
            this.lstTable.DoubleClick += new System.EventHandler(this.lstTable_DoubleClick);
            // FilterList
            this.FilterList.AutoScroll = true;
            this.FilterList.Dock = System.Windows.Forms.DockStyle.Top;
            this.FilterList.Location = new System.Drawing.Point(0, 100);
            this.FilterList.MaximumSize = new System.Drawing.Size(10000, 54);
            this.FilterList.MinimumSize = new System.Drawing.Size(100, 54);
            this.FilterList.Name = "FilterList";
            this.FilterList.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.FilterList.Size = new System.Drawing.Size(870, 54);
            this.FilterList.TabIndex = 0;
            this.FilterList.TableName = null;
            this.tips.SetToolTipImage(this.FilterList, null);
            this.FilterList.Xml = "<Criteria />";
            this.FilterList.GetListItems += new GetListItemsHandler(this.FilterList_GetListItems);
            this.FilterList.EnterPressed += new BasicEventHandler(this.Filter_EnterPressed);
            // AdvancedFilterBuilder
            this.AdvancedFilterBuilder.BackColor = System.Drawing.Color.Silver;
            this.AdvancedFilterBuilder.Dock = System.Windows.Forms.DockStyle.Top;
            this.AdvancedFilterBuilder.Location = new System.Drawing.Point(0, 0);
            this.AdvancedFilterBuilder.Name = "AdvancedFilterBuilder";
            this.AdvancedFilterBuilder.Padding = new System.Windows.Forms.Padding(1);
            this.AdvancedFilterBuilder.Size = new System.Drawing.Size(870, 100);
            this.AdvancedFilterBuilder.TabIndex = 2;
            this.tips.SetToolTipImage(this.AdvancedFilterBuilder, null);
            this.AdvancedFilterBuilder.XML = "<FilterBuilderCriteria />";
            this.AdvancedFilterBuilder.EnterPressed += new SimpleEventHandler(this.AdvancedFilterBuilder_EnterPressed);
            this.AdvancedFilterBuilder.FilterHightChanged += new SimpleEventHandler(this.AdvancedFilterBuilder_FilterItemCountChanged);
            // toolBar
            this.toolBar.AutoSize = false;
            this.toolBar.ClickThrough = true;
            this.toolBar.Font = new System.Drawing.Font("Tahoma", 9F);
            this.toolBar.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.lblCaption,
                this.sepCaption,
                this.cmdRecordAdd,
                this.cmdRecordAddCustom,
                this.cmdRecordDelete,
                this.cmdRecordClone,
                this.sepRecordButtons,
                this.cmdFilterRefresh,
                this.sepFilterRefresh,
                this.cmdFilterClear,
                this.cmdFilters,
                this.sepFilters,
                this.cmdReports,
                this.cmdActions,
                this.sepReports});
            this.toolBar.Location = new System.Drawing.Point(0, 0);
            this.toolBar.Name = "toolBar";
            this.toolBar.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Office2007Blue;
            this.toolBar.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.toolBar.ShowButtonAlways = false;
            this.toolBar.ShowDropButtonAlways = false;
            this.toolBar.ShowItemToolTips = false;
            this.toolBar.Size = new System.Drawing.Size(870, 30);
            this.toolBar.SuppressHighlighting = false;
            this.toolBar.TabIndex = 2;
            this.toolBar.Text = "plasticToolStrip1";
            this.tips.SetToolTipImage(this.toolBar, null);
            // lblCaption
            this.lblCaption.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCaption.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(55, 22);
            this.lblCaption.Text = "Caption";
            this.tips.SetToolTipImage(this.lblCaption, null);
            // sepCaption
            this.sepCaption.Name = "sepCaption";
            this.sepCaption.Size = new System.Drawing.Size(6, 25);
            this.tips.SetToolTipImage(this.sepCaption, null);
            // cmdRecordAdd
            this.cmdRecordAdd.Image = SYTAREX.Data.Properties.Resources.RecordAdd;
            this.cmdRecordAdd.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdRecordAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdRecordAdd.Name = "cmdRecordAdd";
            this.cmdRecordAdd.Size = new System.Drawing.Size(49, 22);
            this.cmdRecordAdd.Text = "Add";
            this.tips.SetToolTipImage(this.cmdRecordAdd, null);
            this.cmdRecordAdd.Click += new System.EventHandler(this.cmdRecordAdd_Click);
            // cmdRecordAddCustom
            this.cmdRecordAddCustom.Image = SYTAREX.Data.Properties.Resources.RecordAdd;
            this.cmdRecordAddCustom.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdRecordAddCustom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdRecordAddCustom.Name = "cmdRecordAddCustom";
            this.cmdRecordAddCustom.Size = new System.Drawing.Size(58, 22);
            this.cmdRecordAddCustom.Text = "Add";
            this.tips.SetToolTipImage(this.cmdRecordAddCustom, null);
            // cmdRecordDelete
            this.cmdRecordDelete.Image = SYTAREX.Data.Properties.Resources.RecordDelete;
            this.cmdRecordDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdRecordDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdRecordDelete.Name = "cmdRecordDelete";
            this.cmdRecordDelete.Size = new System.Drawing.Size(63, 22);
            this.cmdRecordDelete.Text = "Delete";
            this.tips.SetToolTipImage(this.cmdRecordDelete, null);
            this.cmdRecordDelete.Click += new System.EventHandler(this.cmdRecordDelete_Click);
            // cmdRecordClone
            this.cmdRecordClone.Image = SYTAREX.Data.Properties.Resources.RecordClone;
            this.cmdRecordClone.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdRecordClone.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdRecordClone.Name = "cmdRecordClone";
            this.cmdRecordClone.Size = new System.Drawing.Size(57, 22);
            this.cmdRecordClone.Text = "Clone";
            this.tips.SetToolTipImage(this.cmdRecordClone, null);
            this.cmdRecordClone.Click += new System.EventHandler(this.cmdRecordClone_Click);
            // sepRecordButtons
            this.sepRecordButtons.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.sepRecordButtons.Name = "sepRecordButtons";
            this.sepRecordButtons.Size = new System.Drawing.Size(19, 22);
            this.sepRecordButtons.Text = "   ";
            this.tips.SetToolTipImage(this.sepRecordButtons, null);
            // cmdFilterRefresh
            this.cmdFilterRefresh.Image = SYTAREX.Data.Properties.Resources.FilterRefresh;
            this.cmdFilterRefresh.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFilterRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdFilterRefresh.Name = "cmdFilterRefresh";
            this.cmdFilterRefresh.Size = new System.Drawing.Size(68, 22);
            this.cmdFilterRefresh.Text = "Refresh";
            this.tips.SetToolTipImage(this.cmdFilterRefresh, null);
            this.cmdFilterRefresh.Click += new System.EventHandler(this.cmdFilterRefresh_Click);
            // sepFilterRefresh
            this.sepFilterRefresh.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.sepFilterRefresh.Name = "sepFilterRefresh";
            this.sepFilterRefresh.Size = new System.Drawing.Size(19, 22);
            this.sepFilterRefresh.Text = "   ";
            this.tips.SetToolTipImage(this.sepFilterRefresh, null);
            // cmdFilterClear
            this.cmdFilterClear.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.cmdFilterClearValues,
                this.cmdFilterClearCriteria});
            this.cmdFilterClear.Image = SYTAREX.Data.Properties.Resources.FilterClear;
            this.cmdFilterClear.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFilterClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdFilterClear.Name = "cmdFilterClear";
            this.cmdFilterClear.Size = new System.Drawing.Size(65, 22);
            this.cmdFilterClear.Text = "Clear";
            this.tips.SetToolTipImage(this.cmdFilterClear, null);
            this.cmdFilterClear.ButtonClick += new System.EventHandler(this.cmdFilterClear_Click);
            // cmdFilterClearValues
            this.cmdFilterClearValues.Image = SYTAREX.Data.Properties.Resources.FilterClear;
            this.cmdFilterClearValues.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFilterClearValues.Name = "cmdFilterClearValues";
            this.cmdFilterClearValues.Size = new System.Drawing.Size(141, 22);
            this.cmdFilterClearValues.Text = "Clear Values";
            this.tips.SetToolTipImage(this.cmdFilterClearValues, null);
            this.cmdFilterClearValues.Click += new System.EventHandler(this.cmdFilterClearValues_Click);
            // cmdFilterClearCriteria
            this.cmdFilterClearCriteria.Image = SYTAREX.Data.Properties.Resources.FilterClear;
            this.cmdFilterClearCriteria.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFilterClearCriteria.Name = "cmdFilterClearCriteria";
            this.cmdFilterClearCriteria.Size = new System.Drawing.Size(141, 22);
            this.cmdFilterClearCriteria.Text = "Clear Criteria";
            this.tips.SetToolTipImage(this.cmdFilterClearCriteria, null);
            this.cmdFilterClearCriteria.Click += new System.EventHandler(this.cmdFilterClearCriteria_Click);
            // cmdFilters
            this.cmdFilters.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.cmdFilterSave,
                this.cmdFilterDelete});
            this.cmdFilters.Image = SYTAREX.Data.Properties.Resources.FilterList;
            this.cmdFilters.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFilters.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdFilters.Name = "cmdFilters";
            this.cmdFilters.Size = new System.Drawing.Size(67, 22);
            this.cmdFilters.Text = "Filters";
            this.tips.SetToolTipImage(this.cmdFilters, null);
            this.cmdFilters.DropDownOpening += new System.EventHandler(this.cmdFilters_DropDownOpening);
            // cmdFilterSave
            this.cmdFilterSave.Image = SYTAREX.Data.Properties.Resources.FilterSave;
            this.cmdFilterSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFilterSave.Name = "cmdFilterSave";
            this.cmdFilterSave.Size = new System.Drawing.Size(152, 22);
            this.cmdFilterSave.Text = "Save Filter...";
            this.tips.SetToolTipImage(this.cmdFilterSave, null);
            this.cmdFilterSave.Click += new System.EventHandler(this.cmdFilterSave_Click);
            // cmdFilterDelete
            this.cmdFilterDelete.Image = SYTAREX.Data.Properties.Resources.FilterDelete;
            this.cmdFilterDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFilterDelete.Name = "cmdFilterDelete";
            this.cmdFilterDelete.Size = new System.Drawing.Size(152, 22);
            this.cmdFilterDelete.Text = "Delete Filter...";
            this.tips.SetToolTipImage(this.cmdFilterDelete, null);
            this.cmdFilterDelete.Click += new System.EventHandler(this.cmdFilterDelete_Click);
            // sepFilters
            this.sepFilters.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.sepFilters.Name = "sepFilters";
            this.sepFilters.Size = new System.Drawing.Size(19, 22);
            this.sepFilters.Text = "   ";
            this.tips.SetToolTipImage(this.sepFilters, null);
            // cmdReports
            this.cmdReports.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.cmdReportList,
                this.mnuReportCurrentTableHTML});
            this.cmdReports.Image = SYTAREX.Data.Properties.Resources.Reports;
            this.cmdReports.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdReports.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdReports.Name = "cmdReports";
            this.cmdReports.Size = new System.Drawing.Size(78, 22);
            this.cmdReports.Text = "Reports";
            this.tips.SetToolTipImage(this.cmdReports, null);
            // cmdReportList
            this.cmdReportList.Image = SYTAREX.Data.Properties.Resources.FilePreview;
            this.cmdReportList.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdReportList.Name = "cmdReportList";
            this.cmdReportList.Size = new System.Drawing.Size(184, 22);
            this.cmdReportList.Text = "Print Current Table";
            this.tips.SetToolTipImage(this.cmdReportList, null);
            this.cmdReportList.Click += new System.EventHandler(this.cmdReportList_Click);
            // mnuReportCurrentTableHTML
            this.mnuReportCurrentTableHTML.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mnuReportCurrentTableHTML.Name = "mnuReportCurrentTableHTML";
            this.mnuReportCurrentTableHTML.Size = new System.Drawing.Size(184, 22);
            this.mnuReportCurrentTableHTML.Text = "Current Table HTML";
            this.tips.SetToolTipImage(this.mnuReportCurrentTableHTML, null);
            this.mnuReportCurrentTableHTML.Visible = false;
            this.mnuReportCurrentTableHTML.Click += new System.EventHandler(this.mnuReportCurrentTableHTML_Click);
            // cmdActions
            this.cmdActions.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.cmdActions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdActions.Image = SYTAREX.Data.Properties.Resources.Actions;
            this.cmdActions.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdActions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdActions.Name = "cmdActions";
            this.cmdActions.Size = new System.Drawing.Size(29, 22);
            this.cmdActions.Text = "Actions";
            this.tips.SetToolTipImage(this.cmdActions, null);
            this.cmdActions.Visible = false;
            // sepReports
            this.sepReports.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.sepReports.Name = "sepReports";
            this.sepReports.Size = new System.Drawing.Size(19, 22);
            this.sepReports.Text = "   ";
            this.tips.SetToolTipImage(this.sepReports, null);
            // status
            this.status.Font = new System.Drawing.Font("Tahoma", 9F);
            this.status.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.cmdAdmin,
                this.lblRows,
                this.lblPAD,
                this.lblSum,
                this.cmdLockLayout,
                this.cmdAutosizeColumns});
            this.status.Location = new System.Drawing.Point(0, 421);
            this.status.Name = "status";
            this.status.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Office2007Silver;
            this.status.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.status.ShowButtonAlways = false;
            this.status.ShowDropButtonAlways = false;
            this.status.Size = new System.Drawing.Size(870, 27);
            this.status.SizingGrip = false;
            this.status.TabIndex = 6;
            this.status.Text = "statusStrip1";
            this.tips.SetToolTipImage(this.status, null);
            // cmdAdmin
            this.cmdAdmin.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.cmdAdmin.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdAdmin.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.cmdAdminCopyXML,
                this.cmdAdminCopyUUID,
                this.toolStripSeparator1,
                this.cmdFilterCopy,
                this.cmdFilterPaste,
                this.toolStripSeparator4,
                this.cmdCopyCriteria,
                this.toolStripSeparator3,
                this.cmdAdminShowDebug,
                this.toolStripSeparator5,
                this.cmdAdminShowAdvancedFilter,
                this.cmdAdminShowSimpleFilter});
            this.cmdAdmin.Image = SYTAREX.Data.Properties.Resources.Actions;
            this.cmdAdmin.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAdmin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdAdmin.Name = "cmdAdmin";
            this.cmdAdmin.Size = new System.Drawing.Size(29, 20);
            this.cmdAdmin.Text = "toolStripDropDownButton1";
            this.tips.SetToolTipImage(this.cmdAdmin, null);
            this.cmdAdmin.DropDownOpening += new System.EventHandler(this.cmdAdmin_DropDownOpening);
            // cmdAdminCopyXML
            this.cmdAdminCopyXML.Image = SYTAREX.Data.Properties.Resources.EditCopy;
            this.cmdAdminCopyXML.Name = "cmdAdminCopyXML";
            this.cmdAdminCopyXML.Size = new System.Drawing.Size(193, 22);
            this.cmdAdminCopyXML.Text = "Copy XML";
            this.tips.SetToolTipImage(this.cmdAdminCopyXML, null);
            // cmdAdminCopyUUID
            this.cmdAdminCopyUUID.Image = SYTAREX.Data.Properties.Resources.EditCopy;
            this.cmdAdminCopyUUID.Name = "cmdAdminCopyUUID";
            this.cmdAdminCopyUUID.Size = new System.Drawing.Size(193, 22);
            this.cmdAdminCopyUUID.Text = "Copy UUID";
            this.tips.SetToolTipImage(this.cmdAdminCopyUUID, null);
            this.cmdAdminCopyUUID.Click += new System.EventHandler(this.cmdAdminCopyUUID_Click);
            // toolStripSeparator1
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(190, 6);
            this.tips.SetToolTipImage(this.toolStripSeparator1, null);
            // cmdFilterCopy
            this.cmdFilterCopy.Image = SYTAREX.Data.Properties.Resources.EditCopy;
            this.cmdFilterCopy.Name = "cmdFilterCopy";
            this.cmdFilterCopy.Size = new System.Drawing.Size(193, 22);
            this.cmdFilterCopy.Text = "Copy Filter";
            this.tips.SetToolTipImage(this.cmdFilterCopy, null);
            this.cmdFilterCopy.Click += new System.EventHandler(this.cmdFilterCopy_Click);
            // cmdFilterPaste
            this.cmdFilterPaste.Image = SYTAREX.Data.Properties.Resources.EditPaste;
            this.cmdFilterPaste.Name = "cmdFilterPaste";
            this.cmdFilterPaste.Size = new System.Drawing.Size(193, 22);
            this.cmdFilterPaste.Text = "Paste Filter";
            this.tips.SetToolTipImage(this.cmdFilterPaste, null);
            this.cmdFilterPaste.Click += new System.EventHandler(this.cmdFilterPaste_Click);
            // toolStripSeparator4
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(190, 6);
            this.tips.SetToolTipImage(this.toolStripSeparator4, null);
            // cmdCopyCriteria
            this.cmdCopyCriteria.Image = SYTAREX.Data.Properties.Resources.EditCopy;
            this.cmdCopyCriteria.Name = "cmdCopyCriteria";
            this.cmdCopyCriteria.Size = new System.Drawing.Size(193, 22);
            this.cmdCopyCriteria.Text = "Copy Criteria";
            this.tips.SetToolTipImage(this.cmdCopyCriteria, null);
            this.cmdCopyCriteria.Click += new System.EventHandler(this.cmdCopyCriteria_Click);
            // toolStripSeparator3
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(190, 6);
            this.tips.SetToolTipImage(this.toolStripSeparator3, null);
            // cmdAdminShowDebug
            this.cmdAdminShowDebug.Image = SYTAREX.Data.Properties.Resources.DBRows;
            this.cmdAdminShowDebug.Name = "cmdAdminShowDebug";
            this.cmdAdminShowDebug.Size = new System.Drawing.Size(193, 22);
            this.cmdAdminShowDebug.Text = "Show Debug";
            this.tips.SetToolTipImage(this.cmdAdminShowDebug, null);
            this.cmdAdminShowDebug.Click += new System.EventHandler(this.cmdAdminShowDebug_Click);
            // toolStripSeparator5
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(190, 6);
            this.tips.SetToolTipImage(this.toolStripSeparator5, null);
            // cmdAdminShowAdvancedFilter
            this.cmdAdminShowAdvancedFilter.Image = SYTAREX.Data.Properties.Resources.PCacheRefresh;
            this.cmdAdminShowAdvancedFilter.Name = "cmdAdminShowAdvancedFilter";
            this.cmdAdminShowAdvancedFilter.Size = new System.Drawing.Size(193, 22);
            this.cmdAdminShowAdvancedFilter.Text = "Show Advanced Filter";
            this.tips.SetToolTipImage(this.cmdAdminShowAdvancedFilter, null);
            this.cmdAdminShowAdvancedFilter.Click += new System.EventHandler(this.cmdAdminShowAdvancedFilter_Click);
            // cmdAdminShowSimpleFilter
            this.cmdAdminShowSimpleFilter.Image = SYTAREX.Data.Properties.Resources.OpNotEquals;
            this.cmdAdminShowSimpleFilter.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAdminShowSimpleFilter.Name = "cmdAdminShowSimpleFilter";
            this.cmdAdminShowSimpleFilter.Size = new System.Drawing.Size(193, 22);
            this.cmdAdminShowSimpleFilter.Text = "Show Simple Filter";
            this.tips.SetToolTipImage(this.cmdAdminShowSimpleFilter, null);
            this.cmdAdminShowSimpleFilter.Click += new System.EventHandler(this.cmdAdminShowSimpleFilter_Click);
            // lblRows
            this.lblRows.Image = SYTAREX.Data.Properties.Resources.DBRows;
            this.lblRows.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblRows.Name = "lblRows";
            this.lblRows.Size = new System.Drawing.Size(30, 17);
            this.lblRows.Text = "0";
            this.tips.SetToolTip(this.lblRows, "Records in current filter");
            this.tips.SetToolTipImage(this.lblRows, null);
            // lblPAD
            this.lblPAD.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblPAD.Name = "lblPAD";
            this.lblPAD.Size = new System.Drawing.Size(752, 17);
            this.lblPAD.Spring = true;
            this.lblPAD.Text = "   ";
            this.tips.SetToolTipImage(this.lblPAD, null);
            // lblSum
            this.lblSum.Image = SYTAREX.Data.Properties.Resources.Sum;
            this.lblSum.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblSum.Name = "lblSum";
            this.lblSum.Size = new System.Drawing.Size(30, 17);
            this.lblSum.Text = "0";
            this.tips.SetToolTipImage(this.lblSum, null);
            // cmdLockLayout
            this.cmdLockLayout.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.cmdLockLayout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdLockLayout.Image = SYTAREX.Data.Properties.Resources.LayoutLock;
            this.cmdLockLayout.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdLockLayout.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdLockLayout.Name = "cmdLockLayout";
            this.cmdLockLayout.Size = new System.Drawing.Size(23, 20);
            this.tips.SetToolTip(this.cmdLockLayout, "Lock table layout when records as refreshed");
            this.tips.SetToolTipImage(this.cmdLockLayout, null);
            this.cmdLockLayout.Visible = false;
            this.cmdLockLayout.Click += new System.EventHandler(this.cmdLockLayout_Click);
            // cmdAutosizeColumns
            this.cmdAutosizeColumns.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.cmdAutosizeColumns.Checked = true;
            this.cmdAutosizeColumns.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cmdAutosizeColumns.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdAutosizeColumns.Image = SYTAREX.Data.Properties.Resources.ColumnAutosize;
            this.cmdAutosizeColumns.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAutosizeColumns.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdAutosizeColumns.Name = "cmdAutosizeColumns";
            this.cmdAutosizeColumns.Size = new System.Drawing.Size(23, 20);
            this.cmdAutosizeColumns.Text = "toolStripButton1";
            this.tips.SetToolTip(this.cmdAutosizeColumns, "Automatically resize columns to fit data");
            this.tips.SetToolTipImage(this.cmdAutosizeColumns, null);
            this.cmdAutosizeColumns.Click += new System.EventHandler(this.cmdAutosizeColumns_Click);
            // tips
            this.tips.InitialDelay = 1000;
            this.tips.ShowDelay = 10000;
            // TableGrid
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.txtSQL);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.toolBar);
            this.Controls.Add(this.status);
            this.Name = "TableGrid";
            this.Size = new System.Drawing.Size(870, 448);
            this.tips.SetToolTipImage(this, null);
            this.Load += new System.EventHandler(this.TableGrid_Load);
            this.mnuFilters.ResumeLayout(false);
            this.panel.ResumeLayout(false);
            this.toolBar.ResumeLayout(false);
            this.toolBar.PerformLayout();
            this.status.ResumeLayout(false);
            this.status.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
