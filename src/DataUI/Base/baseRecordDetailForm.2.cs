using System;
using System.Windows.Forms;
using SYTAREX.Data;
using System.Data;

namespace SYTAREX.DataUI.Base
{
    /// <summary>
    /// Object is the foundation for strong-typed record forms.  You would start
    /// with this object to make it look nice, and then derive the strongly-typed
    /// intelliense version from this object so that the internals remain the same
    /// between the two object.  The object is responsible for the core behaviors
    /// of a data object, and the inherited object customizes the appearance.
    /// </summary>
    public partial class baseRecordDetailForm : Form
    {
        public event UpdateNotificationHandler UpdateDelegate;
        public event BeforeUpdatingEventHandel BeforeUpdatingEvent;

        public baseRecordDetailForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each Select overload hands BeforeUpdatingEvent to a binder and then runs Init, so Mode
        /// and UpdateDelegate must be set before calling it.
        /// </summary>
        public void Select(MetadataCache metadata, string UUID)
        {
            _binder = new DataBinder(metadata, UUID);
            // The subscribers current at this moment are copied to the binder; handlers added to
            // BeforeUpdatingEvent later never reach it.
            if (_binder != null) _binder.BeforeUpdatingEvent += BeforeUpdatingEvent;
            Init();
        }
        public void Select(MetadataCache metadata, DataRow dr)
        {
            _binder = new DataBinder(metadata, dr);
            if (_binder != null) _binder.BeforeUpdatingEvent += BeforeUpdatingEvent;
            Init();
        }
        public void Select(DataBinder binder)
        {
            _binder = binder;
            if (_binder != null) _binder.BeforeUpdatingEvent += BeforeUpdatingEvent;
            Init();
        }
        /// <summary>
        /// Edit mode loads the existing row and titles the form from its second column; any other
        /// mode starts a new row for the binder's table.
        /// </summary>
        protected virtual void Init()
        {
            _binder.UpdateNotificationDelegate = UpdateDelegate;
            Validator.DataBinder = _binder;
            if (Mode == RecordEditModes.Edit)
            {
                // The caption is column 1 of the row; a non-string value there leaves the title
                // empty.
                this.Text = _binder.Row[1] as string;
                _binder.Select();
            }
            else
            {
                this.Text = "Add new - " + _binder.TableSchema.DisplayName;
                DataRow dr = _binder.Metadata.Engine.NewDataRow(_binder.TableName);
                _binder.Select(dr);
            }
        }
    }
}
