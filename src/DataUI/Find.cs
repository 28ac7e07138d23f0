/*
 * Find is a record picker built around a TableGrid. The constructor adds Add, OK, Cancel and Close
 * buttons to the grid's command bar. Init looks up the table metadata and points the grid at that
 * table with an internal filter. The ShowOkCancel, ShowClose and ShowAdd flags control button
 * visibility through UpdateToolbarState. Grid clicks, opens, OK and UpdateDelegateHandler store
 * the chosen row in _drResult and raise a parameterless event, while Cancel and Close clear it.
 * Init must run before UpdateDelegateHandler, because that method relies on _Metadata and MD.
 */
using System;
using System.Data;
using System.Windows.Forms;

using SYTAREX.Data;
using SYTAREX.Data.Properties;

namespace SYTAREX.DataUI
{
    public partial class Find : UserControl
    {
        /// <summary>
        /// The events carry no arguments, so handlers read Result, SelectedUUID or MultiSelection
        /// on this control to learn what was picked.
        /// </summary>
        public event BasicEventHandler OKPressed;
        public event BasicEventHandler CancelPressed;
        public event BasicEventHandler ClosePressed;
        public event BasicEventHandler RecordDoubleClicked;
        public event BasicEventHandler RecordClicked;
        
        protected MetadataCache _Metadata = null;
        bool _blnShowOKCancel = true;
        bool _blnShowAdd = false;
        bool _blnShowClose = false;
        /// <summary>
        /// OK, click and open handlers set this field; Init, Cancel and Close reset it to null.
        /// </summary>
        protected DataRowView _drResult;
        string _strCaption = "";

        private ToolStripButton cmdAdd;
        private ToolStripButton cmdCancel;
        private ToolStripButton cmdClose;
        private ToolStripButton cmdOK;
        private ToolStripSeparator sepAdd;

        /// <summary>
        /// Init sets this field, so it stays null until then and also stays null when the table
        /// name is unknown.
        /// </summary>
        private MetadataTable MD;


        
        
        
        
        
        public Find()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            InitializeComponent();

            // This relabels the grid's filter refresh button so that it reads as a search action.
            RecordTable.cmdFilterRefresh.Text = "Find";

            // The buttons are created in code rather than in the designer, so all four button
            // fields and the separator exist before UpdateToolbarState reads them below.
            cmdAdd = this.RecordTable.AddCommandButton("Add ...", Resources.RecordAdd,
                ToolStripItemDisplayStyle.ImageAndText, new EventHandler(cmdAdd_Clicked));
            sepAdd = this.RecordTable.AddCommandButtonSeperator();
            cmdOK = this.RecordTable.AddCommandButton("OK", Resources.ButtonOK,
                ToolStripItemDisplayStyle.ImageAndText, new EventHandler(cmdOK_Clicked));
            cmdCancel = this.RecordTable.AddCommandButton("Cancel", Resources.ButtonCancel,
                ToolStripItemDisplayStyle.ImageAndText, new EventHandler(cmdCancel_Clicked));
            cmdClose = this.RecordTable.AddCommandButton("Close", Resources.FileClose,
                ToolStripItemDisplayStyle.ImageAndText, new EventHandler(cmdClose_Clicked));
            cmdClose.Alignment = ToolStripItemAlignment.Right;

            UpdateToolbarState();

            cmdAdd.Visible = false;
        }



        /// <summary>
        /// Return the associated metadata table
        /// </summary>
        public MetadataTable TableMetadata
        {
            get { return MD; }
        }

        /// <summary>
        /// Return the currently selected record
        /// </summary>
        public DataRowView Result
        {
            get { return _drResult; }
        }

        public string Criteria
        {
            get { return RecordTable.Criteria; }
            set { RecordTable.Criteria = value; }
        }

        public bool MultiSelect
        {
            get   { return RecordTable.MultiSelect; }
            set   { RecordTable.MultiSelect = value; }
        }
         
        public object MultiSelection
        {
            get   { return RecordTable.MultiSelection; }
        }

        public int SelectionCount
        {
            get   { return RecordTable.SelectionCount; }
        }

        public bool ShowStatusBar
        {
            get { return RecordTable.ShowStatusBar; }
            set { RecordTable.ShowStatusBar = value; }
        }

        public bool ShowFilters
        {
            get { return RecordTable.ShowFilters; }
            set { RecordTable.ShowFilters = value; }
        }

        public bool ShowOkCancel
        {
            get { return _blnShowOKCancel; }
            // Assigning this property applies the new visibility at once.
            set { _blnShowOKCancel = value; UpdateToolbarState(); }
        }

        public bool ShowClose
        {
            get { return _blnShowClose; }
            set { _blnShowClose = value; UpdateToolbarState(); }
        }

        public string Caption
        {
            get { return _strCaption; }
            set { _strCaption = value; RecordTable.Caption = _strCaption; }
        }

