using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SYTAREX.Services;
using SYTAREX.UI.Popups;
using SYTAREX.Data;
using SYTAREX.DataUI.FormPageFields;

namespace SYTAREX.DataUI
{
	public partial class FormPage:Panel
	{
		/// <summary>
		/// The page's own binder, which owns the field controls. The external binder's events are
		/// forwarded to it.
		/// </summary>
		internal DataBinder _Binder;
		/// <summary>
		/// Optional parent binder. The DataBinder setter moves the event handlers between binders.
		/// </summary>
		DataBinder _ExternalBinder = null;
		SuperTooltip _ToolTipProvider = null;
		/// <summary>
		/// LoadTableFields sets this when any field has an equation. While it is false,
		/// EvaluateEquationFields returns at once.
		/// </summary>
		bool _blnEquationFieldPresent;
		private MetadataTable _tableTableMetadata;

		/// <summary>
		/// This event is fired when the user interacts with a field.  Typically this event is used to communicate
		/// from the user interface global data model.
		/// </summary>
		/// <remarks></remarks>
		public event FieldSendMessageHandler FieldMessage;

		/// <summary>
		/// Load a record into the control.  Note that the table name must
		/// be previously set.
		/// </summary>
		/// <param name="UUID"></param>
		/// <remarks></remarks>
		public void Select(string UUID)
		{
			_Binder.Select(UUID);
			// Computed fields are recalculated only after the binder has loaded the record, so
			// they use the new values.
			EvaluateEquationFields();
		}

		/// <summary>
		/// Select the data row that already exsits.
		/// </summary>
		/// <param name="dr"></param>
		/// <remarks></remarks>
		public void Select(DataRow dr)
		{
			_Binder.Select(dr);
			EvaluateEquationFields();
		}

		/// <summary>
		/// This event is called after the binder for the page control is initialized.  The purpose of this function is to initialize
		/// the metadata for this control.
		/// </summary>
		/// <param name="Sender"></param>
		/// <remarks></remarks>
		private void ExternalBinder_AfterInit(object Sender)
		{
			this.SuspendLayout();
			// The sender is the external binder that raised the event, while this._Binder is the
			// page's own.
			DataBinder _ExternalBinder = (DataBinder)Sender;

			// Init the metadata based on the binding metadata of the control.
			if (this._Binder.TableName == null || this._Binder.TableName.Length == 0) {
				this._Binder.TableName = _ExternalBinder.TableName;
			}
            // Init rebuilds the controls, so it must run before their fields are handed to
            // AddNestedFields.
            Init(_ExternalBinder.Metadata);

			// Add any dependent fields to the page's metadata so we can query them.
			_ExternalBinder.AddNestedFields(this._Binder.Fields());

			this.ResumeLayout();
        }

		/// <summary>
		/// This is called to ask this control if it can release the data
		/// </summary>
		/// <param name="e"></param>
		/// <remarks></remarks>
		private void ExternalBinder_ValidateRecord(DataBinder.ValidationEventArgs e)
		{
			// The page's validation result goes back to the external binder through the event
			// args.
			e.Message = _Binder.DoValidate();
		}

		/// <summary>
		/// When a record is selected the control will also select the proper record.
		/// </summary>
		/// <param name="Sender"></param>
		/// <remarks></remarks>
		private void ExternalBinder_AfterSelect(object Sender)
		{
			DataBinder _ExternalBinder = (DataBinder)Sender;
			// Loads into this page the record that the external binder just selected.
			_Binder.Select(_ExternalBinder.Record);
		}

		/// <summary>
		/// When Update is called the datbinder will invoke this eventt.  Thusly the subordinate
		/// datbinder can update the current record.
		/// </summary>
		/// <param name="Sender"></param>
		/// <remarks></remarks>
		private void ExternalBinder_BeforeUpdate(object Sender)
		{
			// An Update on the external binder also writes this page's edits.
			_Binder.Update();
		}

		private void ExternalBinder_DoCopyControlsToRecord(DataRow Record)
		{
			// The page's controls write into the row that the external binder supplies.
			_Binder.CopyControlsToRecord(Record);
        }



        public FormPage()
		{
            InitializeComponent();
		}

		/// <summary>
		/// Expose the internal databinder so that we can get all of the record as need be.
		/// </summary>
		public DataBinder Binder
		{
			get { return _Binder; }
        }


        public string TableName
        {
            get {
				return this._Binder.TableName;
			}
            set {
				this._Binder.TableName = value;
			}
        }

