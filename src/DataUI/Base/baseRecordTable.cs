/*
 * Wraps a docked TableGrid that lists records and routes the grid's requests to open an existing
 * or a new record. Init and ForceInit run the DoAddCustomAddItems hook for derived classes, then
 * initialize the grid from either a MetadataCache or a DataBinder, and set _blnInitialized so that
 * later Init calls return early. When the grid raises OpenRecord or OpenNewRecord, the control
 * forwards the request through its own OpenRecordUUID or OpenRecordRow event if that event has a
 * subscriber. Otherwise it shows a form made by the overridable RecordDetailForm factory; for
 * existing records it first reuses a detail window already open for that UUID. The Binder
 * Relationship members let the control take part in a DataBinder, and Select there initializes the
 * grid from the binder.
 */
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.Data;
using System.Data;
using SYTAREX.Services;
using SYTAREX.UI.Plastic;

namespace SYTAREX.DataUI.Base
{
    /// <summary>
    /// Base user control that lists records in a grid and opens their detail forms
    /// </summary>
    public class baseRecordTable : UserControl, IDataBinderRelatedRecords
    {
        public baseRecordDetailForm RecordForm;
        /// <summary>
        /// Set by both ForceInit overloads; once it is true, both Init overloads return without
        /// doing anything.
        /// </summary>
        protected bool _blnInitialized = false; 

        private System.ComponentModel.IContainer components = null;
        protected TableGrid RecordTable;

        public baseRecordTable()
        {
            InitializeComponent();
        }
        public event OpenRecordUUIDHandler OpenRecordUUID;
        public event OpenRecordRowHandler OpenRecordRow;

        public virtual void Init(MetadataCache Metadata)
        {
            if (_blnInitialized) return;

            ForceInit(Metadata);
        }
        /// <summary>
        /// Returns without effect once initialized, the same guard Init applies. Custom items are
        /// added before the grid is initialized from the metadata.
        /// </summary>
        public void ForceInit(MetadataCache Metadata)
        {
            if (_blnInitialized) return;

            DoAddCustomAddItems();
            RecordTable.Init(Metadata);
            _blnInitialized = true;
        }

        public void Init(DataBinder Binder)
        {
            if (_blnInitialized == true) return;

            ForceInit(Binder);
        }
        /// <summary>
        /// This overload does not return early when already initialized. Each call resets the
        /// parent key and reinitializes the grid, but DoAddCustomAddItems runs only on the first
        /// call, so custom items are not added twice.
        /// </summary>
        public virtual void ForceInit(DataBinder Binder)
        {
             // The parent key is set before RecordTable.Init so that the grid's initialization
             // from the binder already sees the binder's UUID.
             RecordTable.ParentKeyValue = Binder.UUID;
             if (!_blnInitialized) DoAddCustomAddItems();
             RecordTable.Init(Binder);
             _blnInitialized = true;
             // This hook is called only on the binder path, after every ForceInit(DataBinder).
             this.OnAfterInit();

        }
        protected virtual void OnAfterInit()
        {
        }

        /// <summary>
        /// A subscribed OpenRecordUUID handler takes over completely; it receives the grid's table
        /// name, the UUID, Edit mode and the grid's update handler. Otherwise an open window for
        /// the UUID is brought forward, and failing that a new form from the factory is shown.
        /// </summary>
        private void RecordTable_OpenRecord(string UUID)
        {
            if (OpenRecordUUID!=null)
            {
                this.OpenRecordUUID(this.RecordTable.TableName, UUID, RecordEditModes.Edit, this.RecordTable.UpdateDelegateHandler);
                return;
            }
            baseRecordDetailForm frmExisting = Helpers.DetailWindowOpen(UUID);
            if (frmExisting != null)
            {
                frmExisting.BringToFront();
                frmExisting.Focus();
                return;
            }

            baseRecordDetailForm recordform = this.RecordDetailForm();
            if (recordform != null)
            {
                recordform.Mode = RecordEditModes.Edit;
                recordform.UpdateDelegate += this.RecordTable.UpdateDelegateHandler;
                // If Select reports failure, the form is left unshown.
                if (!recordform.Select(RecordTable.Metadata, UUID)) return;
                // The owner is the last entry in Application.OpenForms.
                recordform.Show(Application.OpenForms[Application.OpenForms.Count-1]);
            }
        }