        public string SelectedUUID
        {
            get { return RecordTable.SelectedUUID; }
        }

        public bool ShowAdd
        {
            get { return _blnShowAdd; }
            // Unlike ShowOkCancel and ShowClose, this setter does not refresh the toolbar. The new
            // value only shows after the next Init, or after ShowOkCancel or ShowClose is
            // assigned.
            set { _blnShowAdd = value; }
        }
        





        /// <summary>
        /// Handle the Close (X) button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdClose_Clicked(object sender, EventArgs e)
        {
            // Clearing the result tells ClosePressed handlers that nothing was chosen.
            _drResult = null;
            if (ClosePressed != null)
                ClosePressed();
        }

        /// <summary>
        /// Handle the Add... button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void cmdAdd_Clicked(object sender, EventArgs e){}

        /// <summary>
        /// Init calls this hook just before UpdateToolbarState. The base version resets the flag,
        /// so a ShowAdd of true set before Init is dropped unless a subclass override keeps it.
        /// </summary>
        protected virtual void DoInitCustomAdd() 
        {
            _blnShowAdd = false;
        }

        /// <summary>
        /// Handle the Cancel (X) button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdCancel_Clicked(object sender, EventArgs e)
        {
            _drResult = null;
            if (CancelPressed != null)
                CancelPressed();
        }

        
        /// <summary>
        /// Handle the OK (check) button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdOK_Clicked(object sender, EventArgs e)
        {
            // The first selected row becomes Result. In multi-select mode with at least one row
            // selected, OK fires and callers may read MultiSelection; otherwise with no selection
            // the click does nothing.
            _drResult = RecordTable.SelectedRecord;
            if (RecordTable.MultiSelect == true && RecordTable.SelectionCount > 0)
            {
                if (OKPressed != null)
                    OKPressed();
            }
            else
            {
                if (_drResult == null)
                    return;
                
                if (OKPressed != null)
                    OKPressed();
            }
        }

        /// <summary>
        /// Setup finder for view
        /// </summary>
        public void Init(SYTAREX.Data.MetadataCache Metadata, string TableName, string Filter = "")
        {
            _drResult = null;
            _Metadata = Metadata;

            // If no metadata table matches the name, Init returns here. The result and metadata
            // have already been reset, but the grid and toolbar keep their previous setup.
            MD = _Metadata.Table(TableName);

            if (MD == null)
                return;

            // The Add caption follows the table's singular name, so a Singular of "Customer" gives
            // "Add Customer".
            cmdAdd.Text = "Add " + MD.Singular;

            DoInitCustomAdd();

            RecordTable.TableName = TableName;
            // Filter defaults to an empty string, so a call without a filter replaces any internal
            // filter left by an earlier Init.
            RecordTable.InternalFilter = Filter;
            RecordTable.Init(Metadata);

            UpdateToolbarState();
        }


        /// <summary>
        /// Each flag maps straight to visibility: Add and its separator show together, OK and
        /// Cancel show together, and Close stands alone.
        /// </summary>
        private void UpdateToolbarState()
        {
            cmdAdd.Visible = _blnShowAdd;
            sepAdd.Visible = _blnShowAdd;
            cmdOK.Visible = _blnShowOKCancel;
            cmdCancel.Visible = _blnShowOKCancel;
            cmdClose.Visible = _blnShowClose;
        }

        /// <summary>
        /// Capture explicit record openings
        /// </summary>
        /// <param name="UUID"></param>
        private void RecordTable_OpenRecord(string UUID)
        {
            // The UUID argument is not used. The result comes from the grid's current selection,
            // and no event fires when nothing is selected.
            _drResult = RecordTable.SelectedRecord;
            if (_drResult == null)
                return;

            if (RecordDoubleClicked != null)
                RecordDoubleClicked();
        }

        /// <summary>
        /// Call the OK handler programmitcally for tables with double click as phantom
        /// </summary>
        /// <param name="UUID"></param>
        public void UpdateDelegateHandler(string UUID)
        {
            // The record is loaded by UUID through the engine using MD.Name. Its DataRowView is
            // then taken from the table's DefaultView at the same position the row has in Rows.
            DataRow dr = _Metadata.Engine.OpenRecord(MD.Name, UUID);

            _drResult = dr.Table.DefaultView[dr.Table.Rows.IndexOf(dr)];
            if (_drResult == null)
                return;

            if (OKPressed != null)
                OKPressed();
        }



        /// <summary>
        /// Single click selection
        /// </summary>
        /// <param name="dr"></param>
        private void RecordTable_ClickRecord(DataRowView dr)
        {
            // A single click raises RecordClicked only when the grid reports a selected record.
            _drResult = RecordTable.SelectedRecord;
            if (_drResult == null)
                return;

            if (RecordClicked != null)
                RecordClicked();
        }

    }
}
