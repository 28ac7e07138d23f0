using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Text;

using SYTAREX.Data;
using SYTAREX.UI;


namespace SYTAREX.DataUI
{
    /// <summary>
    /// TableGrid control.
    /// </summary>
    [ToolboxBitmap(@"P:\SYTAREX\Library\Data\UI\TableGrid\TableGrid.toolbox.png")]
    public partial class TableGrid : UserControl
    {
        /// <summary>
        /// Delegate for record cloning and creation of new record.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SYTAREX.DataUI.TableGrid.AddRecordParameters"/> instance containing the event data.</param>
        public delegate void AddRecordHandler(TableGrid sender, AddRecordParameters e);

        /// <summary>
        /// Delegate for opening a record.
        /// </summary>
        /// <param name="UUID">The UUID of the record.</param>
        public delegate void OpenRecordHandler(string UUID);

        /// <summary>
        /// Delegate for creation of new record.
        /// </summary>
        /// <param name="dr">The DataRow of the new record.</param>
        public delegate void OpenNewRecordHandler(DataRow dr);


        /// <summary>
        /// Delegate for an open record event
        /// </summary>        
        public delegate void DoubleClickHandler(DataRowView dr);

        /// <summary>
        /// Delegate for opening a report and providing access to the datatable to be reported. Used by Quick Report and Standard Report Dialogs.
        /// </summary>
        /// <param name="dt">The datatable.</param>
        /// <param name="Title">The title.</param>
        public delegate void OpenReportHandler(DataTable dt, string Title);

        /// <summary>
        /// Delegate for a deleted record.
        /// </summary>
        /// <param name="TableName">Name of the table.</param>
        /// <param name="UUID">The UUID of the deleted record.</param>
        public delegate void RecordDeletedDelegate(string TableName, string UUID);

        /// <summary>
        /// Delegate for use with getting a column image.
        /// </summary>
        /// <param name="rowObject">The row object.</param>
        /// <returns></returns>
        public delegate object ColumnImageGetterHandler(DataRowView rowObject);

        /// <summary>
        /// Delegate uuse to compare two row objects for sorting purposes.
        /// </summary>
        /// <param name="rowX">The row X.</param>
        /// <param name="rowY">The row Y.</param>
        /// <returns></returns>
        public delegate int ColumnImageComparitorHandler(DataRowView rowX, DataRowView rowY);



        /// <summary>
        /// Occurs when a record is opened by the Open method and after a record is opened by the Add method.
        /// </summary>
        public event OpenRecordHandler OpenRecord;

        /// <summary>
        /// Occurs before a new record is added by the Add method
        /// </summary>
        public event OpenNewRecordHandler OpenNewRecord;

        /// <summary>
        /// Occurs when a record is double clicked
        /// </summary>
        public event DoubleClickHandler DoubleClickRecord;

        /// <summary>
        /// Occurs when a record is clicked
        /// </summary>
        public event DoubleClickHandler ClickRecord;

        /// <summary>
        /// Occurs when a record is deleted
        /// </summary>
        public event RecordDeletedDelegate RecordDeleted;

        /// <summary>
        /// Occurs when a report is to be preview or printed
        /// </summary>
        public event OpenReportHandler OpenReport;


        /// <summary>
        /// Occurs before the Requery method is executed and filter controls are refreshed
        /// </summary>
        public event SimpleEventHandler BeforeRefresh;

        /// <summary>
        /// Generates a NonSectionDragOver event.
        /// </summary>
        public event System.Windows.Forms.DragEventHandler NonSectionDragOver;

        /// <summary>
        /// Generates a NonSectionDragDrop event.
        /// </summary>
        public event System.Windows.Forms.DragEventHandler NonSectionDragDrop;

        /// <summary>
        /// Generates a NonSectionDragEnter event.
        /// </summary>
        public event System.Windows.Forms.DragEventHandler NonSectionDragEnter;

        /// <summary>
        /// Initiates a request for the list items of a filter field.
        /// </summary>
        public event GetListItemsHandler GetListItems;

        /// <summary>
        /// Occurs when a new record is about to be added allowing for user customisation such as pre-defined or restricted fields
        /// </summary>
        public event AddRecordHandler RecordAdding;

        /// <summary>
        /// Occurs when a record is about to be cloned allowing for user customisation such as pre-defined or restricted fields
        /// </summary>
        public event AddRecordHandler RecordCloning;

        /// <summary>
        /// Initiates a request for an image to be displayed in the image column.
        /// </summary>
        public event ColumnImageGetterHandler ColumnImageGetter;

        /// <summary>
        /// Initiates a request for a bespoke comparison between two row objects.
        /// </summary>
        public event ColumnImageComparitorHandler ColumnImageComparitor;












        /// <summary>
        /// Defines the filter mode
        /// </summary>
        public enum FilterModes : int
        {
            None,
            Simple,
            Advanced
        }


        protected MetadataCache _Metadata;

        bool _blnShowCustomAdd;
        bool _blnShowToolbar;
        int _intImageColumnWidth;

        /// <summary>
        /// Defines the internal derivative on metadata for the TableName 
        /// </summary>
        string _strTableName;

        /// <summary>
        /// GUI metadata to define the table for interation with the datagrid, filter control, query control, etc...
        /// Can be different to the _viewMetadata.
        /// </summary>
        MetadataTable _tableMetadata;

        /// <summary>
        /// GUI metadata to define the view the datagrid, filter control, query control, etc...
        /// Can be different to the _tableMetadata is the view has provided a Table Name.
        /// </summary>
        MetadataTable _viewMetadata;

        /// <summary>
        /// Initialises a new instance of the TableGrid control.
        /// </summary>
        public TableGrid()
        {
            InitializeComponent();
            // The toolbar stays disabled until one of the Init overloads has loaded metadata.
            this.toolBar.Enabled = false;
        }
        
