/*
 * Shows the rows of a self-referencing table as a tree that loads one level at a time, and edits
 * those rows through toolbar, context-menu and drag-and-drop commands. An Init overload stores the
 * DataEngine (and optionally a MetadataCache) and registers each record table's glyph in the image
 * list. InitTree then reads the top-level rows (UUIDParent null) from ViewName, under an optional
 * root caption node. Deeper levels are read on expand, when a node's only child carries the
 * hourglass image key. Add, rename, clone, delete and move commands run SQL against TableName and
 * raise Before/After events so the host can veto or react. The UUIDPath string ("$" followed by
 * backslash-joined UUIDs) carries the selection across each RefreshTree rebuild; TableName and
 * ViewName must be set before Init, because InitTree queries at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.UI.Graphite;
using SYTAREX.UI.Plastic;
using SYTAREX.Data.Properties;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// Provides a standardized interface for managing hierarchical data records.  Allows viewers to interact
    /// with a DataTable as a tree based data collection.
    /// </summary>
    [ToolboxBitmap(@"P:\SYTAREX\Library\Data\UI\RecordTree\Resources\Toolbox.png")]
    public class RecordTree : UserControl, IDataBinderColumn
    {
        /// <summary>
        /// These three keys serve two purposes: they are image-list keys, and "$" is also the
        /// prefix of UUIDPath strings. NodeIsRoot and the root-selection checks look for the "$"
        /// key, TableImageKey falls back to the "#" folder key, and LoadNodeExpansion looks for the
        /// "&amp;" hourglass key.
        /// </summary>
        private const string NODE_TYPE_DATABASE = "$";
        private const string NODE_TYPE_FOLDER   = "#";
        private const string NODE_TYPE_HOURGLASS = "&";

        private System.ComponentModel.IContainer    components;
        private ToolStripButton                     cmdRefresh;
        private ToolStripButton                     cmdDelete;
        private ToolStripDropDownButton             cmdAddRecord;
        private GraphiteTree                        tree;
        private ImageList                           imageList;
        private PlasticToolStrip                    toolbar;
        private Timer                               timer;
        private ImageList                           imageListDrag;
        private ToolStripButton                     cmdRecordSave;
        private ToolStripButton                     cmdRecordRevert;
        private ToolStripButton                     cmdAddFolder;
        private ToolStripLabel                      toolStripSeparator1;
        private ToolStripLabel                      toolStripSeparator2;
        private ContextMenuStrip                    menuFolder;
        private ToolStripMenuItem                   mnuDelete;
        private ToolStripMenuItem                   mnuRename;
        private ToolStripButton                     cmdClone;
        private ToolStripMenuItem                   mnuClone;
        private ToolStripMenuItem                   cmdFolderMove;

        #region Component Designer generated code

        /// <summary>
        /// The components container owns imageList, imageListDrag, timer and menuFolder, because
        /// each was constructed with it in InitializeComponent, so disposing it releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires every toolbar, menu and tree event to the handlers below. Save, Revert and the
        /// folder Move item start hidden. mnuDelete and mnuClone reuse the toolbar buttons' click
        /// handlers. The 200 ms timer drives auto-scroll while dragging.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.toolbar = new SYTAREX.UI.Plastic.PlasticToolStrip();
            this.cmdRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripLabel();
            this.cmdAddRecord = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmdAddFolder = new System.Windows.Forms.ToolStripButton();
            this.cmdClone = new System.Windows.Forms.ToolStripButton();
            this.cmdDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripLabel();
            this.cmdRecordSave = new System.Windows.Forms.ToolStripButton();
            this.cmdRecordRevert = new System.Windows.Forms.ToolStripButton();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.imageListDrag = new System.Windows.Forms.ImageList(this.components);
            this.tree = new SYTAREX.UI.Graphite.GraphiteTree();
            this.menuFolder = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRename = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClone = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdFolderMove = new System.Windows.Forms.ToolStripMenuItem();
            this.toolbar.SuspendLayout();
            this.menuFolder.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // toolbar
            // 
            this.toolbar.AutoSize = false;
            this.toolbar.ClickThrough = true;
            this.toolbar.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolbar.GripMargin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdRefresh,
            this.toolStripSeparator1,
            this.cmdAddRecord,
            this.cmdAddFolder,
            this.cmdClone,
            this.cmdDelete,
            this.toolStripSeparator2,
            this.cmdRecordSave,
            this.cmdRecordRevert});
            this.toolbar.Location = new System.Drawing.Point(0, 0);
            this.toolbar.Name = "toolbar";
            this.toolbar.OfficeRendererStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Office2007;
            this.toolbar.Padding = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.toolbar.ShowButtonAlways = false;
            this.toolbar.ShowDropButtonAlways = false;
            this.toolbar.Size = new System.Drawing.Size(390, 30);
            this.toolbar.SuppressHighlighting = false;
            this.toolbar.TabIndex = 1;
            this.toolbar.Text = "plasticToolStrip1";
            // 
            // cmdRefresh
            // 
            this.cmdRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdRefresh.Image = SYTAREX.Data.Properties.Resources.Refresh;
            this.cmdRefresh.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdRefresh.Name = "cmdRefresh";
            this.cmdRefresh.Size = new System.Drawing.Size(23, 22);
            this.cmdRefresh.Text = "Refresh procedrue tree";
            this.cmdRefresh.ToolTipText = "Refresh";
            this.cmdRefresh.Click += new System.EventHandler(this.cmdRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(10, 22);
            this.toolStripSeparator1.Text = " ";
            // 
            // cmdAddRecord
            // 
            this.cmdAddRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdAddRecord.Image = SYTAREX.Data.Properties.Resources.RecordAdd;
            this.cmdAddRecord.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAddRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdAddRecord.Name = "cmdAddRecord";
            this.cmdAddRecord.Size = new System.Drawing.Size(29, 22);
            this.cmdAddRecord.Text = "toolStripDropDownButton1";
            this.cmdAddRecord.ToolTipText = "Add New Record";
            this.cmdAddRecord.DropDownOpening += new System.EventHandler(this.cmdAddRecord_DropDownOpening);
            // 
            // cmdAddFolder
            // 
            this.cmdAddFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdAddFolder.Image = SYTAREX.Data.Properties.Resources.FolderAdd;
            this.cmdAddFolder.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdAddFolder.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdAddFolder.Name = "cmdAddFolder";
            this.cmdAddFolder.Size = new System.Drawing.Size(23, 22);
            this.cmdAddFolder.Text = "Add Folder";
            this.cmdAddFolder.ToolTipText = "Add Folder";
            this.cmdAddFolder.Click += new System.EventHandler(this.cmdAddFolder_Click);
            // 
            // cmdClone
            // 
            this.cmdClone.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdClone.Image = SYTAREX.Data.Properties.Resources.EditCopy;
            this.cmdClone.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdClone.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdClone.Name = "cmdClone";
            this.cmdClone.Size = new System.Drawing.Size(23, 22);
            this.cmdClone.Text = "Clone";
            this.cmdClone.Click += new System.EventHandler(this.cmdClone_Click);
            // 
            // cmdDelete
            // 
            this.cmdDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdDelete.Image = SYTAREX.Data.Properties.Resources.RecordDelete;
            this.cmdDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdDelete.Name = "cmdDelete";
            this.cmdDelete.Size = new System.Drawing.Size(23, 22);
            this.cmdDelete.Text = "Delete";
            this.cmdDelete.Click += new System.EventHandler(this.cmdDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(10, 22);
            this.toolStripSeparator2.Text = " ";
            // 
            // cmdRecordSave
            // 
            this.cmdRecordSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdRecordSave.Image = SYTAREX.Data.Properties.Resources.FileSave;
            this.cmdRecordSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdRecordSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdRecordSave.Name = "cmdRecordSave";
            this.cmdRecordSave.Size = new System.Drawing.Size(23, 22);
            this.cmdRecordSave.Text = "toolStripButton1";
            this.cmdRecordSave.ToolTipText = "Save Record";
            this.cmdRecordSave.Visible = false;
            this.cmdRecordSave.Click += new System.EventHandler(this.cmdRecordSave_Click);
            // 
            // cmdRecordRevert
            // 
            this.cmdRecordRevert.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdRecordRevert.Image = SYTAREX.Data.Properties.Resources.EditUndo;
            this.cmdRecordRevert.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cmdRecordRevert.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdRecordRevert.Name = "cmdRecordRevert";
            this.cmdRecordRevert.Size = new System.Drawing.Size(23, 22);
            this.cmdRecordRevert.Text = "toolStripButton2";
            this.cmdRecordRevert.ToolTipText = "Revert Record";
            this.cmdRecordRevert.Visible = false;
            this.cmdRecordRevert.Click += new System.EventHandler(this.cmdRecordRevert_Click);
            // 
            // timer
            // 
            this.timer.Interval = 200;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // imageListDrag
            // 
            this.imageListDrag.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListDrag.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListDrag.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // tree
            // 
            this.tree.AllowDrop = true;
            this.tree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tree.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.tree.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tree.HideSelection = false;
            this.tree.HilightBackground = System.Drawing.Color.CornflowerBlue;
            this.tree.HilightText = System.Drawing.Color.White;
            this.tree.ImageIndex = 0;
            this.tree.ImageList = this.imageList;
            this.tree.Location = new System.Drawing.Point(3, 134);
            this.tree.Name = "tree";
            this.tree.SelectedImageIndex = 0;
            this.tree.Size = new System.Drawing.Size(121, 97);
            this.tree.TabIndex = 2;
            this.tree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.RecordTree_AfterLabelEdit);
            this.tree.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterExpand);
            this.tree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tree_ItemDrag);
            this.tree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tree_BeforeSelect);
            this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterSelect);
            this.tree.DragDrop += new System.Windows.Forms.DragEventHandler(this.tree_DragDrop);
            this.tree.DragEnter += new System.Windows.Forms.DragEventHandler(this.tree_DragEnter);
            this.tree.DragOver += new System.Windows.Forms.DragEventHandler(this.tree_DragOver);
            this.tree.DragLeave += new System.EventHandler(this.tree_DragLeave);
            this.tree.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.tree_GiveFeedback);
            this.tree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tree_MouseUp);
            // 
            // menuFolder
            // 
            this.menuFolder.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuDelete,
            this.mnuRename,
            this.mnuClone,
            this.cmdFolderMove});
            this.menuFolder.Name = "menuFolder";
            this.menuFolder.Size = new System.Drawing.Size(153, 114);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Image = SYTAREX.Data.Properties.Resources.RecordDelete;
            this.mnuDelete.Name = "mnuDelete";
            this.mnuDelete.Size = new System.Drawing.Size(152, 22);
            this.mnuDelete.Text = "Delete";
            this.mnuDelete.Click += new System.EventHandler(this.cmdDelete_Click);
            // 
            // mnuRename
            // 
            this.mnuRename.Image = SYTAREX.Data.Properties.Resources.Rename;
            this.mnuRename.Name = "mnuRename";
            this.mnuRename.Size = new System.Drawing.Size(152, 22);
            this.mnuRename.Text = "Rename";
            this.mnuRename.Click += new System.EventHandler(this.mnuRename_Click);
            // 
            // mnuClone
            // 
            this.mnuClone.Image = SYTAREX.Data.Properties.Resources.FolderClone;
            this.mnuClone.Name = "mnuClone";
            this.mnuClone.Size = new System.Drawing.Size(152, 22);
            this.mnuClone.Text = "Clone";
            this.mnuClone.Click += new System.EventHandler(this.cmdClone_Click);
            // 
            // cmdFolderMove
            // 
            this.cmdFolderMove.Image = SYTAREX.Data.Properties.Resources.FolderMove;
            this.cmdFolderMove.Name = "cmdFolderMove";
            this.cmdFolderMove.Size = new System.Drawing.Size(152, 22);
            this.cmdFolderMove.Text = "Move...";
            this.cmdFolderMove.Visible = false;
            this.cmdFolderMove.Click += new System.EventHandler(this.cmdFolderMove_Click);
            // 
            // RecordTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tree);
            this.Controls.Add(this.toolbar);
            this.Name = "RecordTree";
            this.Size = new System.Drawing.Size(390, 410);
            this.Load += new System.EventHandler(this.RecordTree_Load);
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            this.menuFolder.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// The Allow* delegates return a bool, and returning false vetoes the action. The
        /// select-style handlers instead carry a RecordTreeSelectArgs whose Cancel flag the code
        /// checks after raising them.
        /// </summary>
        public delegate void BeforeRecordSelectHandler(object Sender, RecordTreeSelectArgs Args);
        public delegate void AfterRecordSelectHandler(object Sender, RecordTreeNode Node);
        public delegate void AddRecordHandler(object Sender, RecordTreeAddArgs Args);
        public delegate bool AllowAddRecordHandler(string AddTable, RecordTreeNode ParentNode);
        public delegate bool AllowMoveRecordHandler(RecordTreeNode RecordNode, RecordTreeNode ParentNode);

        /// <summary>
        /// BeforeRecordDelete and BeforeRecordClone reuse the select handler type, so a subscriber
        /// cancels them the same way, by setting args.Cancel.
        /// </summary>
        public event BeforeRecordSelectHandler BeforeRecordSelect;
        public event BeforeRecordSelectHandler BeforeRecordDelete;
        public event BeforeRecordSelectHandler BeforeRecordClone;
        public event AfterRecordSelectHandler AfterRecordSelect;
        public event AfterRecordSelectHandler AfterRecordDelete;
        public event AfterRecordSelectHandler AfterRecordClone;
        public event AddRecordHandler AddRecord;
        public event AllowAddRecordHandler AllowAddRecord;
        public event AllowMoveRecordHandler AllowMoveRecord;
        public event AllowMoveRecordHandler BeforeMoveRecord;
        public event EventHandler RecordSave;
        public event EventHandler RecordRevert;
        public event StatusMessageHandler StatusMessage;

        /// <summary>
        /// Sending an empty message clears whatever status text the host last showed. The UUIDPath
        /// setter uses this once it has finished navigating.
        /// </summary>
        private void DoStatusMessage()
        {
            DoStatusMessage("");
        }

        private void DoStatusMessage(string Message)
        {
            if (StatusMessage != null)
                StatusMessage(Message);
        }

        /// <summary>
        /// Every query in this control goes through _Engine, which stays null until an Init
        /// overload or Clone assigns it. _Metadata is only set by the MetadataCache overloads.
        /// </summary>
        internal DataEngine _Engine;
        internal MetadataCache _Metadata;

        private bool _blnAllowFolders = true;
        private bool _blnAllowRootSelection = true;
        private bool _blnConfirmDelete = true;
        /// <summary>
        /// When this collection holds at least one table, InitTree shows the add-record drop-down
        /// and hides the plain add-folder button. It also supplies the entries of that drop-down.
        /// </summary>
        private Collection<RecordTreeTable> _colTables = new Collection<RecordTreeTable>();

        private string _strRootCaption = "Database";
        /// <summary>
        /// _strTableName is inserted by string.Format into every update, delete and insert target.
        /// _strViewName is inserted into both select statements that fill the tree.
        /// </summary>
        internal string _strTableName = "";
        private string _strViewName = "";

        private bool _blnAllowEdits = false;

        /// <summary>
        /// dragNode is set in tree_ItemDrag and cleared after a completed or vetoed drop; while it
        /// is null, a drop is ignored. tempDropNode remembers the last hovered node, so that
        /// DragOver changes the selection only when the cursor moves onto a different node.
        /// </summary>
        private TreeNode dragNode;
        private TreeNode tempDropNode;

        /// <summary>
        /// The image list is seeded with the three fixed keys before any table glyph is added, so
        /// the root, folder and hourglass keys resolve even before Init runs.
        /// </summary>
        public RecordTree()
        {
            InitializeComponent();
            InitImageList();
        }

        /// <summary>
        /// Docking is applied at load time; until then the designer's fixed location and size for
        /// the tree are in effect.
        /// </summary>
        private void RecordTree_Load(object sender, EventArgs e)
        {
            tree.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Initializes component with a live database connection.  A valid database connection must be
        /// established before InitRecordTree may be called.
        /// </summary>
        /// <param name="Engine">Active DataEngine reference</param>
        public void Init(DataEngine Engine)
        {
            _Engine = Engine;
            InitRecordTables();
            InitTree();
        }

        /// <summary>
        /// Initializes component with a live database connection.  A valid database connection must be
        /// established before InitRecordTree may be called.
        /// </summary>
        /// <param name="Metadata">Active MetadataCache reference</param>
        public virtual void Init(MetadataCache Metadata)
        {
            // The engine comes from the metadata cache, so both references point at the same
            // connection.
            _Engine = Metadata.Engine;
            _Metadata = Metadata;
            InitRecordTables();
            InitTree();
        }

        /// <summary>
        /// Initializes component with a live database.  A valid database connection must be
        /// established before InitRecordTree may be called.  Accepts a string array of valid
        /// database tables that are the types of records the database can contain.
        /// </summary>
        /// <param name="Metadata"></param>
        /// <param name="RecordTables"></param>
        public void Init(MetadataCache Metadata, string[] RecordTables)
        {
            // Set Engine reference
            _Engine = Metadata.Engine;
            // Each table name is looked up in metadata before being added to RecordTables,
            // together with its caption and glyph.
            _Metadata = Metadata;

            // Add valid tables
            Image glyph = Resources.Table;
            // The glyph variable is declared outside the loop. A table whose ImageKey is empty
            // therefore receives the glyph of the previous table that had one, or Resources.Table
            // if none has yet. For example, with tables A (key set) then B (key empty), B shows
            // A's image.
            foreach (string tableName in RecordTables)
            {
                // Get metadata
                MetadataTable table = Metadata.Table(tableName);
                // Names that metadata does not know are skipped silently, so they never appear in
                // the add menu or the image list.
                if (table != null)
                {
                    if (table.ImageKey.Length > 0)
                        glyph = Metadata.Engine.MetaImageList.Image(table.ImageKey);
                    _colTables.Add(new RecordTreeTable(tableName, table.Caption, glyph));
                }
            }

            // This registers the glyphs of every table in the collection, including any added
            // earlier through AddTable or the designer. AddTableToImageList replaces an existing
            // key rather than adding a duplicate.
            InitRecordTables();

            // Finish up
            InitTree();
        }

        /// <summary>
        /// Each table's glyph is stored under its table name, which is what TableImageKey later
        /// looks up for each row's RecordTable.
        /// </summary>
        private void InitRecordTables()
        {
            // Add all tables to image list
            foreach (RecordTreeTable rtt in _colTables)
                AddTableToImageList(rtt);
        }

        /// <summary>
        /// Clearing also drops any table glyphs that were registered earlier. Clone relies on this,
        /// calling it first and then re-adding the source tree's glyphs.
        /// </summary>
        private void InitImageList()
        {
            imageList.Images.Clear();

            // Setup ImageList
            imageList.Images.Add(NODE_TYPE_DATABASE, Resources.Database);
            imageList.Images.Add(NODE_TYPE_FOLDER, Resources.Folder);
            imageList.Images.Add(NODE_TYPE_HOURGLASS, Resources.Hourglass);
        }

        /// <summary>
        /// Rebuilds the tree from scratch, discarding all nodes including their lazily loaded
        /// children. Callers that need to keep the view, such as RefreshTree, capture UUIDPath
        /// beforehand and reopen it afterwards.
        /// </summary>
        private void InitTree()
        {
            tree.SuspendLayout();
            tree.Nodes.Clear();
            _nodeRoot = null;
            // With record tables present, folders are added from the drop-down's "Folder" entry
            // instead. So exactly one of the two add buttons is shown.
            cmdAddRecord.Visible = (_colTables.Count > 0);
            cmdAddFolder.Visible = !cmdAddRecord.Visible;

            // The root caption node is created only when RootCaption is non-empty. The rows below
            // are added under _nodeRoot when it exists.
            if (_strRootCaption.Length > 0)
            {
                _nodeRoot = new RecordTreeNode(_strRootCaption);
                _nodeRoot.Tag = "Root";
                tree.Nodes.Add(_nodeRoot);
            }

            // Only rows with no parent form the first level, sorted by Caption. Their children are
            // queried later by LoadNodeExpansion when a node is expanded.
            string strSQL = string.Format("select * from {0} where UUIDParent is null order by Caption",  _strViewName);
            DataTable dt = _Engine.ExecuteTableReader(strSQL, _strTableName);
            // Without the root caption node the rows are the tree's top-level nodes.
            TreeNodeCollection nodes = (_nodeRoot != null) ? _nodeRoot.Nodes : tree.Nodes;
            foreach (DataRow dr in dt.Rows)
                AddNode(nodes, dr);

            // Expanding the root caption node makes its first child visible, which the selection
            // step on the next line relies on.
            if (_nodeRoot != null)
                _nodeRoot.Expand();
            tree.ResumeLayout();
            // With a root caption node, NextVisibleNode after the expand is the first top-level
            // row, or null if there are no rows. Without one, the first top-level node is
            // selected. Either assignment raises BeforeSelect and AfterSelect.
            tree.SelectedNode = (_nodeRoot != null) ? _nodeRoot.NextVisibleNode : (nodes.Count > 0 ? nodes[0] : null);
        }

        /// <summary>
        /// Gets a reference to the tree toolbar
        /// </summary>
        public PlasticToolStrip Toolbar
        {
            get { return toolbar; }
        }

        /// <summary>
        /// Gets or sets the visibility of the toolbar
        /// </summary>
        public bool ToolbarVisible
        {
            get { return toolbar.Visible; }
            set { toolbar.Visible = value; }
        }

        /// <summary>
        /// Gets a reference to the root node in the tree
        /// </summary>
        public RecordTreeNode RootNode
        {
            // _nodeRoot is null when RootCaption was empty at the last InitTree, in which case the
            // rows themselves are the top-level nodes.
            get { return _nodeRoot; }
        }
        private RecordTreeNode _nodeRoot;

        /// <summary>
        /// Gets a reference to the GraphiteTree control in the RecordTree
        /// </summary>
        public GraphiteTree Tree
        {
            get { return tree; }
        }

        /// <summary>
        /// Gets or sets the selected node in the record tree
        /// </summary>
        public RecordTreeNode SelectedNode
        {
            // The cast assumes every node in the tree is a RecordTreeNode, which holds for the
            // nodes AddNode, InitTree and Clone create.
            get { return (RecordTreeNode)tree.SelectedNode; }
            set { tree.SelectedNode = value; }
        }

        /// <summary>
        /// Gets or sets the table that the record tree was initialized to
        /// </summary>
        public string TableName
        {
            get { return _strTableName; }
            set { _strTableName = value; }
        }

        /// <summary>
        /// Gets or sets the view that the record tree reads its nodes from
        /// </summary>
        public string ViewName
        {
            get { return _strViewName; }
            set { _strViewName = value; }
        }

        /// <summary>
        /// Gets or sets whether the record tree toolbar buttons are always shown
        /// </summary>
        public bool ToolbarShowButtonsAlways
        {
            get { return toolbar.ShowButtonAlways; }
            set { toolbar.ShowButtonAlways = value; }
        }

        /// <summary>
        /// Gets or sets the complete path to the selected node using the node UUIDs
        /// </summary>
        public string UUIDPath
        {
            // Returns "$" alone when nothing is selected. Otherwise it climbs from the selection
            // through every RecordTreeNode ancestor, prepending each UUID with a backslash, and
            // finally prefixes "$".
            get
            {
                // Invalid path
                string strPath = NODE_TYPE_DATABASE;
                if (SelectedNode != null)
                {
                    TreeNode node = SelectedNode;
                    strPath = ((RecordTreeNode)node).UUID;
                    // The climb includes the root caption node when one exists, since it is also a
                    // RecordTreeNode.
                    while (node.Parent != null && node.Parent is RecordTreeNode)
                    {
                        node = node.Parent;
                        strPath = ((RecordTreeNode)node).UUID + "\\" + strPath;
                    }
                    strPath = NODE_TYPE_DATABASE + strPath;
                }

                return strPath;
            }
            // The walk starts at the first top-level node and consumes one backslash-separated
            // segment at a time, skipping segments equal to "$". A segment with no matching child
            // leaves the current node unchanged, and the next segment is searched under that same
            // node.
            set
            {
                // "None"
                if (!value.StartsWith(NODE_TYPE_DATABASE))
                    return;
                // No nodes
                if (tree.Nodes.Count == 0)
                    return;
                // Get root node
                RecordTreeNode node = (RecordTreeNode)tree.Nodes[0];

                // Try reading a path
                try
                {
                    // Split up
                    string[] strPath = value.Split('\\');

                    // Traverse tree
                    foreach (string uuid in strPath)
                    {
                        // Skip $
                        if (uuid != NODE_TYPE_DATABASE)
                        {
                            // Expanding before scanning is required: it triggers
                            // LoadNodeExpansion, which replaces the hourglass placeholder with the
                            // real children that the UUID comparison looks for.
                            node.Expand();
                            foreach (RecordTreeNode child in node.Nodes)
                                if (child.UUID == uuid)
                                {
                                    node = child;
                                    break;
                                }
                        }
                    }
                }
                catch { }

                // Finish up
                DoStatusMessage();
                // Any exception during the walk is swallowed, so the selection lands on the
                // deepest node reached before the failure.
                node.Expand();
                SelectedNode = node;

            }
        }

        /// <summary>
        /// Gets or sets whether folders may be added
        /// </summary>
        public bool AllowFolders
        {
            get { return _blnAllowFolders; }
            set { _blnAllowFolders = value; }
        }

        /// <summary>
        /// Gets or sets the visibility of the "Save Record" button
        /// </summary>
        public bool ShowRecordSave
        {
            get { return cmdRecordSave.Visible; }
            set { cmdRecordSave.Visible = value; }
        }

        /// <summary>
        /// Gets or sets the visibility of the "Revert Record" button
        /// </summary>
        public bool ShowRecordRevert
        {
            get { return cmdRecordRevert.Visible; }
            set { cmdRecordRevert.Visible = value; }
        }

        /// <summary>
        /// Gets or sets the visibility of the clone record button
        /// </summary>
        public bool ShowRecordClone
        {
            get { return cmdClone.Visible; }
            set { cmdClone.Visible = value; }
        }

        /// <summary>
        /// Get the table info for the specified node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public RecordTreeTable GetTableInfo(RecordTreeNode node)
        {
            // Delegates to the string overload using the node's RecordTable.
            return GetTableInfo(node.RecordTable);
        }

        /// <summary>
        /// Get the table info for the specified table
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public RecordTreeTable GetTableInfo(string TableName)
        {
            // Special case: folder
            if (TableName == NODE_TYPE_DATABASE)
                return new RecordTreeTable();

            // Look for Table
            foreach (RecordTreeTable rtt in _colTables)
                if (rtt.TableName == TableName)
                    return rtt;

            // Table not found
            return null;
        }

        /// <summary>
        /// Gets a reference to the tables that will be displayed in the record tree.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Collection<RecordTreeTable> RecordTables
        {
            get { return _colTables; }
        }

        /// <summary>
        /// Gets or sets whether delete is confirmed
        /// </summary>
        public bool ConfirmDelete
        {
            get { return _blnConfirmDelete; }
            set { _blnConfirmDelete = value; }
        }

        /// <summary>
        /// Gets whether the folder can be deleted
        /// </summary>
        public bool CanDeleteFolder
        {
            // Compares the NumChildren count kept on the node, which AddRecordNode increments,
            // rather than counting loaded tree children; those may still be only the hourglass
            // placeholder.
            get
            {
                if (SelectedNode == null)
                    return false;
                return (SelectedNode.NumChildren == 0);
            }
        }

        /// <summary>
        /// Gets whether the folder can be renamed
        /// </summary>
        public bool CanRenameFolder
        {
            get
            {
                if (SelectedNode == null)
                    return false;
                // The root is recognised by its "$" image key, not by position in the tree.
                return (!NodeIsRoot(SelectedNode));
            }
        }

        /// <summary>
        /// Gets or sets the text of the root node
        /// </summary>
        public string RootCaption
        {
            get { return _strRootCaption; }
            set { _strRootCaption = value; }
        }

        /// <summary>
        /// Gets or sets whether the root node may be selected
        /// </summary>
        public bool AllowRootSelection
        {
            get { return _blnAllowRootSelection; }
            set { _blnAllowRootSelection = value; }
        }

        /// <summary>
        /// Indicates whether edits to the records are allowed
        /// </summary>
        public bool AllowEdits
        {
            get { return _blnAllowEdits; }
            // This only toggles controls; the methods themselves do not check the flag.
            // UpdateButtonState later recomputes delete and clone from this flag plus the
            // selection, while InitRecordAddList sets cmdAddRecord.Enabled from its item count.
            set
            {
                _blnAllowEdits = value;

                // Set control states
                cmdAddFolder.Enabled = _blnAllowEdits;
                cmdAddRecord.Enabled = _blnAllowEdits;
                cmdClone.Enabled = _blnAllowEdits;
                cmdDelete.Enabled = _blnAllowEdits;
                cmdFolderMove.Enabled = _blnAllowEdits;
                cmdRecordSave.Enabled = _blnAllowEdits;
                cmdRecordRevert.Enabled = _blnAllowEdits;
                menuFolder.Enabled = _blnAllowEdits;
                // Turning AllowDrop off stops the tree from receiving DragEnter, DragOver and
                // DragDrop, so a drag cannot complete a move.
                tree.AllowDrop = _blnAllowEdits;
            }
        }

        /// <summary>
        /// Gets a reference to the underlying tree view
        /// </summary>
        public TreeView TreeView
        {
            get { return tree; }
        }

        /// <summary>
        /// Attaches the control toolbar to the designated toolstrip
        /// </summary>
        /// <param name="ExternalToolbar">Toolstrip to attach to</param>
        public void AttachToolbar(ToolStrip ExternalToolbar)
        {
            // Adding a ToolStripItem to another ToolStrip takes it out of its current owner. Each
            // Add therefore shrinks toolbar.Items, and taking index 0 until the count reaches zero
            // moves every item across in order.
            while (toolbar.Items.Count > 0)
                ExternalToolbar.Items.Add(toolbar.Items[0]);
            // Once hidden, the toolbar also suppresses the right-click folder menu, since
            // tree_MouseUp shows it only when ToolbarVisible is true.
            toolbar.Visible = false;
        }

        /// <summary>
        /// Adds a new record node with the prompt
        /// </summary>
        /// <param name="NodeClass">Class of record, as prompted in new record dialog</param>
        public RecordTreeNode AddRecordNode(string NodeClass)
        {
            // Inserts a row of the tree's own table under the selected node and opens its label
            // for editing. The add-folder button uses this with NodeClass "Folder", which produces
            // the caption "New Folder".
            RecordTreeNode node = SelectedNode;
            if (node == null)
                return null;
            // Expanding first loads any pending children. If the new node were appended beside a
            // lone hourglass placeholder, the child count would become 2 and LoadNodeExpansion's
            // one-child test would never load the real children.
            node.Expand();

            DataRow dr = _Engine.NewDataRow(_strTableName);
            dr["Caption"] = "New " + NodeClass;
            // An empty UUID or the "$" root marker stores a null parent, so the new row becomes a
            // top-level row.
            if (node.UUID.Length == 0)
                dr["UUIDParent"] = System.DBNull.Value;
            else if (node.UUID == NODE_TYPE_DATABASE)
                dr["UUIDParent"] = System.DBNull.Value;
            else
                dr["UUIDParent"] = node.UUID;
            // The row is written before the node is added, so the node is built from a row that is
            // already saved.
            _Engine.UpdateDataRow(dr);

            // Keeps the parent's child count in step, which CanDeleteFolder reads.
            node.NumChildren++;
            SelectedNode = AddNode(SelectedNode.Nodes, dr);
            StartCaptionEdit();

            return SelectedNode;
        }

        /// <summary>
        /// Prompts user to rename the selected record
        /// </summary>
        public void RenameRecord()
        {
            if (SelectedNode == null)
                return;
            StartCaptionEdit();
        }

        /// <summary>
        /// Starts the edit of the caption field in the selected node
        /// </summary>
        public void StartCaptionEdit()
        {
            // Label editing is switched on only for this edit; RecordTree_AfterLabelEdit switches
            // it back off. A selected node must exist here.
            tree.LabelEdit = true;
            tree.SelectedNode.BeginEdit();
        }

        /// <summary>
        /// Adds another table from the database.
        /// </summary>
        /// <param name="TableName">Name of table</param>
        /// <param name="Caption">Caption string that will be presented in the UI for this table</param>
        /// <param name="Glyph">16x16 pixel bitmap to accompany record</param>
        public void AddTable(string TableName, string Caption, Image Glyph)
        {
            // Record record tables
            RecordTreeTable rtt = new RecordTreeTable(TableName, Caption, Glyph);
            // The new table appears in the add drop-down the next time it is rebuilt, which
            // happens after the selection changes clears it.
            _colTables.Add(rtt);

            // Add to image list
            AddTableToImageList(rtt);
        }

        /// <summary>
        /// Updates the specified node's caption in the database and the tree
        /// </summary>
        /// <param name="node"></param>
        /// <param name="NewCaption"></param>
        public void UpdateCaption(RecordTreeNode node, string NewCaption)
        {
            // An unchanged caption skips the database round trip.
            if (node.Caption == NewCaption)
                return;

            // Update database
            string strSQL = string.Format("update {0} set Caption=@Caption where UUID=@UUID", _strTableName);
            // NewCaption and node.UUID are passed in the order @Caption and @UUID appear in the
            // statement.
            _Engine.ExecuteNonQuery(strSQL, NewCaption, node.UUID);

            // Update tree display
            node.Text = NewCaption;
        }

        /// <summary>
        /// Selects a single node in the tree with the relative UUIDPath
        /// </summary>
        /// <param name="UUIDPath"></param>
        public void OpenUUIDPath(string UUIDPath)
        {
            // Performs the same walk as the UUIDPath setter but sets tree.SelectedNode directly
            // and sends no status message. RefreshTree uses it to restore the view after InitTree.
            if (!UUIDPath.StartsWith(NODE_TYPE_DATABASE))
                return;
            if (tree.Nodes.Count == 0)
                return;
            TreeNode node = tree.Nodes[0];

            // Try reading path
            try
            {
                // For example "$\A\B" splits into "$", "A" and "B"; "$" is skipped, then the walk
                // moves to child A and then to A's child B.
                string[] sa = UUIDPath.Split('\\');
                foreach (string s in sa)
                    if (s != NODE_TYPE_DATABASE)
                    {
                        // The expand comes before the child scan so that the lazily loaded
                        // children exist when they are compared.
                        node.Expand();
                        foreach (RecordTreeNode n in node.Nodes)
                            if (n.UUID == s)
                            {
                                node = n;
                                break;
                            }
                    }
            }
            catch { }

            // Finish up
            node.Expand();
            // Selecting raises BeforeSelect, so a host veto or AllowRootSelection can keep the
            // selection from moving here.
            tree.SelectedNode = node;
        }

        /// <summary>
        /// Copies the node and its whole subtree numToClone times inside one SQL transaction. The
        /// source rows come from GetComponentTree ordered by Level. Each copy gets fresh UUIDs for
        /// every row, and parent links are remapped to those fresh UUIDs. The root copy keeps the
        /// original parent, so it becomes a sibling of the source node.
        /// </summary>
        private void DeepCloneNode(RecordTreeNode node, int numToClone = 1)
        {

            // A host veto stops the clone before any transaction is opened.
            if (BeforeRecordClone != null)
            {
                RecordTreeSelectArgs args = new RecordTreeSelectArgs(node);
                BeforeRecordClone(this, args);
                if (args.Cancel)
                    return;
            }
            SqlTransaction transaction = _Engine.BeginSqlTransaction();
            try
            {
                _Engine.SendStatusMessage("Cloning records...");
                _Engine.SendProgressMessage(0);
                // One template table is kept per detail table. The copies from every iteration
                // accumulate in it and are written once at the end.
                Dictionary<string, DataTable> dicTableTemplates = new Dictionary<string, DataTable>();
                // Ordering by Level puts each parent row before its children, which the UUID
                // remapping below depends on.
                DataTable dtTreeNodes = _Engine.OpenTable("SELECT * FROM GetComponentTree(@UUID) ORDER BY Level", node.UUID);
                DataTable dtTreeNodesTemplate = _Engine.TableSchema(_strTableName);

                for (int idxLoop = 0; idxLoop < numToClone; idxLoop++)
                {
                    // A new map per iteration keeps each copy's parent links pointing into that
                    // same copy.
                    Dictionary<string, string> dicCloneUUIDs = new Dictionary<string, string>();
                    foreach (DataRow drNode in dtTreeNodes.Rows)
                    {
                        string strLevel = drNode["Level"].ToString();
                        string strUUIDOriginal = drNode["UUID"].ToString();
                        string strOriginalUUIDParent = drNode["UUIDParent"].ToString();
                        string strCaption = drNode["Caption"].ToString();
                        string strRecordTable = drNode["RecordTable"].ToString();

                        // A null parent in the source reads as an empty string through ToString.
                        // It is turned back into null so that a top-level root copy is stored
                        // without a parent.
                        if(strOriginalUUIDParent == "") strOriginalUUIDParent = null;

                        string strUUIDCloned = Data.DataEngine.NewUUID();
                        dicCloneUUIDs[strUUIDOriginal] = strUUIDCloned;

                        string strClonedUUIDParent = strOriginalUUIDParent;
                        string strClonedCaption = strCaption;

                        // The parent's fresh UUID is taken from the map. If a row's parent has not
                        // been seen yet, the lookup throws, and the catch below rolls back the
                        // whole clone.
                        if (strLevel != "0") // if this is not the root node, point to the cloned parent
                            strClonedUUIDParent = dicCloneUUIDs[strOriginalUUIDParent];

                        if (strLevel == "0") // if this is the root node, modify the caption
                        {
                            // For a caption such as "Pump07" the pattern yields prefix "Pump" and
                            // index "07", so the first clone is captioned "Pump08", the second
                            // "Pump09", and so on. When a caption holds several digit runs, only
                            // the last is counted up and the rest is kept ("F86Pump07" gives
                            // "F86Pump08"). A caption with no digits is copied unchanged.
                            MatchCollection matches = Regex.Matches(strCaption, @"(?<prefix>.+?)(?<index>[0-9]+)(?=[^0-9]*$)");
                            // These stay empty when the pattern does not match. TryParse then
                            // fails on the empty index and the caption is kept as is. A
                            // single-character caption such as "9" gives no match, because the
                            // prefix needs at least one character.
                            string strPrefix = "";
                            string strIndex = "";
                            // The lookahead allows only non-digits after the index, so at most one
                            // match is found. The loop simply keeps it.
                            foreach (Match match in matches)
                            {
                                strPrefix = match.Groups["prefix"].Value;
                                strIndex = match.Groups["index"].Value;
                            }
                            int intIndex;
                            if (int.TryParse(strIndex, out intIndex))
                            {
                                // The iteration number is added so that each copy gets its own
                                // number. For "Pump07" with three clones, idxLoop 0, 1 and 2 yield
                                // 8, 9 and 10.
                                intIndex = intIndex + 1 + idxLoop;
                                string strIndexCloned = intIndex.ToString();
                                // PadLeft restores leading zeros up to the original width but
                                // never shortens the number. So "Pump07" gives "Pump08", and
                                // "Pump99" gives "Pump100".
                                strIndexCloned = strIndexCloned.PadLeft(strIndex.Length, '0');
                                // Whatever follows the digits is appended unchanged; for example
                                // "Pump07-A" becomes "Pump08-A".
                                strClonedCaption = strPrefix + strIndexCloned + strCaption.Substring(strPrefix.Length + strIndex.Length);
                            }
                        }

                        // The cloned tree row is staged in an in-memory schema table and is not
                        // written until after the loop.
                        DataRow drCloned = dtTreeNodesTemplate.NewRow();
                        drCloned["UUID"] = strUUIDCloned;
                        drCloned["UUIDParent"] = strClonedUUIDParent;
                        drCloned["Caption"] = strClonedCaption;
                        drCloned["RecordTable"] = strRecordTable;
                        dtTreeNodesTemplate.Rows.Add(drCloned);

                        // Rows whose RecordTable is empty or is the tree table itself have no
                        // separate detail row to copy.
                        if (strRecordTable != _strTableName && strRecordTable != "")
                        {
                            DataTable dtChildTemplate;
                            // look up child table template for strRecordTable (e.g. ComponentTable for the record table Components)
                            if (dicTableTemplates.ContainsKey(strRecordTable))
                            {
                                dtChildTemplate = dicTableTemplates[strRecordTable];
                            }
                            else
                            {
                                dtChildTemplate = _Engine.TableSchema(strRecordTable);
                                dicTableTemplates[strRecordTable] = dtChildTemplate;
                            }

                            DataTable dtChildData = _Engine.OpenTable("SELECT * FROM " + strRecordTable + " WHERE UUID = @UUID", strUUIDOriginal);
                            // Exactly one detail row must exist for each tree row. Any other count
                            // throws and rolls back the clone.
                            if (dtChildData.Rows.Count != 1)
                                throw new Exception("Unexpected number of records");

                            DataRow drData = dtChildData.Rows[0];
                            DataRow drCloneData = dtChildTemplate.NewRow();
                            // Copying ItemArray assumes that the SELECT * column order matches the
                            // schema table's column order. Only the UUID is then replaced.
                            drCloneData.ItemArray = drData.ItemArray; // fields by row order
                            drCloneData["UUID"] = strUUIDCloned; // set to the new UUID
                            dtChildTemplate.Rows.Add(drCloneData);
                        }
                    }

                    _Engine.SendProgressMessage(idxLoop / numToClone);
                }

                // Tree rows are written first, then each detail table, all on the same
                // transaction. Commit therefore applies every copy, and Rollback applies none.
                _Engine.UpdateDataTable(dtTreeNodesTemplate, transaction);
                foreach (DataTable dtToUpdate in dicTableTemplates.Values)
                    _Engine.UpdateDataTable(dtToUpdate, transaction);

                transaction.Commit();
            }
            catch (Exception ex)
            {
                // A failure is reported in a message box instead of being thrown to the caller.
                transaction.Rollback();
                MessageBox.Show(ex.Message, "CloneRecord", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The after-event and the refresh come after the try/catch, so they run whether or not
            // the transaction committed.
            if (AfterRecordClone != null)
                AfterRecordClone(this, node);

            // The rebuild is what makes the new copies visible. RefreshTree keeps the current
            // selection through UUIDPath.
            RefreshTree();
        }

        /// <summary>
        /// Deletes selected record.  A refresh should be performed after calling this method.
        /// </summary>
        public void DeleteRecord()
        {
            // Expects a selected node; the delete button and menu item are disabled by
            // UpdateButtonState when there is none.
            RecordTreeNode node = SelectedNode;
            // Before
            if (BeforeRecordDelete != null)
            {
                RecordTreeSelectArgs e = new RecordTreeSelectArgs(node);
                BeforeRecordDelete(this, e);
                if (e.Cancel)
                    return;
            }

            // Confirm
            string strMsg = string.Format("Are you sure you want to delete {0} and any related records?", node.Text);
            // When ConfirmDelete is false the dialog is skipped and the delete proceeds as if Yes
            // had been chosen.
            DialogResult dlr = _blnConfirmDelete ? MessageBox.Show(strMsg, "Delete Record", MessageBoxButtons.YesNo) : DialogResult.Yes;
            if(dlr != DialogResult.Yes) return;

            try
            {
                // Execute delete statement
                string strSQL = string.Format("DELETE FROM {0} WHERE UUID = @UUID", _strTableName);
                // Only the row in the tree's own table is deleted here, matched by UUID.
                _Engine.ExecuteNonQuery(strSQL, node.UUID);
            }
            catch (Exception ex)
            {
                // A failed delete leaves the node in the tree and raises no AfterRecordDelete.
                MessageBox.Show(ex.Message, "DeleteRecord", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Remove from tree
            node.Remove();

            // After
            if (AfterRecordDelete != null)
                AfterRecordDelete(this, node);

            // The delete tooltip and the enabled states are recomputed for whatever node the tree
            // selected after the removal.
            UpdateButtonState();
        }

        /// <summary>
        /// Refreshes tree and insures the current selected node stays in view
        /// </summary>
        public void RefreshTree()
        {
            // The host's BeforeRecordSelect can veto the refresh in the same way it vetoes leaving
            // the current record.
            if (!RaiseBeforeRecordSelect(SelectedNode))
                return;

            // Cache UUIDPath for nested nodes
            string strUUIDPath = UUIDPath;

            // Init tree
            InitTree();

            // Set view state
            OpenUUIDPath(strUUIDPath);
        }

        #region Event Handlers - UI Clicks
        /// <summary>
        /// Handler for adding new records from the add menu
        /// </summary>
        /// <param name="sender">Menu item clicked</param>
        /// <param name="e">Event arguments</param>
        private void AddRecordItemClick(object sender, EventArgs e)
        {
            // The handler check comes first, so a missing AddRecord handler throws even for the
            // "Folder" entry, which does not itself raise the event.
            if (AddRecord == null)
                throw new Exception("No AddRecord handler implemented.");

            // Before
            if (!RaiseBeforeRecordSelect(SelectedNode))
                return;

            // Expanding loads any pending children before the new node is appended, for the same
            // placeholder reason as in AddRecordNode.
            tree.SelectedNode.Expand();

            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            // The menu item's Tag holds the table name that AddNewRecordButton stored there.
            string strAliasTable = mi.Tag as string;
            DataRow drDetail = _Engine.NewDataRow(strAliasTable);
            RecordTreeAddArgs args = new RecordTreeAddArgs(drDetail);

            // Only record types outside the tree table raise AddRecord. The host fills in args,
            // for example UUID and Caption, and may cancel before anything is written.
            if (strAliasTable != _strTableName)
            {
                // get caption from metadata
                if (_Metadata != null)
                    args.Caption = string.Format("New {0}", _Metadata.Table(strAliasTable).Caption);
                AddRecord(this, args);
                if (args.Cancel)
                    return;
            }
            
            // The tree row takes its UUID and Caption from args. Its parent is the selected node,
            // or null when the selection is the root marker.
            DataRow drMaster = _Engine.NewDataRow(_strTableName);
            drMaster["UUID"] = args.UUID;
            drMaster["Caption"] = args.Caption;
            drMaster["UUIDParent"] = GetNodeUUID(SelectedNode);
            drMaster["RecordTable"] = strAliasTable;
            _Engine.UpdateDataRow(drMaster);

            // The detail row is saved after the tree row and only for record types other than the
            // tree table.
            if (strAliasTable != _strTableName)
                _Engine.UpdateDataRow(drDetail);

            // Selecting the new node fires BeforeSelect and AfterSelect before its caption edit
            // starts.
            SelectedNode = AddNode(SelectedNode.Nodes, drMaster);

            StartCaptionEdit();
        }

        /// <summary>
        /// Handler for refresh button
        /// </summary>
        /// <param name="sender">Menu item clicked</param>
        /// <param name="e">Event arguments</param>
        private void cmdRefresh_Click(object sender, EventArgs e)
        {
            RefreshTree();
        }

        /// <summary>
        /// Handler for delete record button
        /// </summary>
        /// <param name="sender">Menu item clicked</param>
        /// <param name="e">Event arguments</param>
        private void cmdDelete_Click(object sender, EventArgs e)
        {
            DeleteRecord();
        }

        /// <summary>
        /// Handler when a record is clicked
        /// </summary>
        /// <param name="sender">Menu item clicked</param>
        /// <param name="e">Event arguments</param>
        private void tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Notify event handler
            if (AfterRecordSelect != null)
                try
                {
                    // An exception from the host handler is shown in a message box so that it does
                    // not escape the tree's event.
                    AfterRecordSelect(this, (RecordTreeNode)e.Node);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "RecordTreeSelect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            // Update add list
            cmdAddRecord.DropDown.Items.Clear();            

            // Update button state
            UpdateButtonState();
        }

        /// <summary>
        /// Handle the before record select event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Check for Root selection
            if (e.Node.ImageKey == NODE_TYPE_DATABASE && !AllowRootSelection)
            {
                // The root is identified by its "$" image key; cancelling keeps the current
                // selection.
                e.Cancel = true;
                return;
            }

            // Notify event handler
            RecordTreeNode currentNode = SelectedNode;
            if (currentNode != null)
            {
                // The host's answer decides whether the selection may leave the current node.
                e.Cancel = !RaiseBeforeRecordSelect(currentNode);

                // Check for caption change
                if (currentNode.Caption != currentNode.Text)
                    UpdateCaption(currentNode, currentNode.Text);
            }
        }

        /// <summary>
        /// Handle the after expand event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tree_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Only RecordTreeNode instances are lazily loaded; the check guards the cast.
            if (e.Node is RecordTreeNode)
                LoadNodeExpansion((RecordTreeNode)e.Node);
        }

        /// <summary>
        /// Handle record save click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdRecordSave_Click(object sender, EventArgs e)
        {
            // The event is raised with null EventArgs, so handlers must not read its argument.
            if (RecordSave != null)
                RecordSave(this, null);
        }

        /// <summary>
        /// Handle record revert click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdRecordRevert_Click(object sender, EventArgs e)
        {
            if (RecordRevert != null)
                RecordRevert(this, null);
        }

        /// <summary>
        /// Handles folder rename menu item Click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuRename_Click(object sender, EventArgs e)
        {
            StartCaptionEdit();
        }

        /// <summary>
        /// Handles the tree mouse up event.  Shows the context menu when the user
        /// right-clicks a node.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tree_MouseUp(object sender, MouseEventArgs e)
        {
            // Context menu
            if (e.Button == MouseButtons.Right)
            {
                // A right-click selects the node under the cursor first, so the context menu acts
                // on that node. The selection still passes through BeforeSelect and may be vetoed.
                TreeNode newSelected = tree.HitTest(e.Location).Node;
                if (newSelected != null)
                {
                    // Check for Root selection
                    if (newSelected.ImageKey == NODE_TYPE_DATABASE && !AllowRootSelection)
                        return;
                    // Set selection
                    tree.SelectedNode = newSelected;

                    // After AttachToolbar has hidden the toolbar, no context menu is shown.
                    if (ToolbarVisible)
                        menuFolder.Show(this.PointToScreen(e.Location));
                }
            }
        }

        /// <summary>
        /// Handles add folder item click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdAddFolder_Click(object sender, EventArgs e)
        {
            // The caption becomes "New Folder" through AddRecordNode.
            AddRecordNode("Folder");
        }

        /// <summary>
        /// Handles the label after label edit event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Cancel label edit
            tree.LabelEdit = false;

            // Edit cancelled or unchanged
            if (e.Label == null)
                return;

            // Update caption in database
            RecordTreeNode node = (RecordTreeNode)e.Node;
            // The new label is written straight to the database; the tree applies the text to the
            // node after this event returns.
            string strSQL = string.Format("update {0} set Caption=@Caption where UUID=@UUID", _strTableName);
            _Engine.ExecuteNonQuery(strSQL, e.Label, node.UUID);
        }

        /// <summary>
        /// Handles AddRecord menu button DropDownOpening event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdAddRecord_DropDownOpening(object sender, EventArgs e)
        {
            // Builds the menu lazily. It is rebuilt only after tree_AfterSelect has emptied it.
            InitRecordAddList();
        }

        /// <summary>
        /// Handles clone button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdClone_Click(object sender, EventArgs e)
        {
            if (SelectedNode == null)
                return;

            // Cache selected node as SelectedNode will change with Init
            RecordTreeNode node = SelectedNode;

            // Ask user how many clones to make
            RecordTreeCloneDialog rtcd = new RecordTreeCloneDialog();
            rtcd.NodeName = node.Text;
            // A cancelled dialog clones nothing.
            if (rtcd.ShowDialog() == DialogResult.OK)
                DeepCloneNode(node, rtcd.NumClones);
        }
        #endregion

        #region Record Tree Methods
        /// <summary>
        /// Indicates whether the node is the root node
        /// </summary>
        /// <returns></returns>
        private bool NodeIsRoot(TreeNode node)
        {
            // Root and folder status are read from the image key that AddNode or the root
            // construction assigned.
            return (node.ImageKey == NODE_TYPE_DATABASE);
        }

        private bool NodeIsFolder(TreeNode node)
        {
            return (node.ImageKey == NODE_TYPE_FOLDER);
        }

        /// <summary>
        /// Returns true when no handler is attached, so a missing handler never blocks selection.
        /// </summary>
        private bool RaiseBeforeRecordSelect(RecordTreeNode node)
        {
            // Notify event handler
            if (BeforeRecordSelect != null)
            {
                RecordTreeSelectArgs e = new RecordTreeSelectArgs(node);
                BeforeRecordSelect(this, e);
                return !e.Cancel;
            }

            return true;
        }

        /// <summary>
        /// Adds a child node for the data row
        /// </summary>
        /// <param name="Parent">Parent node</param>
        /// <param name="dr">Data row being added</param>
        private RecordTreeNode AddNode(TreeNodeCollection Parent, DataRow dr)
        {
            // Add noode
            RecordTreeNode node = new RecordTreeNode(dr, _strTableName);
            if (dr.Table.Columns.Contains("Tag"))
                node.Tag = dr["Tag"];
            // Rows whose RecordTable has no registered glyph show the folder image.
            node.SetImageKey(TableImageKey(node.RecordTable));
            Parent.Add(node);

            return node;
        }

        private string TableImageKey(string TableName)
        {
            // For example, a row with RecordTable "Components" gets the "Components" image if that
            // table was registered; an empty or unregistered name falls back to "#".
            if (imageList.Images.ContainsKey(TableName))
                return TableName;
            return NODE_TYPE_FOLDER;
        }

        private void LoadNodeExpansion(RecordTreeNode Node)
        {
            // DoEvents lets pending window messages, such as the expand repaint, run before the
            // blocking query.
            Application.DoEvents();

            // LOAD NODES FOR FIRST TIME
            if (Node.Nodes.Count == 1 && Node.FirstNode.ImageKey == NODE_TYPE_HOURGLASS)
            {
                // The query runs only while the single hourglass child is present. Once real rows
                // replace it, later expands skip the database.
                tree.SuspendLayout();

                // Open array
                string strSQL = string.Format("select * from {0} where UUIDParent=@UUIDParent order by Caption", _strViewName);
                // Children are matched by the expanded node's UUID and sorted by Caption, in the
                // same view as the top level.
                DataTable dt = _Engine.ExecuteTableReader(strSQL, _strTableName, Node.UUID);

                // Add nodes
                Node.Nodes.Clear();
                foreach (DataRow dr in dt.Rows)
                    AddNode(Node.Nodes, dr);

                // Resume layout
                tree.ResumeLayout();
            }
        }

        /// <summary>
        /// Fills the drop-down for the current selection. Folder is the first entry, followed by a
        /// separator, then one entry per record table that AllowAddRecord does not veto.
        /// </summary>
        private void InitRecordAddList()
        {
            // Only init tree list when it is empty
            if (cmdAddRecord.DropDown.Items.Count > 0)
                return;

            // Check for selected record region
            if (tree.SelectedNode == null)
                return;

            // Add Folder
            if (_blnAllowFolders)
            {
                // The folder entry uses the tree's own table name, so AddRecordItemClick writes
                // only a tree row for it and raises no AddRecord.
                RecordTreeTable rtt = new RecordTreeTable(TableName, "Folder", Resources.Folder);
                AddNewRecordButton(rtt);
                cmdAddRecord.DropDown.Items.Add(new ToolStripSeparator());
            }

            // Add records
            foreach (RecordTreeTable rtt in _colTables)
                AddNewRecordButton(rtt);
            // The button is disabled when no entry survived. With folders allowed, the folder
            // entry and separator alone make the count 2.
            cmdAddRecord.Enabled = (cmdAddRecord.DropDown.Items.Count > 0);

            // Update state
            UpdateButtonState();
        }

        private void AddNewRecordButton(RecordTreeTable table)
        {
            // Notify event handler.  If returns false, do not add record type to menu.
            // The host may hide a record type for the selected parent by returning false.
            if (AllowAddRecord != null)
            {
                // The selected node is passed as the prospective parent.
                if (!AllowAddRecord(table.TableName, (RecordTreeNode)tree.SelectedNode))
                    return;
            }

            // Add extra image
            Bitmap bmp = BuildAddImage(table.Glyph);

            // Add menu item
            ToolStripMenuItem ti = new ToolStripMenuItem(table.Caption, bmp);
            // store the table in the tag
            ti.Tag = table.TableName;
            // The handler is attached after the item is added; every entry shares
            // AddRecordItemClick and is told apart by its Tag.
            cmdAddRecord.DropDown.Items.Add(ti);
            ti.Click += new EventHandler(this.AddRecordItemClick);
        }

        private Bitmap BuildAddImage(Image Source)
        {
            // The result is a 16x16 ARGB image: the table glyph, if any, drawn at the origin, and
            // the AddSmall overlay drawn six pixels down.
            Bitmap bmp = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                if(Source != null)
                    g.DrawImage(Source, 0, 0);
                g.DrawImage(Resources.AddSmall, 0, 6);
            }
            return bmp;
        }

        private void UpdateButtonState()
        {
            // With nothing selected, delete and clone are disabled and the tooltip keeps its
            // previous text.
            bool boolSelected = (SelectedNode != null);
            cmdDelete.Enabled = (boolSelected && _blnAllowEdits);
            mnuDelete.Enabled = (boolSelected && _blnAllowEdits);
            cmdClone.Enabled = (boolSelected && _blnAllowEdits);
            mnuClone.Enabled = (boolSelected && _blnAllowEdits);
            if (!boolSelected)
                return;

            // Delete button tooltip
            if (NodeIsFolder(SelectedNode))
                cmdDelete.ToolTipText = string.Format("Delete {0} folder", SelectedNode.Text);
            else
            {
                // Get table caption
                RecordTreeTable rtt = GetTableInfo(SelectedNode.RecordTable);
                // If the record table is not among RecordTables, the previous tooltip text is
                // kept.
                if (rtt != null)
                    cmdDelete.ToolTipText = string.Format("Delete {0}", rtt.Caption);
            }
            // The context menu's delete item mirrors the toolbar tooltip.
            mnuDelete.Text = cmdDelete.ToolTipText;
        }

        /// <summary>
        /// Adds the icons for table records
        /// </summary>
        /// <param name="table"></param>
        private void AddTableToImageList(RecordTreeTable table)
        {
            // Removing first lets a table be registered again with a new glyph under the same key.
            if (imageList.Images.ContainsKey(table.TableName))
                imageList.Images.RemoveByKey(table.TableName);
            imageList.Images.Add(table.TableName, table.Glyph);
        }

        private string GetNodeUUID(RecordTreeNode node)
        {
            // The "$" root marker maps to a null parent, so moves and inserts under the root
            // become top-level rows.
            if (node.UUID == NODE_TYPE_DATABASE)
                return null;

            if (node == null)
                return null;
            return node.UUID;
        }

        private void tree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Selects the dragged node and builds a drag image from its icon and text. It then
            // runs a modal DoDragDrop, which returns only once the drop or cancel has finished.
            dragNode = (TreeNode)e.Item;
            tree.SelectedNode = dragNode;
            imageListDrag.Images.Clear();
            // Widths are capped at 255 because an ImageList accepts image sizes of at most 256
            // pixels.
            imageListDrag.ImageSize = new Size(Math.Min(dragNode.Bounds.Size.Width, 255), dragNode.Bounds.Height);

            // The bitmap is widened by tree.Indent so that the icon fits in front of the text,
            // which is drawn at x = Indent.
            Bitmap bmp = new Bitmap(dragNode.Bounds.Width + tree.Indent, dragNode.Bounds.Height);
            Graphics gfx = Graphics.FromImage(bmp);
            gfx.DrawImage(tree.GetNodeImage(dragNode), 0, 0);
            gfx.DrawString(dragNode.Text, this.Font, new SolidBrush(this.ForeColor), (float)tree.Indent, 1.0f);
            imageListDrag.Images.Add(bmp);

            Point p = tree.PointToClient(Control.MousePosition);
            // The hotspot offsets keep the drag image under the cursor where the user grabbed the
            // node.
            int dragX = p.X + tree.Indent - dragNode.Bounds.Left;
            int dragY = p.Y - dragNode.Bounds.Top;

            if (DragHelper.ImageList_BeginDrag(imageListDrag, 0, dragX, dragY))
            {
                this.DoDragDrop(bmp, DragDropEffects.Move);
                // Ends the drag image once the modal drag loop has returned.
                DragHelper.ImageList_EndDrag();
            }
        }

        private void tree_DragOver(object sender, DragEventArgs e)
        {
            // Moves the drag image, then decides the allowed effect for the node under the cursor.
            Point formP = this.PointToClient(new Point(e.X, e.Y));
            DragHelper.ImageList_DragMove(formP.X - this.Left, formP.Y - this.Top);

            TreeNode node = tree.GetNodeAt(tree.PointToClient(new Point(e.X, e.Y)));
            // Empty space and the dragged node itself are not valid targets.
            if (node == null || node == dragNode)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            e.Effect = DragDropEffects.Move;

            if (AllowMoveRecord != null)
            {
                // The host can refuse a particular parent for the dragged node.
                if (!AllowMoveRecord((RecordTreeNode)dragNode, (RecordTreeNode)node))
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }


            if (tempDropNode != node)
            {
                // The drag image is hidden while the selection repaints, then shown again.
                DragHelper.ImageList_DragShowNolock(false);
                tree.SelectedNode = node;
                DragHelper.ImageList_DragShowNolock(true);
                // Remembering the hovered node limits selection changes to one per node entered.
                tempDropNode = node;
            }

            // Walking up the target's ancestors rejects a drop into the dragged node's own
            // subtree, which would make the node its own ancestor.
            TreeNode p = node;
            while (p.Parent != null)
            {
                if (p.Parent == dragNode)
                {
                    e.Effect = DragDropEffects.None;
                }
                p = p.Parent;
            }
        }

        private void tree_DragDrop(object sender, DragEventArgs e)
        {
            // Check for idiot drop, e.g. drag and end outside of the tree control
            if (dragNode == null)
            {
                // Without a drag in progress the drop is ignored and the auto-scroll timer is
                // stopped.
                timer.Enabled = false;
                return;
            }

            DragHelper.ImageList_DragLeave(this.Handle);
            // The drop target is the node under the drop point.
            TreeNode dropNode = tree.GetNodeAt(tree.PointToClient(new Point(e.X, e.Y)));
            dropNode.Expand();

            // A host veto abandons the move and clears the drag state.
            if (BeforeMoveRecord != null)
                if (!BeforeMoveRecord((RecordTreeNode)dragNode, (RecordTreeNode)dropNode))
                {
                    timer.Enabled = false;
                    dragNode = null;
                    return;
                }

            if (dragNode != dropNode)
            {
                try
                {
                    string strSQL = string.Format("update {0} set UUIDParent=@UUIDParent where UUID=@UUID", _strTableName);
                    // The target node's UUID becomes the new parent, with the root marker mapped
                    // to null by GetNodeUUID.
                    _Engine.ExecuteNonQuery(strSQL, GetNodeUUID((RecordTreeNode)dropNode), GetNodeUUID((RecordTreeNode)dragNode));
                    // Remove tree reference
                    if (dragNode.Parent == null)
                        tree.Nodes.Remove(dragNode);
                    else
                        dragNode.Parent.Nodes.Remove(dragNode);
                    // Add new tree reference
                    dropNode.Nodes.Add(dragNode);
                }
                catch
                {
                }

                // Auto-scroll stops and the moved node is reselected in its new place.
                timer.Enabled = false;
                tree.SelectedNode = dragNode;
                dragNode = null;
            }
        }

        private void tree_DragEnter(object sender, DragEventArgs e)
        {
            // Shows the drag image and starts auto-scroll while the cursor is over the control.
            DragHelper.ImageList_DragEnter(this.Handle, e.X - this.Left, e.Y - this.Top);
            timer.Enabled = true;
        }

        private void tree_DragLeave(object sender, EventArgs e)
        {
            // Hides the drag image and stops auto-scroll when the cursor leaves.
            DragHelper.ImageList_DragLeave(this.Handle);
            timer.Enabled = false;
        }

        private void tree_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (e.Effect == DragDropEffects.Move)
            {
                // During a move the plain arrow cursor is used, since the drag image already shows
                // the item being moved.
                e.UseDefaultCursors = false;
                this.Cursor = Cursors.Default;
            }
            else
                e.UseDefaultCursors = true;
        }
        #endregion

        private void timer_Tick(object sender, EventArgs e)
        {
            Point dragPoint;
            TreeNode dragNodeOver;
            // Each tick scrolls by one node when the cursor is within 30 pixels of the top or
            // bottom edge. With the default height of 410, Y below 30 scrolls up and Y above 380
            // scrolls down.
            const int SCROLL_AREA = 30;

            dragPoint = this.PointToClient(Cursor.Position);
            dragNodeOver = tree.GetNodeAt(dragPoint);
            // With no node under the cursor the tick does nothing.
            if (dragNodeOver == null)
                return;

            if (dragPoint.Y < SCROLL_AREA)
            {
                // Scroll up.
                if (dragNodeOver.PrevVisibleNode != null)
                {
                    dragNodeOver = dragNodeOver.PrevVisibleNode;
                    // The drag image is hidden around EnsureVisible and Refresh so that the
                    // scrolled content repaints without it.
                    DragHelper.ImageList_DragShowNolock(false);
                    dragNodeOver.EnsureVisible();
                    this.Refresh();
                    DragHelper.ImageList_DragShowNolock(true);
                }
            }
            else if (dragPoint.Y > this.Size.Height - SCROLL_AREA)
            {
                // Scroll down
                if (dragNodeOver.NextVisibleNode != null)
                {
                    dragNodeOver = dragNodeOver.NextVisibleNode;
                    DragHelper.ImageList_DragShowNolock(false);
                    dragNodeOver.EnsureVisible();
                    this.Refresh();
                    DragHelper.ImageList_DragShowNolock(true);
                }
            }
        }

        #region IDataBinderColumn Members

        /// <summary>
        /// Supplies the selected node's text for display, or an empty string when nothing is
        /// selected.
        /// </summary>
        public string DisplayValue()
        {
            if (SelectedNode != null)
                return SelectedNode.Text;
            return "";
        }

        public object Value
        {
            // The bound value is the selected node's UUID, or an empty string without a selection;
            // assignments are ignored.
            get
            {
                if (SelectedNode != null)
                    return SelectedNode.UUID;
                return "";
            }
            set { }
        }

        public bool DataIsValid
        {
            // This always reports valid; the real check happens in IsValid.
            get
            {
                return true;
            }
            set
            {
            }
        }

        public void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
            // Binding initialises through the binder's metadata, so the field metadata argument is
            // not used.
            Init(Binder.Metadata);
        }

        public void IsValid(DataBinderIsValidArgs e)
        {
            // A selection is required for the binding to count as valid.
            e.Valid = (SelectedNode != null);
        }

        #endregion
        /// <summary>
        /// Opens a dialog holding a second RecordTree copied from this one. If the user picks a
        /// parent other than the node itself or its current parent, the node is moved there, the
        /// tree is refreshed, and the destination is selected.
        /// </summary>
        public void MoveRecord()
        {
            using (frmFolderMove fm = new frmFolderMove())
            {
                // The dialog's tree always allows choosing the root, so a node can be moved to the
                // top level.
                fm.treeMove._blnAllowRootSelection = true;
                fm.treeMove.Clone(this);
                if (fm.ShowDialog(this.Parent) == DialogResult.OK)
                    if (fm.treeMove.SelectedNode.UUID != SelectedNode.UUID && fm.treeMove.SelectedNode.UUID != SelectedNode.UUIDParent)
                    {
                        // The destination path is captured before the refresh, which rebuilds both
                        // trees' view of the data.
                        string strUUIDPath = fm.treeMove.UUIDPath;
                        MoveFolder(SelectedNode.UUID, fm.treeMove.SelectedNode.UUID);
                        RefreshTree();
                        // Selecting by path expands down to the destination so the moved node's
                        // new location is shown.
                        UUIDPath = strUUIDPath;
                    }
            }
        }

        public void MoveFolder(string UUIDFolder, string UUIDNewParent)
        {
            // An empty parent UUID or the "$" root stores null, which moves the folder to the top level.
            if (UUIDNewParent.Length == 0 || UUIDNewParent == NODE_TYPE_DATABASE)
                _Engine.ExecuteNonQuery(string.Format("update {0} set UUIDParent=@UUIDParent where UUID=@UUID", _strTableName), System.DBNull.Value, UUIDFolder);
            else
                _Engine.ExecuteNonQuery(string.Format("update {0} set UUIDParent=@UUIDParent where UUID=@UUID", _strTableName), UUIDNewParent, UUIDFolder);
        }

        /// <summary>
        /// Creates a clone of the provided RecordTree
        /// </summary>
        /// <param name="Source">Record tree to clone</param>
        private void Clone(RecordTree Source)
        {
            // Clear image list
            InitImageList();

            // Clone references
            _Metadata = Source._Metadata;
            // The copy shares the source's engine, metadata, table and view, so queries issued
            // from the copy hit the same data.
            _Engine = Source._Engine;
            _strTableName = Source._strTableName;
            _strViewName = Source._strViewName;
            foreach (RecordTreeTable rtt in Source._colTables)
                AddTableToImageList(rtt);

            // Clone control
            RecordTreeNode rootClone = Source.RootNode.Clone();
            tree.Nodes.Add(rootClone);
            CloneChildNodes(rootClone, Source.RootNode);

            // Expand clone to match expanded source
            this.UUIDPath = Source.UUIDPath;
            // After matching the source's selection, the copy moves to that node's parent, so the
            // move dialog opens on the node's current location.
            SelectedNode = SelectedNode.Parent;
        }

        /// <summary>
        /// Recurses depth-first, so every loaded descendant of Source is copied under Dest in the
        /// same order.
        /// </summary>
        private void CloneChildNodes(RecordTreeNode Dest, RecordTreeNode Source)
        {
            RecordTreeNode nodeClone;
            foreach (RecordTreeNode nodeSource in Source.Nodes)
            {
                nodeClone = nodeSource.Clone();
                Dest.Nodes.Add(nodeClone);
                CloneChildNodes(nodeClone, nodeSource);
            }
        }

        private void cmdFolderMove_Click(object sender, EventArgs e)
        {
            // The menu item only opens the move dialog; the move itself happens in MoveRecord.
            MoveRecord();
        }
    }
}