        /// <summary>
        /// Top docking stacks the fields, so the sum is the height needed to show them all. For
        /// example, three 24-pixel fields give 72.
        /// </summary>
        public int FormHeight
        {
            get {
                int intHeight = 0;
                foreach (FieldBase fb in this.Controls)
                {
                    intHeight += fb.Height;
                }

                return intHeight;
			}
        }

        FieldBase LastField
        {
            get {
                if (this.Controls.Count == 0) {
                    return null;
                }
                // AddField brings each new field to index 0, so this is the first field added, or
                // null on an empty page.
                return (FieldBase)this.Controls[this.Controls.Count - 1];
            }
        }

        /// <summary>
        /// Sets the mulst binder interface.
        /// This links this user interface to a subordinate user interface.  Normally when you link controls together,
        /// the database and edit away from this interface changes are only made when you call Update.  By linking
        /// the binders the main control can call update and this control (which is attached in this way) will also call
        /// update.  This interface can even add the change to the global data model and when that model is saved the data will be saved.
        /// </summary>
        public DataBinder DataBinder
        {
            set {
                // Detach from the previous binder first. Otherwise the page would get events from
                // two binders, or twice when the same binder is set again.
                if (_ExternalBinder != null) {
                    _ExternalBinder.AfterInit -= this.ExternalBinder_AfterInit;
                    _ExternalBinder.AfterSelect -= this.ExternalBinder_AfterSelect;
                    _ExternalBinder.BeforeUpdate -= this.ExternalBinder_BeforeUpdate;
                    _ExternalBinder.ValidateRecord -= this.ExternalBinder_ValidateRecord;
                    _ExternalBinder.DoCopyControlsToRecord -= this.ExternalBinder_DoCopyControlsToRecord;
                }
                _ExternalBinder = value;

                if (_ExternalBinder != null) {
                    _ExternalBinder.AfterInit += this.ExternalBinder_AfterInit;
                    _ExternalBinder.AfterSelect += ExternalBinder_AfterSelect;
                    _ExternalBinder.BeforeUpdate += this.ExternalBinder_BeforeUpdate;
                    _ExternalBinder.ValidateRecord += this.ExternalBinder_ValidateRecord;
                    _ExternalBinder.DoCopyControlsToRecord += this.ExternalBinder_DoCopyControlsToRecord;
                }

            }
            get {
                return _ExternalBinder;
            }
        }

        public SuperTooltip TipProvider
        {
            set {
                _ToolTipProvider = value;
			}
            get {
                return _ToolTipProvider;
            }
        }

        /// <summary>
        /// Reference a field before it has been created.  The field must be created
        /// manually for this to have an effect.
        /// </summary>
        /// <param name="Name">The fields name to be referenced.</param>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public IFormField Field(string Name)
        {
            // The control name is the metadata field name set by AddField. Returns the first
            // match, or null when none matches.
            foreach (FieldBase fb in this.Controls)
            {
                if ((fb.Name == Name)) {
                    return fb;
                }
            }
            return null;
        }
        /// <summary>
        /// Initializes the control using the databinder.
        /// </summary>
        /// <remarks></remarks>
        public void Init(MetadataCache Metadata)
        {
            this.SuspendLayout();

            // Bindings are removed before the controls leave the page, so the binder keeps no
            // fields that are gone.
            _Binder.RemoveControls(this.Controls);
            // The removed fields are disposed, so a rebuild leaves no window handles behind.
            foreach (Control c in this.Controls.Cast<Control>().ToArray()) c.Dispose();
            this.Controls.Clear();

            // With an empty table name no fields are built, but the binder is still initialised.
            if (_Binder.TableName.Length > 0) {
                _tableTableMetadata = Metadata.Table(_Binder.TableName);
                LoadTableFields(_tableTableMetadata);
            }

            // We need to init first but we need to load the table fields so that the user
            // gets a nice UI experience.  The init will recreate some of the fields and look up combo dat in the database.
            _Binder.Init(Metadata);

            this.ResumeLayout();
        }

        /// <summary>
        /// Unlike Init, this initialises the binder first and then builds the fields from its table
        /// metadata.
        /// </summary>
        public void BuildTable(string TableName)
        {
            this.SuspendLayout();

            _Binder.RemoveControls(this.Controls);
            foreach (Control c in this.Controls.Cast<Control>().ToArray()) c.Dispose();
            this.Controls.Clear();

            // Set before Init so the binder loads metadata for the new table.
            _Binder.TableName = TableName;

            _Binder.Init(_Binder.Metadata);
            LoadTableFields(_Binder.TableMetadata);

            this.ResumeLayout();
        }

