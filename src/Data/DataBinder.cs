/*
 * Binds WinForms controls to the columns of one database table row, acting as a designer extender
 * that adds DataField and DataLabel properties to any control. SetDataField and SetDataLabel fill
 * a map from control to DataFieldInfo. Init loads the table's metadata and prepares those controls
 * with tooltips, bold labels for required fields, default values and pick lists. Select opens a
 * row through the engine, copies its column values into the controls, then walks the parent
 * control tree so related-record controls can load. Update copies the controls back into the row
 * and writes the row and its related records in one transaction, raising events at each stage.
 * TableName must be set before Init, and Init must run before Select or Update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using SYTAREX.Services;
using SYTAREX.UI.Popups;

namespace SYTAREX.Data {

    /// <summary>
    /// Together with CanExtend and the Get/Set method pairs below, these attributes make the
    /// designer offer DataLabel and DataField on each control of the form.
    /// </summary>
    [ProvideProperty("DataLabel", typeof(Control))]
    [ProvideProperty("DataField", typeof(Control))]
    public class DataBinder : System.ComponentModel.Component, IExtenderProvider {

        #region "Event Definitions"

        /// <summary>
        /// Raised once per changed column during Update, after the row and related controls are
        /// written but before the transaction commits.
        /// </summary>
        public event FieldChangedHandler FieldChanged;

        /// <summary>
        /// Raised by AddNew before the new row is created.
        /// </summary>
        public event SimpleEventHandler BeforeAdd;

        /// <summary>
        /// Raised by AddNew after InitializeNewRow handlers have run.
        /// </summary>
        public event SimpleEventHandler AfterAdd;

        /// <summary>
        /// Raised by Update after controls are copied into the row and the changed columns are
        /// collected, before the transaction begins.
        /// </summary>
        public event SimpleEventHandler BeforeUpdate;

        /// <summary>
        /// Raised inside the transaction before the row is written; a handler that sets Cancel
        /// makes Update roll back and return false.
        /// </summary>
        public event UpdatingEventHandler Updating;

        public event SimpleEventHandler AfterUpdate;

        /// <summary>
        /// Raised before the engine deletes; if the engine throws, AfterDelete is not raised.
        /// </summary>
        public event SimpleEventHandler BeforeDelete;

        public event SimpleEventHandler AfterDelete;

        /// <summary>
        /// Raised with the same args object as Updating, after FieldChanged, still inside the
        /// transaction that is about to be committed.
        /// </summary>
        public event UpdatingEventHandler UpdateRelatedRecords;

        /// <summary>
        /// Raised at the end of either Init overload, once metadata and controls are prepared.
        /// </summary>
        public event SimpleEventHandler AfterInit;

        /// <summary>
        /// Raised after controls are loaded and related controls selected; Select(string) does not
        /// raise it when the engine returns no row.
        /// </summary>
        public event SimpleEventHandler AfterSelect;

        /// <summary>
        /// Raised as the last step of CopyControlsToRecord, so handlers see the row after every
        /// bound column has been set.
        /// </summary>
        public event DoCopyControlsToRecordDelegate DoCopyControlsToRecord;

        /// <summary>
        /// Raised before any control receives a value from the row.
        /// </summary>
        public event BeforeCopyRecordToControlsDelegate BeforeCopyRecordToControls;

        /// <summary>
        /// Raised by AddNew; the row is passed by ref, so a handler may replace the row that AddNew
        /// returns.
        /// </summary>
        public event InitializeNewRowHandler InitializeNewRow;

        /// <summary>
        /// DoValidate invokes each handler separately; a non-empty Message from a handler counts as
        /// one validation error.
        /// </summary>
        public event RecordValidationHandler ValidateRecord;

        #endregion

        #region "Accessor Delegate Definitions"

        public delegate void FieldChangedHandler(FieldChangedEventArgs e);

        public delegate void UpdatingEventHandler(DataBinder sender, UpdatingEventArgs e);

        public delegate void DoCopyControlsToRecordDelegate(System.Data.DataRow Record);

        public delegate void BeforeCopyRecordToControlsDelegate(System.Data.DataRow Record);

        /// <summary>
        /// The ref parameter lets a handler hand back a different row in place of the one created.
        /// </summary>
        public delegate void InitializeNewRowHandler(ref DataRow NewRow);

        public delegate void RecordValidationHandler(ValidationEventArgs e);

        #endregion

        #region "Event Argument Definitions"

        /// <summary>
        /// Carries one column's Original and Current row values, built by Update when their text
        /// forms differ.
        /// </summary>
        public class FieldChangedEventArgs {

            public string FieldName;

            public object NewValue;

            public object OldValue;

            #region " constructor "

            public FieldChangedEventArgs(string FieldName, object OldValue, object NewValue) {
                this.FieldName = FieldName;
                this.OldValue = OldValue;
                this.NewValue = NewValue;
            }

            #endregion

            #region " properties "

            /// <summary>
            /// Text form of OldValue through SafeDataCaster, with an empty string as the given
            /// fallback.
            /// </summary>
            public string OldString {

                get {
                    return SafeDataCaster.ToString(OldValue, "");
                }
            }

            /// <summary>
            /// Text form of NewValue, with the same fallback as OldString.
            /// </summary>
            public string NewString {

                get {
                    return SafeDataCaster.ToString(NewValue, "");
                }
            }

            #endregion

        }

        /// <summary>
        /// One instance is shared by Updating and UpdateRelatedRecords within a single Update;
        /// Transaction is the one the row is written under, so work done with it commits or rolls
        /// back together with the row.
        /// </summary>
        public class UpdatingEventArgs {

            public bool Cancel;

            public System.Data.IDbTransaction Transaction;

            #region " constructor "

            public UpdatingEventArgs(System.Data.IDbTransaction Transaction) {
                this.Transaction = Transaction;
            }

            #endregion

        }

        /// <summary>
        /// DoValidate resets Message to an empty string before each handler runs, so handlers never
        /// see each other's text.
        /// </summary>
        public class ValidationEventArgs {

            public string Message = "";

            #region " constructor "

            public ValidationEventArgs() {
            }

            #endregion

        }

        #endregion


        #region " instance data "

        /// <summary>
        /// Maps each extended control to its field name and label; an entry is created by whichever
        /// of SetDataField or SetDataLabel is called first for that control.
        /// </summary>
        protected readonly Dictionary<Control, DataFieldInfo> _controls;

        /// <summary>
        /// Set by Init; Update returns false while it is null.
        /// </summary>
        protected AdvancedDataEngine _Engine;

        protected MetadataCache _Metadata;

        private SuperTooltip _TipProvider;

        /// <summary>
        /// When true, Select asks the engine only for bound, nested, additional and caption columns
        /// instead of the whole row.
        /// </summary>
        private bool _blnSelectBoundColumnsOnly = true;

        /// <summary>
        /// When true, Update recomputes the caption through the metadata cache before writing the
        /// row.
        /// </summary>
        private bool _blnUpdateCaptionField;

        /// <summary>
        /// Backing store of Record; the row that Select loads and Update writes.
        /// </summary>
        protected System.Data.DataRow _drRecord;

        /// <summary>
        /// Extra column names for Select; entries are trimmed and blank names are skipped.
        /// </summary>
        protected System.Collections.Generic.List<string> _lstNestedFields = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Comma-separated column names split as written, without trimming, so "A, B" yields " B".
        /// </summary>
        protected string _strAdditionalSelectFields = "";

        protected string _strTableName;

        /// <summary>
        /// Key of the current record; set by Select and used by DeleteRecord() and by the event log
        /// comment in Update.
        /// </summary>
        protected string _strUUID;

        protected MetadataTable _tableTableMetadata;

        /// <summary>
        /// Root of the control tree searched for related-record controls during Select, Update and
        /// Changes; when null, those searches are skipped.
        /// </summary>
        private ContainerControl _parentControl;

        private System.ComponentModel.IContainer components;

        #endregion


        #region " logging "

        private string _strLogFieldsChanged = "";

        /// <summary>
        /// When a bound column's name matches this case-insensitively, copying values in either
        /// direction breaks into an attached debugger.
        /// </summary>
        private string _strDebugField = "";

        /// <summary>
        /// Keys are the columns whose metadata has LogEdits; each value holds the last display text
        /// copied from its control, or an empty string when the column did not change, and only
        /// non-empty values reach the event log comment.
        /// </summary>
        private Dictionary<string, string> _dictLogEditFields = new Dictionary<string, string>();

        #endregion


        #region " constructors "

        /// <summary>
        /// The map is created here so the extender's Get/Set methods work as soon as the designer
        /// calls them.
        /// </summary>
        public DataBinder() {
            _controls = new System.Collections.Generic.Dictionary<System.Windows.Forms.Control, DataFieldInfo>();

            //This call is required by the Windows.Forms Component Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Adding to the container ties this component's disposal to the container that holds it.
        /// </summary>
        public DataBinder(IContainer container) : this() {

            // Required for Windows.Forms Class Composition Designer support
            container.Add(this);
        }

        #endregion


        #region " Component Designer generated code "

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Builds a fresh MetadataCache over the given engine, then loads the table metadata and
        /// prepares the bound controls.
        /// </summary>
        public void Init(AdvancedDataEngine Engine) {

            if (_strTableName.Length == 0) {
                throw (new Exception("TableName not set on DataBinder"));
            }

            _Engine = Engine;
            _Metadata = new MetadataCache(_Engine);

            // Table metadata must be loaded before InitializeControls, which returns early when it
            // is null.
            _tableTableMetadata = _Metadata.Table(_strTableName);
            InitializeControls();
            
            if (AfterInit != null) {
                AfterInit(this);
            }
        }
        /// <summary>
        /// Reuses the given cache and its engine, so metadata already loaded there is shared with
        /// this binder.
        /// </summary>
        public void Init(MetadataCache Metadata) {

            if (_strTableName.Length == 0) {
                throw (new Exception("TableName not set on DataBinder"));
            }

            _Engine = Metadata.Engine;
            _Metadata = Metadata;

            _tableTableMetadata = Metadata.Table(_strTableName);
            InitializeControls();
            
            if (AfterInit != null) {
                AfterInit(this);
            }
        }

        /// <summary>
        /// Only the designer's components container is disposed here; bound controls and the engine
        /// are left alone.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion


        #region " properties "

        #region " design-time only "

        /// <summary>
        /// Searched recursively for related-record controls; set at design time through Site or
        /// assigned directly.
        /// </summary>
        public ContainerControl ParentControl {

            get {
                return _parentControl;
            }
            set {
                _parentControl = value;
            }
        }

        /// <summary>
        /// When the site supplies an IDesignerHost whose root component is a ContainerControl, that
        /// root becomes ParentControl; otherwise ParentControl is left as it was.
        /// </summary>
        public override System.ComponentModel.ISite Site {

            set {
                base.Site = value;
                if (value == null) {
                    return;
                }
                IDesignerHost host = (IDesignerHost) value.GetService(typeof(IDesignerHost));
                if (host != null) {
                    IComponent rootComponent = host.RootComponent;
                    if (rootComponent is ContainerControl) {
                        ParentControl = (ContainerControl) rootComponent;
                    }

                }
            }
        }

        /// <summary>
        /// The name of the database table upon which the data is based.
        /// </summary>
        public string TableName {

            get {
                return _strTableName;
            }
            set {
                _strTableName = value;
            }

        }

        public SuperTooltip TipProvider {

            get {
                return _TipProvider;
            }
            set {
                _TipProvider = value;
            }
        }

        /// <summary>
        /// Browsable(false) keeps this out of the property grid; the value is set by Select and
        /// read by DeleteRecord().
        /// </summary>
        [ReadOnly(false)]
        [DesignOnly(false)]
        [Browsable(false)]
        [Bindable(false)]
        public string UUID {

            get {
                return _strUUID;
            }
            set {
                _strUUID = value;
            }

        }

        #endregion

        public AdvancedDataEngine Engine {

            get {
                return _Engine;
            }
        }

        public MetadataTable TableMetadata {

            get {
                return _tableTableMetadata;
            }
        }

        public MetadataCache Metadata {

            get {
                return _Metadata;
            }
        }

        /// <summary>
        /// Setting this does not refresh the controls; CopyRecordToControls must be called for
        /// that.
        /// </summary>
        [ReadOnly(false)]
        [Browsable(false)]
        [Bindable(false)]
        [DesignOnly(false)]
        public System.Data.DataRow Record {

            get {
                return _drRecord;
            }
            set {
                _drRecord = value;
            }
        }

        public bool SelectBoundColumnsOnly {

            get {
                return _blnSelectBoundColumnsOnly;
            }
            set {
                _blnSelectBoundColumnsOnly = value;
            }
        }

        public bool UpdateCaptionField {

            get {
                return _blnUpdateCaptionField;
            }
            set {
                _blnUpdateCaptionField = value;
            }
        }

        /// <summary>
        /// Each comma-separated name is added to the select list when SelectBoundColumnsOnly is
        /// true.
        /// </summary>
        public string AdditionalSelectFields {

            get {
                return _strAdditionalSelectFields;
            }
            set {
                _strAdditionalSelectFields = value;
            }
        }

        #endregion


        #region " methods "


        #region " extender "

        /// <summary>
        /// Every Control is extendable, so each control on the form gets DataField and DataLabel.
        /// </summary>
        public bool CanExtend(object extendee) {

            if (extendee is Control) {
                return true;
            }
            else {
                return false;
            }
        }

        #endregion


        /// <summary>
        /// Replaces each {FieldName} placeholder with the text of the control bound to that field.
        /// For example, "Owner: {AssignedTo}" gives the name "AssignedTo"; if that control holds a
        /// UUID, the engine's full name for that user is used instead. A placeholder with no bound
        /// control becomes an empty string.
        /// </summary>
        public string ReplaceFieldValues(string Source) {

            Dictionary<string, string> fields = new Dictionary<string, string>();

            Regex re = new Regex(@"\{([^}]*)\}");
            // Values are gathered into a dictionary first, so a name that appears several times is
            // looked up once.
            foreach (Match m in re.Matches(Source)) {
                string fldName = m.ToString();
                // Strips the surrounding braces and trims the name before lookup.
                fldName = fldName.Substring(1, fldName.Length - 2).Trim();
                string val = SafeDataCaster.ToString(GetControlValue(fldName), "");
                if (DataEngine.IsUUID(val)) {
                    val = Engine.GetUserFullNameUUID(val);
                }
                fields[fldName] = val;
            }

            foreach (var s in fields.Keys) {
                // The doubled braces in the format string produce literal braces, so this rebuilds
                // "{Name}" for replacement.
                Source = Source.Replace(string.Format(@"{{{0}}}", s), fields[s]);
            }
            return Source;
        }

        /// <summary>
        /// Returns null when no control is bound to the field; otherwise the control's value, with
        /// empty values as DBNull.
        /// </summary>
        public object GetControlValue(string FieldName) {

            var c = GetBoundControl(FieldName);
            if (c == null) {
                return null;
            }
            return ControlGetValue(c);
        }

	    /// <summary>
	    /// Linear, case-insensitive scan of the bindings; when several controls share a field, the
	    /// first one enumerated is returned.
	    /// </summary>
	    private Control GetBoundControl(string FieldName) {

	        foreach (var c in _controls.Keys) {
	            var info = _controls[c];
	            if (string.Compare(FieldName, info.DataFieldName,true) == 0) {
	                return c;
	            }
	        }
	        return null;
	    }

        /// <summary>
        /// Adds each name once after trimming, ignoring blank entries.
        /// </summary>
        public void AddNestedFields(params string[] Fields) {

            foreach (string f in Fields) {
                if (!_lstNestedFields.Contains(f) && f.Trim().Length > 0) {
                    _lstNestedFields.Add(f.Trim());
                }
            }
        }

        /// <summary>
        /// Routes each name through the params overload so the same trimming and duplicate rules
        /// apply.
        /// </summary>
        public void AddNestedFields(List<string> Fields) {

            foreach (string f in Fields) {
                AddNestedFields(new string[] { f });
            }
        }

        #region " public methods "

        public void DeleteRecord() {
            DeleteRecord(_strTableName, _strUUID);
        }

        /// <summary>
        /// Raises BeforeDelete, deletes through the engine, then raises AfterDelete; an exception
        /// from the engine propagates and AfterDelete is skipped.
        /// </summary>
        public void DeleteRecord(string TableName, string UUID) {

            if (BeforeDelete != null) {
                BeforeDelete(this);
            }

            _Engine.DeleteRecord(TableName, UUID);

            if (AfterDelete != null) {
                AfterDelete(this);
            }
        }

        /// <summary>
        /// Clears the data bindings and loads data bound controls from a specific record.
        /// </summary>
        public void Select(MetadataCache Metadata, string UUID) {

            // clear the current bindings and subsume the new MetadataCache
            Init(Metadata);

            // get the data
            Select(UUID);
        }

        /// <summary>
        /// Loads data bound controls from a specific record. 
        /// </summary>
        /// <param name="UUID"></param>
        public void Select(string UUID) {
            // The status text is cleared at the end of this method even when no row is found.
            _Engine.SendStatusMessage("Retrieving data...");

            // The key is stored before the lookup, so it changes even if no row comes back.
            _strUUID = UUID;

            // get the datarow via the UUID and the previously set column values
            if (SelectBoundColumnsOnly) {

                // Builds the column list in order: additional fields, bound fields, nested fields,
                // then the caption field. For example, additional "Notes", bound Title and Status,
                // and caption Title give Notes, Title, Status.
                var Fields = new System.Collections.Generic.List<string>();
                if (_strAdditionalSelectFields.Trim().Length > 0) {
                    Fields.AddRange(_strAdditionalSelectFields.Split(new char[] { ',' }));
                }
                foreach (DataFieldInfo info in _controls.Values) {
                    if (info.DataFieldName.Trim().Length > 0) {
                        Fields.Add(info.DataFieldName);
                    }
                }
                foreach (string s in _lstNestedFields) {
                    if (s.Trim().Length > 0 && !Fields.Contains(s.Trim())) {
                        Fields.Add(s.Trim());
                    }
                }
                // The caption column is added only when the metadata names one and the list lacks
                // it, so the caption can be rebuilt on Update.
                if (SafeDataCaster.ToString(_tableTableMetadata.CaptionFieldName,"").Length > 0 && !Fields.Contains(_tableTableMetadata.CaptionFieldName)) {
                    Fields.Add(_tableTableMetadata.CaptionFieldName);
                }

                // Fetches only the listed columns; controls whose columns are missing from the
                // result are skipped by CopyRecordToControls.
                Record = Engine.OpenRecord(_tableTableMetadata.SchemaTableName, _strUUID, Fields.ToArray());
            }
            else {
                Record = Engine.OpenRecord(_tableTableMetadata.SchemaTableName, _strUUID);
            }
            // When no row comes back, the controls keep their previous values and no related
            // controls or events are touched.
            if (Record != null) {
                CopyRecordToControls();

                if (_parentControl != null) {
                    SelectRelatedControls(_parentControl.Controls);
                }

                if (AfterSelect != null) {
                    AfterSelect(this);
                }
            }
            _Engine.SendStatusMessage("");
        }

        /// <summary>
        /// Depth-first walk over the control tree: children are visited before their parent is
        /// checked.
        /// </summary>
        private void SelectRelatedControls(System.Windows.Forms.Control.ControlCollection items) {

            foreach (System.Windows.Forms.Control c in items) {

                SelectRelatedControls(c.Controls); // ridiculous recursion

                if (c is IDataBinderRelatedRecords) {

                    // Each related-records control receives its own args and may defer loading by
                    // setting LazySelect; otherwise it loads now, given this binder.
                    DataBinderLazySelectArgs args = new DataBinderLazySelectArgs();
                    (c as IDataBinderRelatedRecords).LazySelect(args);
                    if (!args.LazySelect) {
                        (c as IDataBinderRelatedRecords).Select(this);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the data bindings and loads data bound controls using  a specific table.
        /// </summary>
        public void Select(MetadataCache Metadata, System.Data.DataRow Data) {

            // clear the current bindings and subsume the new MetadataCache
            Init(Metadata);

            // select the record
            Select(Data);
        }

        /// <summary>
        /// Creates a row from the table metadata without changing Record or the controls; the
        /// caller decides what to do with it.
        /// </summary>
        public DataRow AddNew() {

            if (BeforeAdd != null) {
                BeforeAdd(this);
            }
            // add a new record to the table            

            DataRow dr = _Metadata.NewDataRow(_strTableName);
            if (InitializeNewRow != null) {

                InitializeNewRow(ref dr);
            }

            if (AfterAdd != null) {
                AfterAdd(this);
            }
            return dr;
        }

        /// <summary>
        /// Produces a new row filled from the current control values, which also refreshes the
        /// edit-log text and raises DoCopyControlsToRecord.
        /// </summary>
        public DataRow CloneRecord() {

            DataRow @new = AddNew();
            CopyControlsToRecord(@new);
            return @new;
        }

        /// <summary>
        /// Loads data bound controls from a specific record.
        /// </summary>
        /// <param name="Data">dataset to load from</param>
        public void Select(DataRow Data) {
            // A null row is ignored: no controls change and no events are raised.
            if (Data == null) {
                return;
            }
            try {
                // If the row has no UUID column or the value is not a string, the exception is
                // swallowed and the previous key stays.
                _strUUID = (string)Data["UUID"];
            }
            catch {}
            Record = Data;
            CopyRecordToControls();

            if (_parentControl != null) {
                SelectRelatedControls(_parentControl.Controls);
            }

            if (AfterSelect != null) {
                AfterSelect(this);
            }
        }

        /// <summary>
        /// Lists the field names of all bindings; a binding created only through SetDataLabel
        /// contributes its field name as stored.
        /// </summary>
        public List<string> Fields() {

            List<string> list = new List<string>();
            foreach(DataFieldInfo df in  _controls.Values){
                list.Add(df.DataFieldName);
            }
            return list;
        }

        /// <summary>
        /// Drops every binding, labels included; Record and the controls' current values are left
        /// untouched.
        /// </summary>
        public void Clear() {
            _controls.Clear();
        }

        /// <summary>
        /// Updates the database with any changes to the dataset.
        /// </summary>
        /// <returns><c>true</c> if the update was successful; <c>false</c> if an error occured.</returns>
        public bool Update() {

            // Without an engine, Init was never run, so nothing can be written; without a record
            // there is nothing to save, which counts as success.
            if (_Engine == null) {
                return false;
            }
            if (Record == null) {
                return true;
            }
            _Engine.SendStatusMessage("Updating database...");

            // copy the controls to the record prior to saving
            CopyControlsToRecord(_drRecord);

            // tidy up audit trail now by recording when fields change
            List<FieldChangedEventArgs> messages = new List<FieldChangedEventArgs>();

            // Only a Modified row has original values to compare, so added rows produce no change
            // messages. Values are compared as text: an Original of 5 and a Current of 7 give "5"
            // and "7", so one message is queued.
            if (Record.RowState == DataRowState.Modified) {

                foreach (DataColumn dc in Record.Table.Columns) {
                    string o = SafeDataCaster.ToString((Record[dc.ColumnName, System.Data.DataRowVersion.Original].ToString()), "");
                    string c = SafeDataCaster.ToString((Record[dc.ColumnName, System.Data.DataRowVersion.Current].ToString()), "");
                    if (o != c) {
                        messages.Add(new FieldChangedEventArgs(dc.ColumnName, Record[dc.ColumnName, System.Data.DataRowVersion.Original], Record[dc.ColumnName, System.Data.DataRowVersion.Current]));
                    }
                    else {
                        // A column whose text did not change has its log entry cleared, so the
                        // event log omits it even though its control text was captured.
                        if (_dictLogEditFields.ContainsKey(dc.ColumnName)) {
                            _dictLogEditFields[dc.ColumnName] = "";
                        }
                    }
                }
            }
            if (BeforeUpdate != null) {
                BeforeUpdate(this);
            }

            DataEngine.DebugData(Record);

            // From here on, every exit path rolls back or commits and then closes the connection.
            IDbTransaction transaction = _Engine.BeginTransaction();
            // The transaction's connection is its own, so it is closed once the transaction ends.
            IDbConnection connection = transaction.Connection;

            string logMessage;
            try {

                // The caption is rebuilt before Updating runs, so handlers see the final caption
                // value.
                if (_blnUpdateCaptionField) {

                    DoUpdateCaptionField(_drRecord);
                }
                DataEngine.DebugData(_drRecord);

                // allow derived classes to modify any related, itemrelation or security records
                UpdatingEventArgs args = new UpdatingEventArgs(transaction);
                if (Updating != null) {
                    Updating(this, args);
                    // A cancelling handler ends the update before the row is written.
                    if (args.Cancel) {
                        transaction.Rollback();
                        connection.Close();
                        _Engine.SendStatusMessage("");
                        return false;
                    }
                }

                // update the record
                Engine.UpdateDataRow(_drRecord, transaction);

                // and any related records
                if (_parentControl != null && !UpdateRelatedControls(_parentControl.Controls, transaction)) {
                    // Any related-records control that reports failure rolls back the row write as
                    // well.
                    transaction.Rollback();
                    connection.Close();
                    _Engine.SendStatusMessage("");
                    return false;
                }
                
                // update the audit tables with any fields changed
                if (FieldChanged != null) {
                    // Change messages are raised only after the row and related records are
                    // written in the transaction.
                    foreach (FieldChangedEventArgs fieldChange in messages) {
                        FieldChanged(fieldChange);
                    }
                }
                // update the audit tables with the summary
                if (UpdateRelatedRecords != null) {

                    UpdateRelatedRecords(this, args);
                }
            }
            catch (Exception ex) {
                // Any exception from the steps above is shown to the user and turned into a false
                // return; nothing propagates from this block.
                MessageBox.Show(ex.Message, "Update Record", MessageBoxButtons.OK, MessageBoxIcon.Error);
                transaction.Rollback();
                connection.Close();
                _Engine.SendStatusMessage("");
                return false;
            }
            // The event log comment is written before Commit; a failure here rolls the
            // transaction back and throws.
            try {
                // Built from the edit-log dictionary filled by CopyControlsToRecord and trimmed by
                // the comparison above.
                logMessage = BuildFieldsChangedEventLogMessage();
                if (logMessage.Length > 0) {
                    _Engine.EventLogAddComment(_strUUID, "Record Updated", logMessage);
                }
            }
            catch {
                transaction.Rollback();
                connection.Close();
                throw;
            }
            // AfterUpdate is raised only after a successful commit.
            transaction.Commit();
            connection.Close();
            _Engine.SendStatusMessage("");

            // finish up
            if (AfterUpdate != null) {
                AfterUpdate(this);
            }
            return true;
        }

        /// <summary>
        /// Joins one line per logged column whose text is non-empty, using the field caption. For
        /// example, Status set to "Closed" gives "Status changed to Closed", while a stored value
        /// of "*" gives the shorter "Status changed.".
        /// </summary>
        private string BuildFieldsChangedEventLogMessage() {

            StringBuilder sb = new StringBuilder();
            foreach (string s in _dictLogEditFields.Keys) {
                if (_dictLogEditFields[s].Length > 0) {
                    if (sb.Length > 0) {
                        sb.AppendLine();
                    }
                    if (_dictLogEditFields[s] == "*") {
                        sb.AppendFormat("{0} changed.", _tableTableMetadata.Field(s).Caption); 
                    }
                    else {
                        sb.AppendFormat("{0} changed to {1}", _tableTableMetadata.Field(s).Caption, _dictLogEditFields[s]);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Caption errors are shown in a message box and swallowed, so Update goes on to write the
        /// row.
        /// </summary>
        private void DoUpdateCaptionField(DataRow @record) {

            try {
                _Metadata.UpdateCaption(record);
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "DataBinder Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Slightly sordid recursion through the related record controls
        private bool UpdateRelatedControls(System.Windows.Forms.Control.ControlCollection items, System.Data.IDbTransaction Transaction) {

            // Stops at the first control that reports failure. A related-records control's own
            // children are not searched, but every other control is searched recursively.
            foreach (System.Windows.Forms.Control c in items) {

                if (c is IDataBinderRelatedRecords) {

                    if (!(c as IDataBinderRelatedRecords).Update(this, Transaction)) {
                        return false;
                    }
                }
                else if (!UpdateRelatedControls(c.Controls, Transaction)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when there is no record. With Verbose, errors are shown in a message box;
        /// otherwise the result only says whether DoValidate returned an empty message.
        /// </summary>
        public bool Validate(bool Verbose = true) {

            if (Record == null) {
                return false;
            }
            string message = DoValidate();

            if (message.Length > 0 && Verbose) {

                    string s = string.Format("The following errors must be corrected before the record can be saved:\r\n\r\n{0}", message);
                    MessageBox.Show(s, "Database Validation Errors", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
            }
            return (message.Length <= 0);
        }

        /// <summary>
        /// Checks each bound control whose column exists in the row: the control's own IsValid
        /// first, then the required-field check. Then each ValidateRecord handler runs. When no
        /// errors are found, the control values are copied into the row, so a clean validation also
        /// updates Record.
        /// </summary>
        public string DoValidate() {

            StringBuilder message = new StringBuilder();
            foreach (KeyValuePair<Control, DataFieldInfo> de in _controls) {
                //
                // now check for required fields
                //
                try {
                    // An exception while checking one control is swallowed, so that control adds
                    // no message and the loop moves on.
                    if (de.Value.HasFieldName && Record.Table.Columns.Contains(de.Value.DataFieldName)) {
                        var f = _tableTableMetadata.Field(de.Value.DataFieldName);
                        // give the control the chance to validate itself
                        var objData = ControlGetValue(de.Key);
                        // Controls that implement IDataBinderColumn judge their own value against
                        // the field metadata and record the outcome in DataIsValid.
                        if (de.Key is IDataBinderColumn) {

                            DataBinderIsValidArgs valid = new DataBinderIsValidArgs(f);

                            (de.Key as IDataBinderColumn).IsValid(valid);
                            (de.Key as IDataBinderColumn).DataIsValid = valid.Valid;
                            if (!valid.Valid) {
                                message.AppendLine(string.Format("{0} {1}", f._strCaption, valid.Message));
                            }
                        }

                        if (f.Required) {
                            // The label, if any, turns red when the required value is empty and
                            // black when it is filled.
                            var lblColumnlabel = de.Value.DataFieldLabel;

                            // Empty controls read back as DBNull from ControlGetValue; that
                            // value's text form decides emptiness here.
                            if (SafeDataCaster.ToString(objData,"").Length == 0) {
                                if (de.Key is IDataBinderColumn) {
                                    (de.Key as IDataBinderColumn).DataIsValid = false;
                                }
                                message.AppendLine(string.Format("{0} cannot be empty.", f._strCaption));
                                if (lblColumnlabel != null) {
                                    try {
                                        lblColumnlabel.ForeColor = Color.Red;
                                    }
                                    catch { }
                                }
                            } else {
                                if (de.Key is IDataBinderColumn) {
                                    (de.Key as IDataBinderColumn).DataIsValid = true;
                                }
                                if (lblColumnlabel != null) {
                                    try {
                                        lblColumnlabel.ForeColor = Color.Black;
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                catch (Exception) {
                }
            }

            if (ValidateRecord != null) {
                List<string> errors = new List<string>();
                ValidationEventArgs args = new ValidationEventArgs();
                // Calling each handler separately with Message reset keeps one handler from
                // overwriting another's error, which a single multicast call would do.
                foreach (RecordValidationHandler d in ValidateRecord.GetInvocationList()) {
                
                    args.Message = "";
                    d(args);
                    if (args.Message.Length > 0) {
                        errors.Add(args.Message);
                    }
                }
                if (errors.Count > 0) {
                    message.AppendLine(string.Join("\r\n",errors));
                }
            }

            if (message.Length == 0) {
                // Reached only when no errors were found; the copy's return text joins the result.
                message.Append(CopyControlsToRecord(_drRecord));
            }
            return message.ToString();
        }

        /// <summary>
        /// Gets a list of fields which have been changed in unsaved data.
        /// </summary>
        /// <param name="FieldsChanged">returns the fields that have changed</param>
        /// <returns><c>true</c> if fields have changed; <c>false</c> otherwise.</returns>
        public bool Changes(out System.Collections.Generic.List<string> FieldsChanged) {

            // get the current state of the data
            CopyControlsToRecord(_drRecord);

            // table and field changes.
            _Engine.ChangedFields(_drRecord, out FieldsChanged);

            // related tables and field changes (only support lists right now)
            if (_parentControl != null) {
                // Adds the names of related-records controls that report themselves dirty to the
                // engine's list of changed fields.
                ProcessControlsChanges(_parentControl.Controls, ref FieldsChanged);
            }

            return (FieldsChanged.Count > 0);
        }

        /// <summary>
        /// Visits every control recursively, including children of related-records controls, and
        /// reuses one args object with Dirty reset before each query.
        /// </summary>
        private void ProcessControlsChanges(System.Windows.Forms.Control.ControlCollection controls, ref System.Collections.Generic.List<string> FieldsChanged) {

            if (controls == null || controls.Count ==0) {
                return;
            }
            DataBinderIsDirtyArgs args = new DataBinderIsDirtyArgs();

            foreach (System.Windows.Forms.Control c in controls) {

                if (c is IDataBinderRelatedRecords) {
                    args.Dirty = false;
                    (c as IDataBinderRelatedRecords).IsDirty(args);
                    if (args.Dirty) {
                        // A dirty related control is reported by its control Name, not by a column
                        // name.
                        FieldsChanged.Add(c.Name);
                    }
                }
                ProcessControlsChanges(c.Controls, ref FieldsChanged); // more ridiculous recursion for good measure
            }

        }

        /// <summary>
        /// Fills each bound control from the column of the same name; columns absent from the row,
        /// such as those not selected, are skipped and their controls keep their current values.
        /// </summary>
        public void CopyRecordToControls() {
            if (Record == null) {
                return;
            }
            if (BeforeCopyRecordToControls != null) {
                this.BeforeCopyRecordToControls(Record);
            }

            foreach (var kvp in _controls) {
                if (kvp.Value.HasFieldName && Record.Table.Columns.Contains(kvp.Value.DataFieldName)) {
                    if (string.Compare(kvp.Value.DataFieldName, _strDebugField, true) == 0) {
                        System.Diagnostics.Debugger.Break();
                    }
                    // ControlSetValue swallows its own errors, so one bad value does not stop the
                    // remaining controls.
                    ControlSetValue(kvp.Key, Record[kvp.Value.DataFieldName]);
                }
            }
        }

        public void CopyControlsToRecord() {
            CopyControlsToRecord(_drRecord);
        }

        /// <summary>
        /// Writes each bound control's value into the matching column, records display text for
        /// logged columns, then raises DoCopyControlsToRecord. An exception adds its message and is
        /// rethrown, so on success the returned text is empty.
        /// </summary>
        public string CopyControlsToRecord(DataRow Record) {
            if (Record == null) {
                return "";
            }
            StringBuilder message = new StringBuilder();

            foreach (var kvp in _controls) {
                if (kvp.Value.HasFieldName) {
                    try {
                        if (Record.Table.Columns.Contains(kvp.Value.DataFieldName)) {
                            // Empty controls read as DBNull, so an empty textbox clears its
                            // column.
                            var objValue = ControlGetValue(kvp.Key);
                            if (_dictLogEditFields.ContainsKey(kvp.Value.DataFieldName)) {
                                if (kvp.Key is IDataBinderColumn) {
                                    // Custom columns log their display text, for example a name
                                    // rather than a stored key; other controls log their value's
                                    // text form.
                                    _dictLogEditFields[kvp.Value.DataFieldName] = (kvp.Key as IDataBinderColumn).DisplayValue().Trim();
                                }
                                else {
                                    _dictLogEditFields[kvp.Value.DataFieldName] = SafeDataCaster.ToString(objValue,"").Trim();
                                }
                            }
                            if (string.Compare(kvp.Value.DataFieldName, _strDebugField, true) == 0) {
                                System.Diagnostics.Debugger.Break();
                            }

                            // Date values go to DateTime columns as they are and to integer
                            // columns through DateToValue; for a column of any other type the date
                            // is not written.
                            if (objValue is DateTime) {

                                // this is some serious hackery, but we want to allow dates to be values;
                                // in the db someplaces and integers in others.

                                DataColumn dc = Record.Table.Columns[kvp.Value.DataFieldName];

                                if (dc.DataType == typeof(DateTime)) {
                                    // datetimepickers use the min date as null
                                    if (objValue == null) {
                                        Record[kvp.Value.DataFieldName] = null;
                                    }
                                    else {
                                        Record[kvp.Value.DataFieldName] = objValue;
                                    }
                                }
                                else if (SafeDataCaster.IsInt(dc.DataType)) {
                                    Record[kvp.Value.DataFieldName] = SafeDataCaster.DateToValue((DateTime)objValue);
                                }
                            }
                            else {
                                Record[kvp.Value.DataFieldName] = objValue;
                            }
                        }
                    }
                    catch (Exception e) {
                        message.AppendLine(e.Message);
                        throw e;
                    }
                }
            }
            if (DoCopyControlsToRecord != null) {
                this.DoCopyControlsToRecord(Record);
            }
            return message.ToString();
        }

        #region " control value access "

        /// <summary>
        /// Reads a control by type, with IDataBinderColumn checked first so custom controls use
        /// their own Value. Any value whose text form is empty becomes DBNull. For example, a blank
        /// TextBox gives DBNull, while an unchecked CheckBox gives false, whose text "False" is not
        /// empty.
        /// </summary>
        object ControlGetValue(System.Windows.Forms.Control theControl) {

            object objValue;

            if (theControl is IDataBinderColumn) {
                objValue = (theControl as IDataBinderColumn).Value;
            } else if (theControl is DateTimePicker)  {
                // The picker's MinDate stands for no date.
                objValue = (theControl as DateTimePicker).Value;
                // The picker's MinDate reads back as DBNull, matching the value ControlSetValue
                // shows for a null date.
                if ((DateTime)objValue == (theControl as DateTimePicker).MinDate) {
                    objValue = DBNull.Value;
                }
            } else if (theControl is MonthCalendar) {
                // A calendar's value is the start of its selection, with MinDate standing for no
                // date.
                objValue = (theControl as MonthCalendar).SelectionStart;
                if ((DateTime)objValue == (theControl as MonthCalendar).MinDate) {
                    objValue = DBNull.Value;
                }
            } else if (theControl is CheckBox) {
                objValue = (theControl as CheckBox).Checked;
            } else if (theControl is RadioButton) {
                objValue = (theControl as RadioButton).Checked;
            } else {
                objValue = theControl.Text;
            }
            if (SafeDataCaster.ToString(objValue, "").Length == 0) {
                return DBNull.Value;
            } else {
                return objValue;
            }

        }

        /// <summary>
        /// Writes a value into a control by type; any exception is swallowed, so a control that
        /// rejects the value keeps what it had.
        /// </summary>
        void ControlSetValue(System.Windows.Forms.Control theControl, object Value) {

            try {
                if (theControl is IDataBinderColumn) {
                    (theControl as IDataBinderColumn).Value = Value;
                }
                else {
                    // For a DateTime or integer-coded value, execution continues past this block
                    // to the Text assignment at the end, which sets the picker's text from the
                    // value's string form.
                    if (theControl is DateTimePicker) {
                        var d = (DateTimePicker)theControl;
                        try {
                            if (Value is DateTime) {
                                d.Value = (DateTime)Value;
                            }
                            else if (Value == DBNull.Value) {
                                // No date shows as the picker's MinDate, which reads back as DBNull;
                                // returning here keeps the Text assignment below from setting today.
                                d.Value = d.MinDate;
                                return;
                            }
                            else {
                                // Non-date values are cast to int, so only integer-coded dates
                                // load. Anything else falls through to the catch and shows the
                                // current date.
                                d.Value = SafeDataCaster.DateFromValue((int)Value);
                            }
                        }
                        catch {
                            d.Value = DateTime.Now;
                        }
                    }
                    // Unlike the picker, the calendar returns right after setting its selection,
                    // so its Text is never assigned.
                    if (theControl is MonthCalendar) {
                        var m = (MonthCalendar)theControl;
                        try {
                            if (Value is DateTime) {
                                m.SelectionStart = (DateTime)Value;
                            }
                            else if (Value == DBNull.Value) {
                                m.SelectionStart = m.MinDate;
                            }
                            else {
                                // As with the picker, only values that cast to int are decoded as
                                // dates; anything else selects the current date.
                                m.SelectionStart = SafeDataCaster.DateFromValue((int)Value);
                            }
                        }
                        catch {
                            m.SelectionStart = DateTime.Now;
                        }
                        return;
                    }
                    // Values that SafeDataCaster cannot read as a boolean leave the box unchecked,
                    // the given default.
                    if (theControl is CheckBox) {
                        (theControl as CheckBox).Checked = SafeDataCaster.ToBool(Value, false);
                    }
                    else if (theControl is RadioButton) {
                        (theControl as RadioButton).Checked = SafeDataCaster.ToBool(Value, false);
                    }
                    else {
                        try {
                            // A null Value throws here, and the catch leaves the control's text
                            // unchanged.
                            theControl.Text = (Value.ToString().Trim());
                        }
                        catch {
                        }
                    }
                }
            }
            catch (Exception) {
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the edit-log keys from the metadata, then prepares each bound control. An
        /// exception from any control ends the loop, so controls after it are left unprepared.
        /// </summary>
        private void InitializeControls(){

            if (_tableTableMetadata == null) {
                return;
            }

            // setup a list of fiels to track for the event log

            _dictLogEditFields.Clear();
            foreach(MetadataField field in _tableTableMetadata.Fields()) {
                if (field.LogEdits) {
                    // Each logged field starts with an empty value, which
                    // BuildFieldsChangedEventLogMessage skips.
                    _dictLogEditFields.Add(field.Name, "");
                }
            }

            Control lbl;
            MetadataField f;

            Control c = null;

            try {
                _tableTableMetadata.DebugFields();
                foreach (var de in _controls) {
                    c = de.Key;

                    //
                    // bind the controls to their columns in the data
                    // 
                    if (de.Value.HasFieldName) {
                        // A field missing from the metadata is reported with a warning, and that
                        // control is skipped.
                        f = _tableTableMetadata.Field(de.Value.DataFieldName);
                        if (f == null) {
                            System.Windows.Forms.MessageBox.Show(string.Format("Missing metadata for {0} on {1}", de.Value.DataFieldName, c.Name), 
                                "ESCDBBinder.InitializeControls", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        }
                        if (f != null) {
                            // set the tool tips
                            if (_TipProvider != null && f.Description.Trim().Length > 0) {
                                // The control's tooltip shows the caption followed by the
                                // description on a new line.
                                _TipProvider.SetToolTip(c, string.Format("{0}\r\n{1}", f.Caption, f.Description));
                            }

                            lbl = de.Value.DataFieldLabel;

                            if (lbl != null) {
                                if (_TipProvider != null && f.Description.Trim().Length > 0) {
                                    // The label's tooltip shows only the description, since the
                                    // label itself shows the caption.
                                    _TipProvider.SetToolTip(lbl, f.Description);
                                }

                                try {
                                    if (f.Required) {
                                        // Required fields get bold labels; DoValidate later
                                        // colours the same labels red or black.
                                        lbl.Font = new Font(lbl.Font, lbl.Font.Style | FontStyle.Bold);
                                    }
                                }
                                catch {
                                }
                            }
                            // Custom columns receive the binder and the field metadata and prepare
                            // themselves.
                            if (c is IDataBinderColumn) {

                                ((IDataBinderColumn) c).Init(this, f);

                            } else if (c is CheckBox) {

                                ((CheckBox) c).Checked = SafeDataCaster.ToBool(f.DefaultValue, false);

                            } else if (c is RadioButton) {

                                ((RadioButton) c).Checked = SafeDataCaster.ToBool(f.DefaultValue, false);

                            } else if (c is TextBox) {

                                ((TextBox) c).MaxLength = f.MaxLength;
                                // TextBox length is limited by the field metadata before the
                                // default text is set.
                                c.Text = f.DefaultValue;

                            } else if (c is ListBox) {

                                ListBox lst = (ListBox) c;
                                lst.Items.Clear();
                                // ListBox items are always replaced by the field's pick list.
                                lst.Items.AddRange(PickListValues(f));
                                c.Text = f.DefaultValue;

                            } else if (c is ComboBox) {

                                ComboBox cb = (ComboBox) c;
                                cb.MaxLength = f.MaxLength;
                                string[] list = PickListValues(f);
                                // ComboBox items are replaced only when a pick list exists, so
                                // design-time items stay otherwise.
                                if (list != null && list.Length > 0) {
                                    cb.Items.Clear();
                                    cb.Items.AddRange(list);
                                }
                                c.Text = f.DefaultValue;
                            } 
                        }
                    }
                }
            }
            catch (Exception) {
            }

        }

        /// <summary>
        /// Removes bindings only for the controls directly in the collection; their child controls
        /// keep theirs.
        /// </summary>
        public void RemoveControls(System.Windows.Forms.Control.ControlCollection controlsToRemove) {

            foreach (System.Windows.Forms.Control c in controlsToRemove) {
                if (_controls.ContainsKey(c)) {
                    _controls.Remove(c);
                }
            }
        }


        /// <summary>
        /// Unbound controls report an empty string, which matches DefaultValue so the designer
        /// treats it as unset.
        /// </summary>
        [DefaultValue("")]
        public virtual string GetDataField(Control control) {

            string text = "";
            if (_controls.ContainsKey(control)) {
                text = _controls[control].DataFieldName;
            }
            return text;
        }

        /// <summary>
        /// A null or empty field name removes the whole binding, the label included; otherwise the
        /// entry is created or its field name replaced.
        /// </summary>
        public virtual void SetDataField(Control control, string text) {

            if (control == null) {
                throw new ArgumentNullException("control");
            }
            if (text == null || text.Length == 0) {
                if (_controls.ContainsKey(control)) {
                    _controls.Remove(control);
                }
                return;
            }
            if (! _controls.ContainsKey(control)) {
                _controls.Add(control, new DataFieldInfo(text));
                return;
            }
            else {
                _controls[control].DataFieldName = text;
            }
        }

        /// <summary>
        /// Returns null for a control with no binding entry.
        /// </summary>
        [DefaultValue("")]
        public virtual Label GetDataLabel(Control control) {

            Label label = null;
            if (_controls.ContainsKey(control)) {
                label = _controls[control].DataFieldLabel;
            }
            return label;
        }

        /// <summary>
        /// Creates an entry holding only the label when the control has none, or replaces the label
        /// of an existing entry.
        /// </summary>
        public virtual void SetDataLabel(Control control, Label label) {

            if (control == null) {
                if (_controls.ContainsKey(control)) {
                    _controls.Remove(control);
                }
                return;
            }
            if (! _controls.ContainsKey(control)) {
                _controls.Add(control, new DataFieldInfo(label));
                return;
            }
            else {
                _controls[control].DataFieldLabel = label;
            }
        }

        /// <summary>
        /// Each read creates a new Notification over the current engine.
        /// </summary>
        public Notification Notification {

            get {
                return new Notification(this.Engine);
            }
        }

        public string DebugField {
            get {
                return _strDebugField;
            }
            set {
                _strDebugField = value;
            }
        }

        /// <summary>
        /// Delegates to the engine, comparing against the current row; meaningful only after Select
        /// has set Record.
        /// </summary>
        public bool HasFieldChanged(string FieldName) {

            return _Engine.HasFieldChanged(_drRecord, FieldName);
        }

        /// <summary>
        /// Lists the unbound columns in the default view.
        /// </summary>
        public void DebugUnboundColumns() {

            // Lower-cased names give a case-insensitive membership test against the schema columns
            // below.
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            foreach(var c in  _controls.Values){
                if (c.DataFieldName.Length > 0) {
                    list.Add(c.DataFieldName.ToLower());
                }
            }
            // Each column of the table's schema is checked against the bound field names.
            foreach (DataColumn col in  _Metadata.Engine.TableSchema(_strTableName).Columns) {
                list.Contains(col.ColumnName.ToLower());
            }
        }

        /// <summary>
        /// Pick-list values come from the engine for the given field, with false passed as the
        /// engine's second argument.
        /// </summary>
        public string[] PickListValues(MetadataField Field) {
            return _Metadata.Engine.PickListValues(Field,false);
        }
        #endregion
        #endregion

    }
}