        private void RecordTable_OpenNewRecord(DataRow dr)
        {
            // The new row is passed on in Add mode, as the local path below opens it.
            if (OpenRecordRow != null)
            {
                this.OpenRecordRow(this.RecordTable.TableName, dr, RecordEditModes.Add, this.RecordTable.UpdateDelegateHandler);
                return;
            }
            // No search for an already open window happens here; a fresh form is shown whenever
            // the factory returns one.
            baseRecordDetailForm recordForm = RecordDetailForm();
            if (recordForm != null)
            {
                recordForm.Mode = RecordEditModes.Add;
                recordForm.UpdateDelegate += this.RecordTable.UpdateDelegateHandler;
                recordForm.Select(RecordTable.Metadata, dr);
                recordForm.Show(Application.OpenForms[Application.OpenForms.Count-1]);
                return;
            }
        }
        /// <summary>
        ///  Derived classes can overridride this to add items to the menu
        /// </summary>
        protected virtual void DoAddCustomAddItems()
        {
        }
        /// <summary>
        /// Returns null by default. With no override and no event subscribers, opening a record
        /// therefore does nothing.
        /// </summary>
        protected virtual baseRecordDetailForm RecordDetailForm()
        {
            return null;
        }



        #region Binder Relationship
        /// <summary>
        /// Because Init(DataBinder) checks the flag, only the first Select loads the grid from the
        /// binder.
        /// </summary>
        public virtual void Select(DataBinder Binder)
        {
            this.Init(Binder);
        }
        public virtual void IsValid(DataBinderIsValidArgs e)
        {
        }
        public void LazySelect(DataBinderLazySelectArgs e)
        {
        }
        public void IsDirty(DataBinderIsDirtyArgs e)
        {
        }
        /// <summary>
        /// Always reports success; nothing is saved through the binder here.
        /// </summary>
        public virtual bool Update(DataBinder Binder, IDbTransaction Transaction)
        {
            return true;
        }
        #endregion Binder Relationship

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
            this.RecordTable = new TableGrid();
            this.SuspendLayout();
            // 
            // RecordTable
            // 
            this.RecordTable.AllowAutoFetch = true;
            this.RecordTable.Caption = "";
            this.RecordTable.Criteria = "";
            this.RecordTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RecordTable.InternalFilter = "";
            this.RecordTable.Location = new System.Drawing.Point(0, 0);
            this.RecordTable.MultiSelect = false;
            this.RecordTable.Name = "RecordTable";
            this.RecordTable.ShowActionButtons = true;
            this.RecordTable.ShowFilters = true;
            this.RecordTable.ShowRecordButtons = true;
            this.RecordTable.ShowStatusBar = true;
            this.RecordTable.ShowToolbar = true;
            this.RecordTable.Size = new System.Drawing.Size(754, 617);
            this.RecordTable.TabIndex = 1;
            this.RecordTable.TableName = "";
            this.RecordTable.Tag = " ";
            this.RecordTable.ToolbarStyle = SYTAREX.UI.Plastic.OfficeRendererStyles.Colorful;
            this.RecordTable.OpenRecord += new TableGrid.OpenRecordHandler(this.RecordTable_OpenRecord);
            this.RecordTable.OpenNewRecord += new TableGrid.OpenNewRecordHandler(this.RecordTable_OpenNewRecord);
            // 
            // baseRecordTable
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.RecordTable);
            this.Name = "baseRecordTable";
            this.Size = new System.Drawing.Size(754, 617);
            this.ResumeLayout(false);
        }
    }
}