        public void Clear()
        {
            this.SuspendLayout();
            // Going through TableName also empties the binder's table name.
            TableName = "";
            foreach (Control c in this.Controls.Cast<Control>().ToArray()) c.Dispose();
            this.Controls.Clear();
            if (_Binder != null) {
                _Binder.Clear();
            }
            this.ResumeLayout();
        }


        /// <summary>
        /// Load the dynamic table fields.  These types
        /// encoded into the metadata determine what sort of control we drop in.
        /// </summary>
        /// <remarks></remarks>
        protected internal virtual void LoadTableFields(MetadataTable metadata)
        {
            // Reset on every load; set again below when any loaded field carries an equation.
            this._blnEquationFieldPresent = false;
            // Hidden during the rebuild so half-built fields are not painted; shown again at the
            // end.
            this.Visible = false;
            this.SuspendLayout();

            metadata.DebugFields();
            foreach (MetadataField MDField in metadata.DialogFields())
            {
                try
                {
                    FieldBase field = this.AddField(MDField);
                    if ((field != null))
                    {
                        field.FieldValueChanged += this.FieldValueChanged;

                        if (MDField.Equation.Length > 0)
                        {
                            this._blnEquationFieldPresent = true;
                        }

                        string strTip;
                        // The tooltip has the caption on the first line and the description on the
                        // second. A field with no description gets no tooltip.
                        if (MDField.Description.Length > 0)
                        {
                            strTip = string.Format("{0}\n{1}", MDField.Caption, MDField.Description);
                        }
                        else
                        {
                            strTip = "";
                        }
                        if (strTip.Length > 0)
                        {
                            this.Tips.SetToolTip(field, strTip);
                        }
                        field.ReadOnly = MDField.ReadOnly || MDField.Equation.Length > 0;
                        field.ExtMetadata = MDField.ExtMetadata;
                        // Bound by the metadata field name, which is also the control name.
                        _Binder.SetDataField(field, MDField.Name);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // Runs after all fields exist, because the width comes from the widest caption among
            // them.
            this.UpdateCaptionWidth();
            this.ResumeLayout();
            this.Visible = true;
        }

        private void FieldValueChanged(object sender)
        {
            EvaluateEquationFields();
        }

        /// <summary>
        /// Fields are visited in control order. A formula that reads another computed field gets
        /// that field's value as it stands when it is read in this pass.
        /// </summary>
        private void EvaluateEquationFields()
        {
            if (!_blnEquationFieldPresent)
                return;
            foreach (FieldBase fld in this.Controls)
            {
                if ((fld._metadata != null))
                {
                    if ((fld._metadata.Equation.Length > 0))
                    {
                        fld.Value = this.EvaludateEquation(fld._metadata.Equation);
                    }
                }
            }
        }

        /// <summary>
        /// Given an extended metadata field that contains an equation this function will evaulate the equation
        /// and then set it in the control.
        /// </summary>
        /// <param name="Equation"></param>
        /// <remarks></remarks>
        private string EvaludateEquation(string Equation)
        {
            // {VHWA} * {fa.WaitingForecast} + 23 - ({VHWA} *({fa.WaitingForecast}- fs.LastForecastPeriod));
            Dictionary<string, string> FieldValues = new Dictionary<string, string>();

            // Each {Name} placeholder is replaced with that field's value as text. For example,
            // "{Qty} * {Price}" with Qty 3 and Price 2.5 becomes "3 * 2.5". A name that matches no
            // field gives null, passed on with "" as the fallback.
            Regex r = new Regex("{([^}]*)}");
            foreach (Match m in r.Matches(Equation))
            {
                string strField = m.ToString();
                // Drops the surrounding braces to get the field name.
                strField = strField.Substring(1, strField.Length - 2).Trim();
                FieldValues[strField] = SafeDataCaster.ToString(this.GetFieldValue(strField), "");
            }

            foreach (string strField in FieldValues.Keys)
            {
                // "{{{0}}}" formats to the name wrapped in single braces, matching the placeholder
                // text.
                Equation = Equation.Replace(string.Format("{{{0}}}", strField), FieldValues[strField]);
            }

            // Values are substituted as raw text, so the evaluator sees only literals and
            // operators.
            return ExpressionEvaluator.EvaluateExpression(Equation);
        }

        /// <summary>
        /// First field whose control name matches, or null when none does.
        /// </summary>
        private object GetFieldValue(string FieldName)
        {

            // localize the lazy one bit of code.
            foreach (FieldBase fld in this.Controls)
            {
                if ((fld.Name == FieldName))
                {
                    return fld.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// A hack function intended to resize the caption after a desgin time change in the field.
        /// (For example a font change or caption change will make the caption harder to see)
        /// </summary>
        /// <remarks></remarks>
        public void UpdateCaptionWidth()
        {
            // Captions are never narrower than 60 pixels, even when every caption text is shorter.
            int intWidth = 60;

            // Reading Handle creates the window handle if the page does not have one yet.
            using (Graphics GR = Graphics.FromHwnd(this.Handle))
            {
                // Measured in bold Tahoma 9, whatever font the fields themselves use.
                using (Font f = new Font("Tahoma", 9, FontStyle.Bold))
                {
                    SizeF TW;
                    foreach (FieldBase fb in this.Controls)
                    {
                        TW = GR.MeasureString(fb.Text, f);
                        if (TW.Width > intWidth)
                        {
                            intWidth = (int)TW.Width;
                        }
                    }
                }
            }

            this.SuspendLayout();

            foreach (FieldBase field in this.Controls)
            {
                // Every field gets the same caption width so the input parts line up.
                field.CaptionWidth = intWidth;
                field.Refresh();
            }

            this.ResumeLayout();
        }

        public void ClearValues()
        {
            foreach (FieldBase field in this.Controls)
            {
                field.Clear();
            }
        }


        /// <summary>
        /// Add a control manually.
        /// </summary>
        /// <param name="MDField"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        protected virtual FieldBase AddField(MetadataField MDField)
        {
            // Returns null when the field type cannot be created; LoadTableFields then skips that
            // field.
            FieldBase f = this.AddField(MDField.FormFieldType, MDField.Name, MDField.Caption, MDField.DefaultValue, MDField.Required, MDField.PickListValues, MDField.ReadOnly);
            if (f == null)
                return null;
            f._metadata = MDField;    // FYI: keep a ref to the extended metadata obj for equationcheck functions later.

            if ((MDField.Equation.Length > 0))
            {
                f.ReadOnly = true;  // equation fields are readonly unless there is some reason to be able to edit them.
            }

            return f;
        }

        /// <summary>
        /// Add a control manually by specifying the contorl
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Caption"></param>
        /// <param name="Required"></param>
        /// <param name="ListItems"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        protected virtual FieldBase AddField(string ProgID, string Name, string Caption, object Value, bool Required, string[] ListItems, bool ReadOnly = false)
        {
            FieldBase fld = null;

            // Only the exact text ", SYTAREX.DataUI" is removed; any other assembly qualifier
            // stays in the name.
            ProgID = ProgID.Replace(", SYTAREX.DataUI", "");

            try {

                Type objType = Type.GetType(ProgID);
                if (objType == null) {
                    // An unknown type is reported to the user instead of thrown, and no field is
                    // added.
                    MessageBox.Show("Cannot get type information for " + ProgID, "FormPage.AddField", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }

                // At run time the GetType command will get us an object corresponding to the previously encoded type
                if (objType != null) {
                    fld = (FieldBase)Activator.CreateInstance(objType);
                }
            }
            catch (Exception ex) {
                // Construction errors are shown, not thrown. fld stays null, so the field is
                // skipped.
                MessageBox.Show(ex.Message);
            }

            if (fld == null)
                return null;

            return AddField(fld, Name, Caption, Value, Required, ListItems, ReadOnly);
        }

        /// <summary>
        /// Handle adding a control when we already have an object for one.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="Name"></param>
        /// <param name="Caption"></param>
        /// <param name="Value"></param>
        /// <param name="Required"></param>
        /// <param name="ListItems"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        protected FieldBase AddField(FieldBase field, string Name, string Caption, object Value, bool Required, string[] ListItems, bool ReadOnly = false)
        {
            // The name is the key used by Field, GetFieldValue and equation placeholders.
            field.Name = Name;
            field.Text = Caption;
            // Set before LoadTableFields wires FieldValueChanged, so the default value does not
            // trigger equation evaluation.
            field.Value = Value;
            field.Dock = DockStyle.Top;
            field.Required = Required;
            // Messages from each field are raised again as this page's FieldMessage.
            field.FieldSendMessage += this.DoFieldSendMessage;
            if (ListItems != null)
                field.ListItems = ListItems;

            this.Controls.Add(field);
            // BringToFront moves the field to index 0. Top docking lays out from the highest
            // index, so fields appear top to bottom in the order added.
            field.BringToFront();
            return field;
        }

        private void DoFieldSendMessage(IFormField Sender, string Message, object Args)
        {
            // The message is dropped when nothing subscribes.
            if ((this.FieldMessage != null)) {
                this.FieldMessage(Sender, Message, Args);
            }
        }
    }
}
