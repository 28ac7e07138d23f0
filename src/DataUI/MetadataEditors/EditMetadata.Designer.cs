namespace SYTAREX.DataUI.MetadataEditors
{
    partial class EditMetadata
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditMetadata));
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.treeMetadata = new SYTAREX.UI.Graphite.GraphiteTree();
            this.imgTree = new System.Windows.Forms.ImageList(this.components);
            this.toolbarFilter = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.txtFilter = new System.Windows.Forms.ToolStripTextBox();
            this.cmdFilterClear = new System.Windows.Forms.ToolStripButton();
            this.splitProperties = new System.Windows.Forms.SplitContainer();
            this.FormPagePreview = new FormPage();
            this.Properties = new System.Windows.Forms.PropertyGrid();
            this.toolbar = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.cmdSyncTable = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdColumnAdd = new System.Windows.Forms.ToolStripButton();
            this.cmdColumnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdVTable = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmdCreateVTable = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdVTableCopyBaseMetadata = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuVTableAddBaseField = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuVTableOptimizeForFormPage = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdPreviewFormPage = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripLabel();
            this.cmdAddTableToPCache = new System.Windows.Forms.ToolStripButton();
            this.cmdPCacheRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripLabel();
            this.cmdFieldMoveUp = new System.Windows.Forms.ToolStripButton();
            this.cmdFieldMoveDown = new System.Windows.Forms.ToolStripButton();
            this.cmmdTools = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmdToolsUpdateCaptions = new System.Windows.Forms.ToolStripMenuItem();
            this.Tips = new SYTAREX.UI.Popups.SuperTooltip(this.components);
            this.mnuVTableAddBaseFields = new System.Windows.Forms.ContextMenuStrip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.toolbarFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitProperties)).BeginInit();
            this.splitProperties.Panel1.SuspendLayout();
            this.splitProperties.Panel2.SuspendLayout();
            this.splitProperties.SuspendLayout();
            this.toolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitMain.Location = new System.Drawing.Point(0, 30);
            this.splitMain.Name = "splitMain";
            // 
            // splitMain.Panel1
            // 
            this.splitMain.Panel1.Controls.Add(this.treeMetadata);
            this.splitMain.Panel1.Controls.Add(this.toolbarFilter);
            this.Tips.SetToolTipImage(this.splitMain.Panel1, null);
            // 
            // splitMain.Panel2
            // 
            this.splitMain.Panel2.Controls.Add(this.splitProperties);
            this.Tips.SetToolTipImage(this.splitMain.Panel2, null);
            this.splitMain.Size = new System.Drawing.Size(1026, 590);
            this.splitMain.SplitterDistance = 280;
            this.splitMain.TabIndex = 1;
            this.Tips.SetToolTipImage(this.splitMain, null);
            this.splitMain.Resize += new System.EventHandler(this.splitContainer1_Resize);
            // 
            // treeMetadata
            // 
            this.treeMetadata.AllowDrop = true;
            this.treeMetadata.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeMetadata.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.treeMetadata.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeMetadata.HideSelection = false;
            this.treeMetadata.HilightBackground = System.Drawing.Color.RoyalBlue;
            this.treeMetadata.HilightText = System.Drawing.Color.White;
            this.treeMetadata.ImageIndex = 0;
            this.treeMetadata.ImageList = this.imgTree;
            this.treeMetadata.Location = new System.Drawing.Point(0, 30);
            this.treeMetadata.Name = "treeMetadata";
            this.treeMetadata.SelectedImageIndex = 0;
            this.treeMetadata.ShowRootLines = false;
            this.treeMetadata.Size = new System.Drawing.Size(280, 560);
            this.treeMetadata.TabIndex = 0;
            this.Tips.SetToolTipImage(this.treeMetadata, null);
            this.treeMetadata.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeMetadata_BeforeExpand);
            this.treeMetadata.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeMetadata_BeforeSelect);
            this.treeMetadata.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeMetadata_AfterSelect);
            this.treeMetadata.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeMetadata_NodeMouseClick);
            this.treeMetadata.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeMetadata_DragDrop);
            this.treeMetadata.DragOver += new System.Windows.Forms.DragEventHandler(this.treeMetadata_DragOver);
            this.treeMetadata.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeMetadata_MouseDown);
            // 
            // imgTree
            // 
            this.imgTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgTree.ImageStream")));
            this.imgTree.TransparentColor = System.Drawing.Color.Transparent;
            this.imgTree.Images.SetKeyName(0, "table");
            this.imgTree.Images.SetKeyName(1, "field");
            this.imgTree.Images.SetKeyName(2, "database");
            this.imgTree.Images.SetKeyName(3, "folder");
            this.imgTree.Images.SetKeyName(4, "view");
            this.imgTree.Images.SetKeyName(5, "key");
            this.imgTree.Images.SetKeyName(6, "vtable");
            // 
            // toolbarFilter
            // 
            this.toolbarFilter.AutoSize = false;
            this.toolbarFilter.BackColor = System.Drawing.Color.Transparent;
            this.toolbarFilter.ClickThrough = true;
            this.toolbarFilter.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolbarFilter.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolbarFilter.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbarFilter.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.txtFilter,
            this.cmdFilterClear});
            this.toolbarFilter.Location = new System.Drawing.Point(0, 0);
            this.toolbarFilter.Name = "toolbarFilter";
            this.toolbarFilter.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Default;
            this.toolbarFilter.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.toolbarFilter.ShowButtonAlways = false;
            this.toolbarFilter.ShowDropButtonAlways = false;
            this.toolbarFilter.Size = new System.Drawing.Size(280, 30);
            this.toolbarFilter.SuppressHighlighting = false;
            this.toolbarFilter.TabIndex = 1;
            this.toolbarFilter.Text = "plasticToolStrip1";
            this.Tips.SetToolTipImage(this.toolbarFilter, null);
            // 
            // txtFilter
            // 
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.txtFilter.Size = new System.Drawing.Size(150, 25);
            this.Tips.SetToolTipImage(this.txtFilter, null);
            this.txtFilter.TextChanged += new System.EventHandler(this.txtFilter_TextChanged);
            // 
            // cmdFilterClear
            // 
            this.cmdFilterClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdFilterClear.Image = global::SYTAREX.Data.Properties.Resources.FilterClear;
            this.cmdFilterClear.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFilterClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdFilterClear.Name = "cmdFilterClear";
            this.cmdFilterClear.Size = new System.Drawing.Size(23, 22);
            this.cmdFilterClear.Text = "toolStripButton1";
            this.Tips.SetToolTipImage(this.cmdFilterClear, null);
            this.cmdFilterClear.ToolTipText = "Clear Filter";
            this.cmdFilterClear.Click += new System.EventHandler(this.cmdFilterClear_Click);
            // 
            // splitProperties
            // 
            this.splitProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitProperties.Location = new System.Drawing.Point(0, 0);
            this.splitProperties.Name = "splitProperties";
            // 
            // splitProperties.Panel1
            // 
            this.splitProperties.Panel1.Controls.Add(this.FormPagePreview);
            this.Tips.SetToolTipImage(this.splitProperties.Panel1, null);
            this.splitProperties.Panel1Collapsed = true;
            // 
            // splitProperties.Panel2
            // 
            this.splitProperties.Panel2.Controls.Add(this.Properties);
            this.Tips.SetToolTipImage(this.splitProperties.Panel2, null);
            this.splitProperties.Size = new System.Drawing.Size(742, 590);
            this.splitProperties.SplitterDistance = 368;
            this.splitProperties.TabIndex = 1;
            this.Tips.SetToolTipImage(this.splitProperties, null);
            // 
            // FormPagePreview
            // 
            this.FormPagePreview.AutoScroll = true;
            this.FormPagePreview.BackColor = System.Drawing.Color.White;
            this.FormPagePreview.DataBinder = null;
            this.FormPagePreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FormPagePreview.Location = new System.Drawing.Point(0, 0);
            this.FormPagePreview.Margin = new System.Windows.Forms.Padding(0);
            this.FormPagePreview.Name = "FormPagePreview";
            this.FormPagePreview.Size = new System.Drawing.Size(368, 100);
            this.FormPagePreview.TabIndex = 0;
            this.FormPagePreview.TableName = null;
            this.FormPagePreview.TipProvider = null;
            this.Tips.SetToolTipImage(this.FormPagePreview, null);
            // 
            // Properties
            // 
            this.Properties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Properties.Location = new System.Drawing.Point(0, 0);
            this.Properties.Name = "Properties";
            this.Properties.Size = new System.Drawing.Size(742, 590);
            this.Properties.TabIndex = 0;
            this.Properties.ToolbarVisible = false;
            this.Tips.SetToolTipImage(this.Properties, null);
            this.Properties.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.Properties_PropertyValueChanged);
            // 
            // toolbar
            // 
            this.toolbar.AutoSize = false;
            this.toolbar.ClickThrough = true;
            this.toolbar.Font = new System.Drawing.Font("Calibri", 10F);
            this.toolbar.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdSyncTable,
            this.toolStripSeparator3,
            this.cmdColumnAdd,
            this.cmdColumnDelete,
            this.toolStripSeparator4,
            this.cmdVTable,
            this.cmdPreviewFormPage,
            this.toolStripSeparator2,
            this.cmdAddTableToPCache,
            this.cmdPCacheRefresh,
            this.toolStripSeparator1,
            this.cmdFieldMoveUp,
            this.cmdFieldMoveDown,
            this.cmmdTools});
            this.toolbar.Location = new System.Drawing.Point(0, 0);
            this.toolbar.Name = "toolbar";
            this.toolbar.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Office2007;
            this.toolbar.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.toolbar.ShowButtonAlways = false;
            this.toolbar.ShowDropButtonAlways = false;
            this.toolbar.Size = new System.Drawing.Size(1026, 30);
            this.toolbar.SuppressHighlighting = false;
            this.toolbar.TabIndex = 0;
            this.toolbar.Text = "toolStrip1";
            this.Tips.SetToolTipImage(this.toolbar, null);
            // 
            // cmdSyncTable
            // 
            this.cmdSyncTable.Image = global::SYTAREX.Data.Properties.Resources.MDSyncTable;
            this.cmdSyncTable.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdSyncTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdSyncTable.Name = "cmdSyncTable";
            this.cmdSyncTable.Size = new System.Drawing.Size(86, 22);
            this.cmdSyncTable.Text = "Sync Table";
            this.Tips.SetToolTipImage(this.cmdSyncTable, null);
            this.cmdSyncTable.Click += new System.EventHandler(this.cmdSyncTable_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            this.Tips.SetToolTipImage(this.toolStripSeparator3, null);
            // 
            // cmdColumnAdd
            // 
            this.cmdColumnAdd.Image = global::SYTAREX.Data.Properties.Resources.ColumnAdd;
            this.cmdColumnAdd.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdColumnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdColumnAdd.Name = "cmdColumnAdd";
            this.cmdColumnAdd.Size = new System.Drawing.Size(95, 22);
            this.cmdColumnAdd.Text = "Add Column";
            this.Tips.SetToolTipImage(this.cmdColumnAdd, null);
            this.cmdColumnAdd.Click += new System.EventHandler(this.cmdColumnAdd_Click);
            // 
            // cmdColumnDelete
            // 
            this.cmdColumnDelete.Image = global::SYTAREX.Data.Properties.Resources.ColumnDelete;
            this.cmdColumnDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdColumnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdColumnDelete.Name = "cmdColumnDelete";
            this.cmdColumnDelete.Size = new System.Drawing.Size(111, 22);
            this.cmdColumnDelete.Text = "Delete Column";
            this.Tips.SetToolTipImage(this.cmdColumnDelete, null);
            this.cmdColumnDelete.Click += new System.EventHandler(this.cmdColumnDelete_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            this.Tips.SetToolTipImage(this.toolStripSeparator4, null);
            // 
            // cmdVTable
            // 
            this.cmdVTable.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdCreateVTable,
            this.cmdVTableCopyBaseMetadata,
            this.mnuVTableAddBaseField,
            this.mnuVTableOptimizeForFormPage});
            this.cmdVTable.Image = global::SYTAREX.Data.Properties.Resources.VTable;
            this.cmdVTable.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdVTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdVTable.Name = "cmdVTable";
            this.cmdVTable.Size = new System.Drawing.Size(75, 22);
            this.cmdVTable.Text = "VTable";
            this.Tips.SetToolTipImage(this.cmdVTable, null);
            this.cmdVTable.Click += new System.EventHandler(this.cmdVTable_Click);
            // 
            // cmdCreateVTable
            // 
            this.cmdCreateVTable.Image = global::SYTAREX.Data.Properties.Resources.VTableAdd;
            this.cmdCreateVTable.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdCreateVTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdCreateVTable.Name = "cmdCreateVTable";
            this.cmdCreateVTable.Size = new System.Drawing.Size(206, 22);
            this.cmdCreateVTable.Text = "Create VTable";
            this.Tips.SetToolTipImage(this.cmdCreateVTable, null);
            this.cmdCreateVTable.Click += new System.EventHandler(this.cmdCreateVTable_Click);
            // 
            // cmdVTableCopyBaseMetadata
            // 
            this.cmdVTableCopyBaseMetadata.Image = global::SYTAREX.Data.Properties.Resources.EditCopy;
            this.cmdVTableCopyBaseMetadata.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdVTableCopyBaseMetadata.Name = "cmdVTableCopyBaseMetadata";
            this.cmdVTableCopyBaseMetadata.Size = new System.Drawing.Size(206, 22);
            this.cmdVTableCopyBaseMetadata.Text = "Copy Base Metadata";
            this.Tips.SetToolTip(this.cmdVTableCopyBaseMetadata, "Copy the metadata from the physical object the selected object is based on.");
            this.Tips.SetToolTipImage(this.cmdVTableCopyBaseMetadata, null);
            this.cmdVTableCopyBaseMetadata.Click += new System.EventHandler(this.cmdVTableCopyBaseMetadata_Click);
            // 
            // mnuVTableAddBaseField
            // 
            this.mnuVTableAddBaseField.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.mnuVTableAddBaseField.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mnuVTableAddBaseField.Name = "mnuVTableAddBaseField";
            this.mnuVTableAddBaseField.Size = new System.Drawing.Size(206, 22);
            this.mnuVTableAddBaseField.Text = "Add Base Field";
            this.Tips.SetToolTipImage(this.mnuVTableAddBaseField, null);
            this.mnuVTableAddBaseField.DropDownOpening += new System.EventHandler(this.mnuVTableAddBaseField_DropDownOpening);
            this.mnuVTableAddBaseField.Click += new System.EventHandler(this.mnuVTableAddBaseField_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(57, 6);
            this.Tips.SetToolTipImage(this.toolStripMenuItem1, null);
            // 
            // mnuVTableOptimizeForFormPage
            // 
            this.mnuVTableOptimizeForFormPage.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mnuVTableOptimizeForFormPage.Name = "mnuVTableOptimizeForFormPage";
            this.mnuVTableOptimizeForFormPage.Size = new System.Drawing.Size(206, 22);
            this.mnuVTableOptimizeForFormPage.Text = "Optimize for FormPage";
            this.Tips.SetToolTipImage(this.mnuVTableOptimizeForFormPage, null);
            this.mnuVTableOptimizeForFormPage.Click += new System.EventHandler(this.mnuVTableOptimizeForFormPage_Click);
            // 
            // cmdPreviewFormPage
            // 
            this.cmdPreviewFormPage.Image = global::SYTAREX.Data.Properties.Resources.FilePreview;
            this.cmdPreviewFormPage.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdPreviewFormPage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdPreviewFormPage.Name = "cmdPreviewFormPage";
            this.cmdPreviewFormPage.Size = new System.Drawing.Size(133, 22);
            this.cmdPreviewFormPage.Text = "Preview FormPage";
            this.Tips.SetToolTipImage(this.cmdPreviewFormPage, null);
            this.cmdPreviewFormPage.Click += new System.EventHandler(this.cmdPreviewFormPage_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(17, 22);
            this.toolStripSeparator2.Text = "   ";
            this.Tips.SetToolTipImage(this.toolStripSeparator2, null);
            // 
            // cmdAddTableToPCache
            // 
            this.cmdAddTableToPCache.Image = global::SYTAREX.Data.Properties.Resources.PCacheAdd;
            this.cmdAddTableToPCache.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAddTableToPCache.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdAddTableToPCache.Name = "cmdAddTableToPCache";
            this.cmdAddTableToPCache.Size = new System.Drawing.Size(109, 22);
            this.cmdAddTableToPCache.Text = "Add to PCache";
            this.Tips.SetToolTipImage(this.cmdAddTableToPCache, null);
            this.cmdAddTableToPCache.Visible = false;
            this.cmdAddTableToPCache.Click += new System.EventHandler(this.cmdAddTableToPCache_Click);
            // 
            // cmdPCacheRefresh
            // 
            this.cmdPCacheRefresh.Image = global::SYTAREX.Data.Properties.Resources.PCacheRefresh;
            this.cmdPCacheRefresh.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdPCacheRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdPCacheRefresh.Name = "cmdPCacheRefresh";
            this.cmdPCacheRefresh.Size = new System.Drawing.Size(115, 22);
            this.cmdPCacheRefresh.Text = "Refresh PCache";
            this.Tips.SetToolTipImage(this.cmdPCacheRefresh, null);
            this.cmdPCacheRefresh.Visible = false;
            this.cmdPCacheRefresh.Click += new System.EventHandler(this.cmdPCacheRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(17, 22);
            this.toolStripSeparator1.Text = "   ";
            this.Tips.SetToolTipImage(this.toolStripSeparator1, null);
            // 
            // cmdFieldMoveUp
            // 
            this.cmdFieldMoveUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdFieldMoveUp.Enabled = false;
            this.cmdFieldMoveUp.Image = global::SYTAREX.Data.Properties.Resources.MoveUp;
            this.cmdFieldMoveUp.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFieldMoveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdFieldMoveUp.Name = "cmdFieldMoveUp";
            this.cmdFieldMoveUp.Size = new System.Drawing.Size(23, 22);
            this.cmdFieldMoveUp.Text = "toolStripButton1";
            this.Tips.SetToolTipImage(this.cmdFieldMoveUp, null);
            this.cmdFieldMoveUp.Click += new System.EventHandler(this.cmdFieldMoveUp_Click);
            // 
            // cmdFieldMoveDown
            // 
            this.cmdFieldMoveDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdFieldMoveDown.Enabled = false;
            this.cmdFieldMoveDown.Image = global::SYTAREX.Data.Properties.Resources.MoveDown;
            this.cmdFieldMoveDown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdFieldMoveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdFieldMoveDown.Name = "cmdFieldMoveDown";
            this.cmdFieldMoveDown.Size = new System.Drawing.Size(23, 22);
            this.cmdFieldMoveDown.Text = "toolStripButton2";
            this.Tips.SetToolTipImage(this.cmdFieldMoveDown, null);
            this.cmdFieldMoveDown.Click += new System.EventHandler(this.cmdFieldMoveDown_Click);
            // 
            // cmmdTools
            // 
            this.cmmdTools.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.cmmdTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdToolsUpdateCaptions});
            this.cmmdTools.Image = global::SYTAREX.Data.Properties.Resources.Actions;
            this.cmmdTools.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmmdTools.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmmdTools.Name = "cmmdTools";
            this.cmmdTools.Size = new System.Drawing.Size(65, 22);
            this.cmmdTools.Text = "Tools";
            this.Tips.SetToolTipImage(this.cmmdTools, null);
            // 
            // cmdToolsUpdateCaptions
            // 
            this.cmdToolsUpdateCaptions.Image = global::SYTAREX.Data.Properties.Resources.Rename;
            this.cmdToolsUpdateCaptions.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdToolsUpdateCaptions.Name = "cmdToolsUpdateCaptions";
            this.cmdToolsUpdateCaptions.Size = new System.Drawing.Size(169, 22);
            this.cmdToolsUpdateCaptions.Text = "Update Captions";
            this.Tips.SetToolTip(this.cmdToolsUpdateCaptions, "Update the caption field for the current table based on the CaptionFieldName");
            this.Tips.SetToolTipImage(this.cmdToolsUpdateCaptions, null);
            this.cmdToolsUpdateCaptions.Click += new System.EventHandler(this.cmdToolsUpdateCaptions_Click);
            // 
            // Tips
            // 
            this.Tips.InitialDelay = 1000;
            this.Tips.ShowDelay = 10000;
            // 
            // mnuVTableAddBaseFields
            // 
            this.mnuVTableAddBaseFields.Name = "mnuVTableAddBaseFields";
            this.mnuVTableAddBaseFields.Size = new System.Drawing.Size(61, 4);
            this.Tips.SetToolTipImage(this.mnuVTableAddBaseFields, null);
            // 
            // EditMetadata
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1026, 620);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.toolbar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "EditMetadata";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Metadata Manager";
            this.Tips.SetToolTipImage(this, null);
            this.Activated += new System.EventHandler(this.EditMetadata_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMetadataTables_FormClosing);
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.toolbarFilter.ResumeLayout(false);
            this.toolbarFilter.PerformLayout();
            this.splitProperties.Panel1.ResumeLayout(false);
            this.splitProperties.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitProperties)).EndInit();
            this.splitProperties.ResumeLayout(false);
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private SYTAREX.UI.Plastic.PlasticToolStrip toolbar;
        private System.Windows.Forms.SplitContainer splitMain;
        private SYTAREX.UI.Graphite.GraphiteTree treeMetadata;
        private System.Windows.Forms.PropertyGrid Properties;
        private System.Windows.Forms.ToolStripButton cmdSyncTable;
        private System.Windows.Forms.ImageList imgTree;
        private System.Windows.Forms.ToolStripButton cmdAddTableToPCache;
        private SYTAREX.UI.Plastic.PlasticToolStrip toolbarFilter;
        private System.Windows.Forms.ToolStripTextBox txtFilter;
        private System.Windows.Forms.ToolStripButton cmdFilterClear;
        private System.Windows.Forms.ToolStripButton cmdFieldMoveUp;
        private System.Windows.Forms.ToolStripButton cmdFieldMoveDown;
        private System.Windows.Forms.ToolStripButton cmdPCacheRefresh;
        private System.Windows.Forms.ToolStripLabel toolStripSeparator2;
        private System.Windows.Forms.ToolStripLabel toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton cmdColumnAdd;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton cmdColumnDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton cmdPreviewFormPage;
        private System.Windows.Forms.SplitContainer splitProperties;
        private FormPage FormPagePreview;
        private SYTAREX.UI.Popups.SuperTooltip Tips;
        private System.Windows.Forms.ToolStripDropDownButton cmmdTools;
        private System.Windows.Forms.ToolStripMenuItem cmdToolsUpdateCaptions;
        private System.Windows.Forms.ToolStripDropDownButton cmdVTable;
        private System.Windows.Forms.ToolStripMenuItem cmdCreateVTable;
        private System.Windows.Forms.ToolStripMenuItem cmdVTableCopyBaseMetadata;
        private System.Windows.Forms.ToolStripMenuItem mnuVTableAddBaseField;
        private System.Windows.Forms.ContextMenuStrip mnuVTableAddBaseFields;
        private System.Windows.Forms.ToolStripMenuItem mnuVTableOptimizeForFormPage;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
    }
}