        private void TableGrid_Load(object sender, EventArgs e)
        {
            this.panel.Dock = DockStyle.Fill;
        }

        private string AppDataFolder
        {
            get
            {
                // The product version is stripped from the common app-data path, so the folder
                // stays the same across versions. It is created on first access and always ends
                // with a separator.
                string path = Application.CommonAppDataPath.Replace(Application.ProductVersion, "");

                if (!path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) path += System.IO.Path.DirectorySeparatorChar;
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        string _strParentKeyField = "UUIDParent";

        /// <summary>
        /// Gets or sets the Parent Key Field name. e.g. UserSurvey.UUIDSurvey or User.Group
        /// </summary>
        public string ParentKeyField
        {
            get { return _strParentKeyField; }
            set { _strParentKeyField = value; }
        }

        string _strParentKeyValue = "";
        /// <summary>
        /// Gets or sets the Parent Key Value.
        /// </summary>
        /// <value>The parent key value.</value>
        public string ParentKeyValue
        {
            get { return _strParentKeyValue; }
            set { _strParentKeyValue = value; }
        }

        bool _blnApplyDefaultFilter = true;
        /// <summary>
        /// Gets or sets a value indicating whether to apply the default filter.
        /// </summary>
        /// <value><c>true</c> if [apply default filter]; otherwise, <c>false</c>.</value>
        public bool ApplyDefaultFilter
        {
            get { return _blnApplyDefaultFilter; }
            set { _blnApplyDefaultFilter = value; }
        }

        /// <summary>
        /// Gets or sets the imag column width.
        /// </summary>
        /// <value>The width of the image column.</value>
        public int ImageColumnWidth { get { return _intImageColumnWidth; } set { _intImageColumnWidth = value; } }
        
        /// <summary>
        /// Gets customist add button.
        /// </summary>
        /// <value>The custom add button.</value>
        public ToolStripDropDownButton CustomAddButton { get { return cmdRecordAddCustom; } }

        /// <summary>
        /// Gets or sets a value indicating whether [show custom add].
        /// </summary>
        /// <value><c>true</c> if [show custom add]; otherwise, <c>false</c>.</value>
        public bool ShowCustomAdd { get { return _blnShowCustomAdd; } set { _blnShowCustomAdd = value; } }

        /// <summary>
        /// Gets or sets the style of the toolbar.
        /// </summary>
        /// <value>The style of the toolbar.</value>
        public SYTAREX.UI.Plastic.OfficeRendererStyles ToolbarStyle { get { return toolBar.OfficeRendererStyle; } set { toolBar.OfficeRendererStyle = value; } }

        /// <summary>
        /// Gets the advanced filter builder control.
        /// </summary>
        /// <value>The filter.</value>
        public SYTAREX.UI.Graphite.FilterBuilder Filter { get { return AdvancedFilterBuilder; } }

        /// <summary>
        /// Gets or sets the name of the PHYSICAL table. e.g. Clinic, ClinicView, Cases
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName 
        {
            get { return this._strTableName; }
            set { _strTableName = value; }
        }

        /// <summary>
        /// Gets the name of the VIEW. This will will equal TableName, or the designated ViewName. If the VIEW contains a "PhysicalTableName" the _Metadata to get the VIEW from will be the ViewName, but apply all transactions to the PhysicalTableName.
        /// e.g. Clincs,  ClincsView points to table Clinic.
        /// </summary>
        /// <value>The name of the view.</value>
        public string ViewName
        {
            // This is only valid after Init, because _viewMetadata is null before it.
            get { return this._viewMetadata.Name; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether to allow auto fetch of the data after loading for the first time.
        /// </summary>
        /// <value><c>true</c> if auto fetch; otherwise, <c>false</c>.</value>
        public bool AllowAutoFetch
        {
            get { return _blnAllowAutoFetch; }
            set { _blnAllowAutoFetch = value; }
        }

        bool _blnAllowAutoFetch = true;

        /// <summary>
        /// Gets or sets a value indicating whether to show the toolbar.
        /// </summary>
        /// <value><c>true</c> if show toolbar; otherwise, <c>false</c>.</value>
        public bool ShowToolbar { get { return _blnShowToolbar; } set { _blnShowToolbar = value; UpdateToolbarState(); } }

        /// <summary>
        /// Gets or sets a value indicating whether [multi select]
        /// </summary>
        /// <value><c>true</c> if [multi select]; otherwise, <c>false</c>.</value>
        public bool MultiSelect { get { return lstTable.MultiSelect; } set { lstTable.MultiSelect = value; } }

        /// <summary>
        /// Gets the multi selection.
        /// </summary>
        /// <value>The multi selection.</value>
        public object MultiSelection { get { return lstTable.SelectedItems; } }

        /// <summary>
        /// Gets the selection count.
        /// </summary>
        /// <value>The selection count.</value>
        public int SelectionCount { get { return this.lstTable.SelectedItems.Count; } }

        /// <summary>
        /// Gets the selected record. If MultiSelect is false, returns the first record in the selection.
        /// </summary>
        /// <value>The selected record.</value>
        public DataRowView SelectedRecord
        {
            get
            {
                DataRowView[] dr = this.SelectedRecords;
                if (dr.Length > 0)
                {
                    return dr[0];
                }
                return null;
            }

        }


        /// <summary>
        /// Gets the array of selected DataRows. With Multiselect off, this array will contain one record in the selection.
        /// </summary>
        /// <value>The selected records.</value>
        public DataRowView[] SelectedRecords
        {
            get
            {
                System.Collections.Generic.List<DataRowView> list = new List<DataRowView>();

                // A selected row identifier may carry more than one DataRowView. All are flattened
                // in selection order, and SelectedRecord returns the first.
                foreach (SYTAREX.UI.SuperList.RowIdentifier row in lstTable.SelectedItems)
                {
                    foreach (DataRowView dr in row.Items)
                    {
                        list.Add(dr);
                    }
                }


                return list.ToArray();
            }
        }

        /// <summary>
        /// Gets the UUIDs of selected records, if MultiSelect is true.
        /// </summary>
        /// <value>The selected UUIDs.</value>
        public string[] SelectedUUIDs
        {
            get
            {
                // Returns null, not an empty array, while MultiSelect is off.
                if (lstTable.MultiSelect == false)
                {
                    return null;
                }

                List<string> uuids = new List<string>();

                foreach(DataRowView dr in this.SelectedRecords)
                {
                    uuids.Add(dr["UUID"].ToString());
                }

                return uuids.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the currently selected UUID.
        /// </summary>
        /// <value>The selected UUID.</value>
        public string SelectedUUID
        {
            get { return (this.SelectedRecord != null) ? this.SelectedRecord["UUID"].ToString() : null; }
            // Null or empty leaves the current selection unchanged.
            set { if (!string.IsNullOrEmpty(value)) this.SelectRecord(value); }
        }

        /// <summary>
        /// Gets or sets the criteria for the filter when showing in simple filter mode.
        /// </summary>
        /// <value>The criteria.</value>
        public string Criteria
        {
            get { return _strCriteria; }
            set { _strCriteria = value; }
        }

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public MetadataCache Metadata { get { return _Metadata; } }

        /// <summary>
        /// Gets the engine.
        /// </summary>
        /// <value>The engine.</value>
        public virtual AdvancedDataEngine Engine { get { return _Metadata.Engine; } }

        string _strCriteria = "";
        string _strInternalFilter = "";

        /// <summary>
        /// Gets or sets the SQL statement to add to the where clause. e.g. "DateDeleted is Null"
        /// </summary>
        /// <value>The internal filter.</value>
        public string InternalFilter { get { return _strInternalFilter; } set { _strInternalFilter = value; } }



        #region Toolbar

        /// <summary>
        /// Gets or sets a value indicating whether to show action buttons
        /// </summary>
        /// <value><c>true</c> if show action buttons; otherwise, <c>false</c>.</value>
        public bool ShowActionButtons
        {
            get{ return _blnShowActionButtons;}
            set 
            {
                _blnShowActionButtons = value;
                UpdateToolbarState();
            }
        }
        bool _blnShowActionButtons = true;

        bool _blnShowFilters = true;
        /// <summary>
        /// Gets or sets a value indicating whether to show the filter menu.
        /// </summary>
        /// <value><c>true</c> if show filters; otherwise, <c>false</c>.</value>
        public bool ShowFilters
        {
            get { return _blnShowFilters; }
            set
            {
                _blnShowFilters = value;
                UpdateToolbarState();
            }
        }

        FilterModes _FilterMode = FilterModes.Advanced;

        bool _blnShowRecordButtons = true;
        /// <summary>
        /// Gets or sets a value indicating whether to show add, delete, edit buttons.
        /// </summary>
        /// <value><c>true</c> if show record buttons; otherwise, <c>false</c>.</value>
        public bool ShowRecordButtons { get { return _blnShowRecordButtons; } set { _blnShowRecordButtons = value; UpdateToolbarState(); } }

        bool _blnShowStatusBar = true;
        /// <summary>
        /// Gets or sets a value indicating whether to show or hide the status bar.
        /// </summary>
        /// <value><c>true</c> if [show status bar]; otherwise, <c>false</c>.</value>
        public bool ShowStatusBar { get { return _blnShowStatusBar; } set { _blnShowStatusBar = value; UpdateToolbarState(); } }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the add action.
        /// </summary>
        /// <value><c>true</c> if [enable add command]; otherwise, <c>false</c>.</value>
        public bool EnableAddCommand { set { cmdRecordAdd.Enabled = value; cmdRecordAddCustom.Enabled = value; } }

        string _strCaption = "";
        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
        {
            get { return _strCaption; }
            set 
            {
                _strCaption = value;
                lblCaption.Text = _strCaption;
            }
        }

        /// <summary>
        /// Gets or sets the custom add drop down menu
        /// </summary>
        public ToolStripDropDown CustomAddDropDown
        {
            get { return cmdRecordAddCustom.DropDown; }
            set { cmdRecordAddCustom.DropDown = value; }
        }



        /// <summary>
        /// Returns the toolbar item with the Name property specified.
        /// </summary>
        /// <param name="Name">The item name to search</param>
        /// <returns>ToolStripItem</returns>
        public ToolStripItem ToolItem(string Name)
        {
            if (toolBar.Items.ContainsKey(Name))
            {
                return toolBar.Items[Name];
            }
            return null;
        }


        private void UpdateToolbarState()
        {
            bool blnOneRowSelected = this.SelectedRecords.Length == 1;




            // Selection count only sets the first guess. Once metadata is loaded, the role checks
            // below overwrite Delete, Add and Clone, so role grants win over selection and Clone
            // always follows Add.
            cmdRecordClone.Enabled = blnOneRowSelected;
            cmdRecordDelete.Enabled = blnOneRowSelected;

            cmdRecordAdd.Visible = _blnShowRecordButtons;
            cmdRecordDelete.Visible = _blnShowRecordButtons;
            // The Clone button appears only when something handles RecordCloning.
            cmdRecordClone.Visible = (this.RecordCloning != null);
            sepRecordButtons.Visible = _blnShowRecordButtons;

            // Enable the filter menu only for the advanced filter 
            // as the simple filter has not "Filter Sets".
            cmdFilters.Enabled = (_FilterMode == FilterModes.Advanced);

            // Property setters call this before Init, when _tableMetadata is still null and the
            // role checks are skipped.
            if (_tableMetadata != null)
            {
                cmdRecordDelete.Enabled = _Metadata.Engine.ActionRoleGranted(_tableMetadata, "Delete");
                cmdRecordAdd.Enabled = _Metadata.Engine.ActionRoleGranted(_tableMetadata, "Add");
                cmdRecordClone.Enabled = cmdRecordAdd.Enabled;
            }

            cmdReports.Visible = _blnShowActionButtons;
            cmdActions.Visible = _blnShowActionButtons;
            sepReports.Visible = _blnShowActionButtons;

            status.Visible = _blnShowStatusBar;

            cmdFilters.Visible = _blnShowFilters;
            
            lblSum.Visible = (lblSum.Text.Length > 0);
            lblCaption.Visible = (_strCaption.Length > 0);
            sepCaption.Visible = lblCaption.Visible;
            cmdRecordAddCustom.Visible = (_blnShowCustomAdd);
            // This second assignment to cmdRecordAdd.Visible overrides the earlier one: the plain
            // Add button is hidden whenever the custom add drop-down is shown.
            cmdRecordAdd.Visible = (!_blnShowCustomAdd && _blnShowRecordButtons);

            // This overrides the ShowActionButtons setting above, so the Actions menu appears only
            // when it has items.
            cmdActions.Visible = (cmdActions.DropDownItems.Count > 0);
        }

        #endregion

        /// <summary>
        /// Both parts must be non-empty. Since the field defaults to "UUIDParent", setting
        /// ParentKeyValue alone is enough to link the grid.
        /// </summary>
        internal bool ParentLinkDefined { get { return (_strParentKeyField.Length > 0) && (_strParentKeyValue.Length > 0); } }
        
        /// <summary>
        /// Gets the WHERE condition based on the FilterList instance.
        /// </summary>
        /// <value>The filter.</value>
        public string Where
        {
            get
            {
                string strWhere = "";

                if (this._FilterMode == FilterModes.Simple)
                {
                    strWhere = FilterList.Where;
                }
                else if (this._FilterMode == FilterModes.Advanced)
                {
                    strWhere = AdvancedFilterBuilder.Where;
                }

                // $ME in a filter is replaced by the engine user's full name, with single quotes
                // doubled. For example a user named a'b becomes a''b inside the SQL literal.
                strWhere = strWhere.Replace("$ME", string.Format("{0}", _Metadata.Engine.UserFullName).Replace("'", "''") );


                if (_strInternalFilter.Length > 0)
                {
                    // A filter text of two characters or fewer counts as empty. With "Status='A'"
                    // and an internal filter "DateDeleted is Null" this gives "Status='A' and
                    // (DateDeleted is Null)". Only the appended part is parenthesised.
                    if (strWhere.Length > 2)
                    {
                        strWhere = string.Format("{0} and ({1})", strWhere, _strInternalFilter);
                    }
                    else
                    {
                        strWhere = _strInternalFilter;
                    }
                }

                if (ParentLinkDefined)
                {
                    // With the default field and a value of x'y this gives UUIDParent='x''y'. The
                    // value is always compared as a quoted string.
                    string s = string.Format("{0}='{1}'", _strParentKeyField, _strParentKeyValue.Replace("'", "''"));
                    if (strWhere.Length > 2)
                    {
                        strWhere = string.Format("{0} and ({1})", strWhere, s);
                    }
                    else
                    {
                        strWhere = s;
                    }
                }


                return strWhere;
            }
        }



        /// <summary>
        /// Gets the SQL used to populate the datagrid.
        /// </summary>
        /// <value>The SQL.</value>
        public string SQL
        {
            get
            {
                string strWhere = Where;


                System.Text.StringBuilder strExtraFields = new StringBuilder();
                foreach (MetadataField f in _viewMetadata.TableFields())
                {
                    strExtraFields.Append(", " + f.Name);
                }

                // UUID is always the first column, so the selection, delete and open paths can
                // read dr["UUID"]. For example fields A and B of view V give "select UUID, A, B
                // \r\nfrom V".
                string strSQL = string.Format("select UUID{0} \r\nfrom {1}", strExtraFields, this._viewMetadata.Name);
                
                // A WHERE text of three characters or fewer is left out, so the query returns
                // every row of the view.
                if (strWhere.Length > 3)
                {
                    strSQL = string.Format("{0} \r\nwhere {1}", strSQL, strWhere);
                }

                return strSQL;
            }
        }


        /// <summary>
        /// Gets or sets the filter mode.
        /// </summary>
        /// <value>The filter mode.</value>
        public FilterModes FilterMode
        {
            get { return _FilterMode; }
            set
            {
                _FilterMode = value;
                UpdateFilterVisibility();
            }
        }



        /// <summary>
        /// Initialises based on DataBinder control.
        /// </summary>
        /// <param name="Binder">The binder.</param>
        public virtual void Init(DataBinder Binder)
        {
            // A null binder returns early and leaves the toolbar disabled.
            if (Binder == null) return;

            _Metadata = Binder.Metadata;
            toolBar.Visible = true;
            status.BackColor = System.Drawing.Color.Transparent;
            Init();
            toolBar.Enabled = true;
        }

        /// <summary>
        /// Initialises based on MetaDataCache
        /// </summary>
        /// <param name="Metadata">The metadata.</param>
        public virtual void Init(MetadataCache Metadata)
        {
            if (Metadata == null) return;

            _Metadata = Metadata;
            toolBar.Visible = true;
            panel.BorderStyle = System.Windows.Forms.BorderStyle.None;

            Init();
            toolBar.Enabled = true;
        }
        
        private void Init()
        {
            _tableMetadata = this.Metadata.Table(_strTableName);

            // A hosting form takes the plural caption of the table named by TableName, before any
            // switch to the physical table.
            if (this.Parent is Form)
            {
                this.Parent.Text = _tableMetadata.Plural;
            }

            // Set the view- either the actual table or the designated view name
            if (_tableMetadata.ViewName.Length > 0)
            {
                _viewMetadata = _Metadata.Table(_tableMetadata.ViewName);
                if (_viewMetadata.SecondaryKey.Length == 0)
                {
                    // A view with no secondary key of its own takes the table's key. This writes
                    // into the view's metadata object rather than a local copy.
                    _viewMetadata.SecondaryKey = _tableMetadata.SecondaryKey;
                }
            }
            else
            {
                _viewMetadata = _tableMetadata;
            }

            // If the table is designated a view, get the base table for applying edits
            if (_tableMetadata.PhysicalTableName.Length > 0)
            {
                _tableMetadata = this.Metadata.Table(_tableMetadata.PhysicalTableName);
            }

            InitFilter();

            if (this._FilterMode == FilterModes.Simple)
            {
                InitSimpleFilterCriteria();
            }
            else
            {
                InitAdvancedFilterCriteria();
            }

            InitList();

            // && binds tighter than ||, so this reads: auto-fetch allowed and (GridAutoFetch with
            // a non-empty FilterList.Where, or an internal filter, or a parent link). Any one of
            // the last three triggers the first fetch.
            if (_blnAllowAutoFetch && (_tableMetadata.GridAutoFetch && FilterList.Where.Length > 0 || _strInternalFilter.Length > 0 || ParentLinkDefined))
            {
                Requery();
            }

            UpdateToolbarState();
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void Clear()
        {
            lstTable.Items.Clear();
        }

        private void StatusMessage(string Message = "")
        {
            // An empty message marks the end of work and restores the default cursor.
            if (Message.Length == 0)
            {
                this.Cursor = Cursors.Default;
            }
            else
            {
                this.Cursor = Cursors.WaitCursor;
            }

            // Lets the cursor change and the status text paint before a long blocking query
            // starts.
            Application.DoEvents();

            _Metadata.Engine.SendStatusMessage(Message);
        }


        /// <summary>
        /// Requeries the data.
        /// </summary>
        public void Requery()
        {
            StatusMessage("Fetching data...");

            // BeforeRefresh is raised before the list is cleared, so handlers still see the old
            // rows.
            if (BeforeRefresh != null) this.BeforeRefresh(this);

            try
            {
                this.lstTable.Items.Clear();

                string strSQL = SQL;
                this.txtSQL.Text = strSQL;

                DataTable dt = Metadata.Engine.OpenQuery(strSQL);

                this.lstTable.Items.AddRange(dt.DefaultView);

                RefreshRowsCount(dt);
                SumFields(dt);
            }
            catch (Exception ex)
            {
                lblRows.Text = "0";
                lblSum.Text = "";
                MessageBox.Show(ex.Message, "TableGrid.Requery", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            lstTable.Items.SynchroniseWithUINow();

            if (this.cmdAutosizeColumns.Checked)
            {
                lstTable.SizeColumnsToFit();
            }


            UpdateToolbarState();
            StatusMessage();
        }

        private void RefreshRowsCount(DataTable dt)
        {
            int intRows = 0;

            if (lstTable.Items != null)
            {
                intRows = dt.Rows.Count;
            }

            lblRows.Text = intRows.ToString();
        }

        private void SumFields(DataTable dt)
        {
            if (_viewMetadata.SumFields.Length == 0)
            {
                lblSum.Text = "";
                return;
            }

            string s = "";

            System.Text.StringBuilder sbSums = new StringBuilder();

            string[] sa = _viewMetadata.GetSumFieldsList();
            foreach (string strFieldName in sa)
            {
                // Only sum fields present both in the result and in the view metadata are
                // totalled. Values are added as float, and totals are joined with ", ".
                if (dt.Columns.Contains(strFieldName))
                {
                    MetadataField f = _viewMetadata.Field(strFieldName);
                    if (f != null)
                    {
                        float flt = 0;
                        foreach (DataRow dr in dt.Rows)
                        {
                            flt += Services.SafeDataCaster.ToFloat(dr[strFieldName]);
                        }

                        if (sbSums.Length > 0) sbSums.Append(", ");

                        if (f.GridFormat.Length > 0)
                        {
                            // The doubled braces are escaped in the first Format. A GridFormat of
                            // "n2" yields "{0}={1:n2}", which prints something like
                            // "Amount=1,234.50".
                            s = string.Format("{{0}}={{1:{0}}}", f.GridFormat);
                        }
                        else
                        {
                            s = "{0}={1}";
                        }

                        sbSums.AppendFormat(s, f.Caption, flt);
                    }
                }
            }
            lblSum.Text = sbSums.ToString();

        }

        /// <summary>
        /// Selects the record.
        /// </summary>
        /// <param name="UUID">The UUID.</param>
        public void SelectRecord(string UUID)
        {
            if (lstTable.Items != null && lstTable.Items.Count > 0)
            {
                // The previous selection is cleared even when no row matches. Only the first row
                // with the UUID is selected.
                lstTable.SelectedItems.Clear();

                foreach (DataRowView o in lstTable.Items.ToArray())
                {
                    if (o["UUID"].ToString() == UUID)
                    {
                        lstTable.SelectedItems.Add(o);
                        lstTable.Focus();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates a record and selects
        /// </summary>
        /// <param name="UUID">UUID of record to be selected. e.g. from a Record Dialog</param>
        public void UpdateDelegateHandler(string UUID)
        {
            // Requery clears the list, so the selection can only be restored after it. UUID must
            // not be null; an empty UUID leaves nothing selected.
            Requery();
            if (UUID.Length > 0)
            {
                SelectRecord(UUID);
            }
        }

        private void InitFilter()
        {
            UpdateFilterVisibility();

            if (this.FilterMode == FilterModes.Advanced)
            {
                InitFilterBuilder();
            }
            else if (this.FilterMode == FilterModes.Simple)
            {
                FilterList.InitSimpleFilter(_Metadata, _viewMetadata, _tableMetadata);
            }
        }

        private void UpdateFilterVisibility()
        {
            if (this.FilterMode == FilterModes.Advanced)
            {
                FilterList.Visible = false;
                AdvancedFilterBuilder.Visible = true;
            }
            else if (this.FilterMode == FilterModes.Simple)
            {
                FilterList.Visible = true;
                AdvancedFilterBuilder.Visible = false;
            }
            else 
            {
                FilterList.Visible = false;
                AdvancedFilterBuilder.Visible = false;
            }

        }

        private void InitFilterBuilder()
        {
            AdvancedFilterBuilder.ClearFields();
            AdvancedFilterBuilder.ClearCriteria(false);

            foreach (MetadataField f in _viewMetadata.FilterFields())
            {
                
                // When the view field has no pick list, the physical table's field of the same
                // name is tried. This is how views reuse list values from their base table.
                string[] sa = f.PickListValues;
                if (sa == null || sa.Length < 1)
                {
                    // If the view field does not have any values, see if the main table has list values.
                    if (_tableMetadata.FieldExists(f.Name))
                    {
                        sa = _tableMetadata.Field(f.Name).PickListValues;
                    }
                }

                if (sa != null && sa.Length > 0)
                    AdvancedFilterBuilder.AddField(f.Name, f.DataFieldType, f.Caption, new List<string>(sa));
                else
                    AdvancedFilterBuilder.AddField(f.Name, f.DataFieldType, f.Caption, null);
            }

            // The builder's height follows its content, and FilterItemCountChanged repeats this
            // whenever criteria are added or removed.
            AdvancedFilterBuilder.Height = AdvancedFilterBuilder.FilterHeight;
        }

        private void InitSimpleFilterCriteria()
        {
            // With ApplyDefaultFilter off, neither Criteria nor GridCriteria is loaded into the
            // filter.
            if (_blnApplyDefaultFilter == false)
            {
                return;
            }

            // When no Criteria was set, the view's GridCriteria is stored into Criteria. From then
            // on Criteria and the Copy Criteria button return it.
            if (_strCriteria.Length == 0)
            {
                _strCriteria = _viewMetadata.GridCriteria;
            }

            FilterList.SuspendLayout();
            FilterList.ClearValues();

            string strField;
            string strValue;
            string op;

            string[] sa = Criteria.Split(new char[] { ';' });
            foreach (string s in sa)
            {
                op = "=";
                // "!=" is tried before "=" because "Status!=Closed" also contains "=". Parsed as
                // "=" it would give the field "Status!" and the value "Closed".
                if (ParseKey(s, "!=", out strField, out strValue))
                {
                    op = "!=";
                }
                else if (ParseKey(s, "=", out strField, out strValue))
                {
                    op = "=";
                }

                SimpleFilterItem sfi = FilterList.FilterItem(strField);
                if (sfi != null)
                {
                    sfi.Operator = op;
                    sfi.Text = strValue;
                }

            }

            FilterList.ResumeLayout();
            
        }

        private void InitAdvancedFilterCriteria()
        {
            if (_blnApplyDefaultFilter == false)
            {
                return;
            }

            if (_strCriteria.Length == 0)
            {
                _strCriteria = _viewMetadata.GridCriteria;
            }

            AdvancedFilterBuilder.SuspendLayout();
            AdvancedFilterBuilder.ClearCriteria(false);

            string strField;
            string strValue;
            string op;

            string[] sa = Criteria.Split(new char[] { ';' });
            foreach (string s in sa)
            {
                op = "=";
                if (ParseKey(s, "!=", out strField, out strValue))
                {
                    op = "!=";
                }
                else if (ParseKey(s, "=", out strField, out strValue))
                {
                    op = "=";
                }

                SYTAREX.UI.Graphite.FilterBuilderItem fbi = AdvancedFilterBuilder.AddCriteria(strField);
                if (fbi != null)
                {
                    fbi.Operator = op;
                    // Criteria entries are split on ';', so a multi-value entry encodes its own
                    // ';' as "&&" or "||". Here they are turned back, and "Code=A&&B" sets the
                    // value "A;B".
                    fbi.Value = strValue.Replace("&&", ";").Replace("||", ";");//Hack to support multivalue fields that use ; as a delim.
                }
            }

            // A criterion for the secondary key is always appended after the defaults. The Clear
            // handler does the same, so that criterion survives clearing.
            AdvancedFilterBuilder.AddCriteria(_tableMetadata.SecondaryKey);

            AdvancedFilterBuilder.ResumeLayout();

        }

        /// <summary>
        /// Sets the grouped columns.
        /// </summary>
        /// <param name="groupBy">The group by.</param>
        public void SetGroupedColumns(string groupBy)
        {
            lstTable.SetGroupedColumns(groupBy);
        }

        /// <summary>
        /// Parses the string LeftSide*=*RightSide and breaks into its parts.
        /// </summary>
        /// <param name="Source">The source string.</param>
        /// <param name="Delimeter">The delimeter.</param>
        /// <param name="KeyWord">The left side.</param>
        /// <param name="KeyValue">The right side.</param>
        /// <returns></returns>
        public static bool ParseKey(string Source, string Delimeter, out string KeyWord, out string KeyValue)
        {
            // The split is at the first occurrence: "a=b=c" gives the key "a" and the value "b=c".
            // Without the delimiter both outputs are empty strings and the result is false.
            if (Source.Contains(Delimeter))
            {
                int i = Source.IndexOf(Delimeter);
                KeyWord = Source.Substring(0, i);
                KeyValue = Source.Substring(i + Delimeter.Length);
                return true;
            }

            KeyWord = "";
            KeyValue = "";
            return false;
        }

        private void InitList()
        {
            lstTable.SuspendLayout();
            lstTable.Columns.Clear();

            TableGridColumn grdColumn;
            TableGridColumn grdColumnKey = null;
            TableGridColumn grdColumnFirstColumn = null;

            // The image column exists only for a positive width. Its cell values and sort order
            // come from the ColumnImageGetter and ColumnImageComparitor events.
            if (_intImageColumnWidth > 0)
            {
                grdColumn = new TableGridColumn("IMAGE", "", "", _intImageColumnWidth, SYTAREX.UI.SuperList.Alignment.Near);
                grdColumn.IsFixedWidth = true;
                grdColumn.CanDragHeader = false;
                grdColumn.ColumnItemAccessor = this.OnColumnImageGetter;
                grdColumn.Comparitor = this.OnColumnImageComparitor;
                grdColumn.ColumnItemFormattedAccessor = null;
                lstTable.Columns.Add(grdColumn);
            }

            foreach (MetadataField f in _viewMetadata.TableFields())
            {
                //Get the view fields or the base table fields to build the columns
                if (f.TableHidden == false && f.Name != "__Red" && f.Name != "__ForeColor")
                {
                    grdColumn = new TableGridColumn(f.Name, f.Caption, f.GridFormat, 100, SYTAREX.UI.SuperList.Alignment.Near);
                    
                    // Aligning so that format stings like {0:f1} work
                    if (f.DataFieldType == FieldTypes.Currency)
                    {
                        grdColumn.Alignment = SYTAREX.UI.SuperList.Alignment.Far;
                    }

                    if (grdColumnFirstColumn == null)
                    {
                        grdColumnFirstColumn = grdColumn;
                    }

                    // The match is case-insensitive. The secondary-key column gets the default
                    // ascending sort; otherwise the first visible column does.
                    if (string.Compare(_viewMetadata.SecondaryKey, f.Name, true) == 0)
                    {
                        grdColumnKey = grdColumn;
                    }

                    lstTable.Columns.Add(grdColumn);
                }
            }

            if (grdColumnKey != null)
            {
                grdColumnKey.SortOrder = SortOrder.Ascending;
            }
            else  // ensure there is a default sort order
            {
                // When no column matched the key, this line needs at least one visible field,
                // because grdColumnFirstColumn is otherwise null.
                grdColumnFirstColumn.SortOrder = SortOrder.Ascending;
            }

            if (_viewMetadata.GroupBy.Length > 0)
            {
                this.SetGroupedColumns(_viewMetadata.GroupBy);
            }


            lstTable.ResumeLayout();
            lstTable.SizeColumnsToFit();
        }

        private object OnColumnImageGetter(object rowObject)
        {
            if (rowObject is DataRowView && ColumnImageGetter != null)
            {
                return ColumnImageGetter((DataRowView)rowObject);
            }
            return null;
        }

        private int OnColumnImageComparitor(object rowX, object rowY)
        {
            if (rowX is DataRowView && rowY is DataRowView && ColumnImageComparitor != null)
            {
                return ColumnImageComparitor((DataRowView)rowX, (DataRowView)rowY);
            }
            // With no comparer subscribed, every pair compares equal, so sorting on the image
            // column leaves the order to the list.
            return 0;
        }

        private string[] FilterList_GetListItems(string FieldName)
        {
            if (GetListItems != null)
            {
                return GetListItems(FieldName);
            }
            return null;
        }

        private void AdvancedFilterBuilder_FilterItemCountChanged(object Sender)
        {
            
            AdvancedFilterBuilder.Height = AdvancedFilterBuilder.FilterHeight;
        }


        private void AdvancedFilterBuilder_EnterPressed(object Sender)
        {
            // The handler ignores its EventArgs, so passing null is enough.
            cmdFilterRefresh_Click(Sender, null);
        }

        private void mnuReportCurrentTableHTML_Click(object sender, EventArgs e)
        {
            if (OpenReport != null)
            {
                try
                {
                    // The grid's own filter: the simple or advanced filter, the internal filter and
                    // the parent link.
                    string strWhere = Where;

                    System.Text.StringBuilder strExtraFields = new StringBuilder();
                    foreach (MetadataField f in _viewMetadata.TableFields())
                    {
                        // Each column is aliased to its caption in double quotes, so the report
                        // table shows captions as headers. UUID is not selected here.
                        strExtraFields.Append(string.Format(", {0} as \"{1}\"", f.Name, f.Caption));
                    }

                    // Substring(2) drops the leading ", " of the first field. This needs at least
                    // one table field, or Substring throws.
                    string strSQL = string.Format("select {0} \r\nfrom {1}", strExtraFields.ToString().Substring(2), this._viewMetadata.Name);

                    if (strWhere.Length > 3)
                    {
                        strSQL = string.Format("{0} \r\nwhere {1}", strSQL, strWhere);
                    }

                    this.txtSQL.Text = strSQL;

                    DataTable dt = this.Metadata.Engine.OpenQuery(strSQL);
                    OpenReport(dt, _tableMetadata.Caption);

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "TableGrid.Report", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void cmdFilterCopy_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            if (this.FilterMode == FilterModes.Simple)
            {
                Clipboard.SetText(FilterList.Xml);
            }
            else
            {
                Clipboard.SetText(AdvancedFilterBuilder.XML);
            }
        }

        private void cmdFilterPaste_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.FilterMode == FilterModes.Simple)
                {
                    FilterList.Xml = Clipboard.GetText();
                }
                else
                {
                    AdvancedFilterBuilder.XML = Clipboard.GetText();
                }
            }
            catch
            {
            }
        }
        private void cmdCopyCriteria_Click(object sender, EventArgs e)
        {
            if (Criteria.Length > 0)
            {
                Clipboard.Clear();
                Clipboard.SetText(Criteria);
            }
        }

        private void cmdFilterRefresh_Click(object sender, EventArgs e)
        {
            Requery();
        }

        private void lstTable_DoubleClick(object sender, EventArgs e)
        {
            OnOpenRecord(SelectedUUID);
        }

        protected virtual void OnOpenRecord(string UUID)
        {

            StatusMessage("Opening Record...");

            if (OpenRecord != null)
            {
                OpenRecord(SelectedUUID);
            }

            if (DoubleClickRecord != null)
            {
                DoubleClickRecord(this.SelectedRecord);
            }

            StatusMessage();
        }

        private void Filter_EnterPressed()
        {
            Requery();
        }

        private void cmdFilterClear_Click(object sender, EventArgs e)
        {
            if (this.FilterMode == FilterModes.Simple)
            {
                FilterList.ClearValues();
            }
            else if (this.FilterMode == FilterModes.Advanced)
            {
                AdvancedFilterBuilder.ClearCriteria(false);
                AdvancedFilterBuilder.AddCriteria(_tableMetadata.SecondaryKey);
            }
        }

        private void cmdRecordAdd_Click(object sender, EventArgs e)
        {
            AddNewRecord("");
        }
        private void cmdCustomAddRecord(object sender, EventArgs e)
        {
            if (sender is ToolStripItem)
            {
                // The clicked menu item's Text is what AddNewRecord receives, so item captions act
                // as the custom add key.
                AddNewRecord(((ToolStripItem)sender).Text);
            }
        }


        private void cmdRecordClone_Click(object sender, EventArgs e)
        {
            CloneRecord();
        }

        private void cmdAdminCopyUUID_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            if (this.SelectedUUID != null) Clipboard.SetText(this.SelectedUUID);
        }

        private void cmdAdminShowDebug_Click(object sender, EventArgs e)
        {
            txtSQL.Visible = !txtSQL.Visible;
            lstTable.BringToFront();
            
        }
        private void cmdAdmin_DropDownOpening(object sender, EventArgs e)
        {
            cmdAdminShowDebug.Checked = txtSQL.Visible;
        }

        private void lstTable_MouseClickedRow(object sender, SYTAREX.UI.SuperList.SuperListView.RowEventArgs rowEventArgs)
        {
            if (ClickRecord != null)
            {
                this.ClickRecord(this.SelectedRecord);
            }

            UpdateToolbarState();
        }

        private void cmdReportList_Click(object sender, EventArgs e)
        {
            string strWhere = "";

            frmPrintPreview f = new frmPrintPreview();

            string strSQL;

            strSQL = SQL;

            // Removes the leading UUID column, so the printed list shows only view fields. With no
            // table fields the SQL has no "UUID," and is left as it is.
            strSQL = strSQL.Replace("UUID,", "");

            txtSQL.Text = strSQL + strWhere;

            DataTable dt = null;

            try
            {
                dt = Metadata.Engine.OpenQuery(strSQL + strWhere);
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                if (ex.Number == 306)
                {
                    txtSQL.Text = strSQL;
                    dt = Metadata.Engine.OpenQuery(strSQL);
                }
                else
                {
                    throw;
                }
            }

            f.HTML.HTMLStart(_tableMetadata.Plural);

            f.HTML.AddTable(dt, "", "");

            f.HTML.Render();

            f.ShowDialog();

        }
        
        protected virtual void cmdRecordDelete_Click(object sender, EventArgs e)
        {
            if (SelectedRecords == null) return;
            if (SelectedRecords.Length == 0) return;

            if (SelectedRecords.Length == 1)
            {
                if (DeleteMessageBox.ShowDialog(string.Format("Are you sure you want to permenantly delete this {0} record and all related records?", _tableMetadata.Singular), string.Format("Delete {0} record", _tableMetadata.Singular)) != DialogResult.OK)
                {
                    return;
                }
            }
            else
            {
                if (DeleteMessageBox.ShowDialog(string.Format("Are you sure you want to permenantly delete these {0} records and all related records?", _tableMetadata.Singular), string.Format("Delete {0} records", _tableMetadata.Singular)) != DialogResult.OK)
                {
                    return;
                }
                
            }

            try
            {
                string tbl, uuid;

                // Deletes run one by one. A failure stops the loop and shows the message, and rows
                // deleted before it stay deleted.
                foreach(DataRowView dr in SelectedRecords )
                {
                    tbl = _tableMetadata.Name;
                    // A TableName column in the row overrides the physical table per row. This
                    // lets a view that spans several tables delete from the right one.
                    if (dr.DataView.Table.Columns.Contains("TableName"))
                    {
                    tbl = dr["TableName"].ToString();
                    }
                    uuid = dr["UUID"].ToString();

                    // Note that this is the PHYSICAL table name that is required for the delete.
                    _Metadata.Engine.DeleteRecord(tbl, uuid);

                    // Subscribers get the TableName property, which may be a view name, not the
                    // physical table used for the delete.
                    if (RecordDeleted != null) RecordDeleted(_strTableName, uuid);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Delete Record", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


            foreach (object o in lstTable.SelectedItems)
            {
                lstTable.Items.Remove(o);
            }
            

            // The grid is requeried whether or not every delete succeeded, so it shows what is
            // left in the database.
            this.Requery();
        }

        private void cmdAdminShowAdvancedFilter_Click(object sender, EventArgs e)
        {
            // The builder is rebuilt before the mode switch, because the FilterMode setter only
            // changes visibility.
            InitFilterBuilder();
            this.FilterMode = FilterModes.Advanced;
        }

        private void cmdAdminShowSimpleFilter_Click(object sender, EventArgs e)
        {
            FilterList.InitSimpleFilter(_Metadata, _viewMetadata, _tableMetadata);
            this.FilterMode = FilterModes.Simple;
            UpdateToolbarState();
        }


        private void lstTable_NonSectionDragOver(object sender, DragEventArgs e)
        {
            if (NonSectionDragOver != null)
            {
                NonSectionDragOver(this, e);
            }
        }

        private void lstTable_NonSectionDragDrop(object sender, DragEventArgs e)
        {
            if (NonSectionDragDrop != null)
            {
                NonSectionDragDrop(this, e);
            }
        }

        private void lstTable_NonSectionDragEnter(object sender, DragEventArgs e)
        {
            if (NonSectionDragEnter != null)
            {
                NonSectionDragEnter(this, e);
            }
        }
    }
}
