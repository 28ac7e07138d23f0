/*
 * Holds the metadata of one table field, such as captions, defaults, pick lists and grid and form
 * settings, and exposes it as attributed properties that a property grid can edit. A field is
 * built in one of two ways. The public constructor copies values from a metadata row view and
 * merges in the schema column's type, maximum length and nullability. MetadataLoad reads one
 * MDFields row through the engine and keeps that row, so MetadataSave can write the edited backing
 * fields back into it and hand it to an engine. FormFieldTypeConverter and ExtMetadataEditor
 * supply the property grid's dropdown and modal dialog for two of these properties.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using SYTAREX.Services;
using System.Windows.Forms.Design;
using SYTAREX.UI;
using SYTAREX.DataUI.MetadataEditors;

namespace SYTAREX.Data
{
	/// <summary>
	/// Describes the metadata of a single table field.
	/// </summary>
	public class MetadataField
	{
		// ================================================
		// Backing fields

		internal string _strName;
		
		internal string _strTableName;
		
		internal string _strCaption;

        internal string _strPickList;
		
		internal string _strDescription;

		internal bool _blnRequired;

		internal string _strDefaultValue;

		/// <summary>
		/// Defaults to 1000. The public constructor replaces it with the schema column's MaxLength
		/// when it finds a string column of that name, and that value is -1 if the schema sets no
		/// limit.
		/// </summary>
		private int _intMaxLength=1000;
		[Browsable(true)]
        [ReadOnly(false)]
		[Category("Data")]
        [Bindable(false)]
		[Description("Specifies the maximum length value that can be entered into the field")]
        [DesignOnly(false)]
		public int MaxLength
		{
			get{return _intMaxLength;}
			set{_intMaxLength=value;}
		}

		/// <summary>
		/// Starts empty. The constructor and MetadataLoad write the stored format straight into
		/// this field, so they skip the Currency translation in the setter.
		/// </summary>
		private string _strFormat = "";
		[Browsable(true)]
        [ReadOnly(false)]
		[Category("Table Grid")]
        [Bindable(false)]
		[Description("The name of the table.")]
        [DesignOnly(false)]
		public string GridFormat
		{
			get{return _strFormat;}
			set
			{
				_strFormat=value;
				// The literal Currency is stored as the pattern 0.00. Setting GridFormat to
				// Currency and then reading it back returns 0.00.
				if(_strFormat == "Currency")
					_strFormat = "0.00";
			}
		}

		[Browsable(false)]
		public bool TableHidden
		{
			// True only for a field the grid fetches but does not show. For example,
			// AlwaysSelect=true with ShowColumn=false gives true, while AlwaysSelect=true with
			// ShowColumn=true gives false.
			get{return AlwaysSelect==true && ShowColumn==false;}
		}


		internal bool _blnShowFilter;
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Table Grid")]
        [Bindable(false)]
        [Description("Specifies whether or not the field is displayed in the filter box.")]
        [DesignOnly(false)]
		public bool ShowFilter
		{
			get{return _blnShowFilter;}
			set{_blnShowFilter=value;}
		}

		internal bool _blnShowColumn;
		[Browsable(true)]
        [ReadOnly(false)]
		[Category("Table Grid")]
        [Bindable(false)]
		[Description("Specifies whether or not the field is displayed in the table gridselec.")]
        [DesignOnly(false)]
		public bool ShowColumn
		{
			get{return _blnShowColumn;}
			set{_blnShowColumn=value;}
		}

		internal string _strFormFieldType = "";
		/// <summary>
		/// The TypeConverter offers a dropdown list of control type names. Because that list is not
		/// exclusive, any other string can still be typed in.
		/// </summary>
		[Browsable(true)]
        [ReadOnly(false)]
		[Category("FormPage")]
        [Bindable(false)]
		[Description("Specifies the ProgID of the control to use in the form editor.")]
        [DesignOnly(false)]
        [TypeConverter(typeof(FormFieldTypeConverter))]
		public string FormFieldType
		{
			get{return _strFormFieldType;}
			set{_strFormFieldType=value;}
		}

		private string _strExtMetadata="";
		/// <summary>
		/// The Editor attribute makes the property grid open ExtMetadataEditor's modal dialog to
		/// edit this string.
		/// </summary>
		[Browsable(true)]
        [ReadOnly(false)]
		[Category("FormPage")]
		[Description("Specifies the extended metadata.")]
        [Bindable(false)]
        [DesignOnly(false)]
        [Editor(typeof(ExtMetadataEditor),typeof(UITypeEditor))]
		public string ExtMetadata
		{
			get{return _strExtMetadata;}
			set{_strExtMetadata=value;}
		}

		/// <summary>
		/// Specifies the group name for the field.
		/// </summary>
		private string _strGroup = "";
		/// <summary>
		/// Carries no attributes, so the property grid lists it with default settings. Neither the
		/// constructors nor MetadataLoad or MetadataSave read or write it.
		/// </summary>
		public string GroupName
		{
			get{return _strGroup;}
			set{_strGroup = value;}
		}

        private bool _blnAlwaysSelect;
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Table Grid")]
        [Bindable(false)]
        [Description("Specifies whether or not the field should be selected in the table grid even if it is not displayed.")]
        [DesignOnly(false)]
        public bool AlwaysSelect
        {
            get { return _blnAlwaysSelect; }
            set { _blnAlwaysSelect = value; }
        }       


        internal string _strImportMap = "";
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Misc")]
        [Bindable(false)]
        [Description("The name of the columnn or attribute name in an external data source that the data can be imported from.")]
        [DesignOnly(false)]
        public string ImportMap
        {
            get { return _strImportMap; }
            set { _strImportMap = value; }
        }

        private bool _blnReadOnly;
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Data")]
        [Bindable(false)]
        [Description("Specifies if the field should be locked from user edits or not.")]
        [DesignOnly(false)]
        public bool ReadOnly
        {
            get { return _blnReadOnly; }
            set { _blnReadOnly = value; }
        }

        internal string _strEquation = "";
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Data")]
        [Bindable(false)]
        [Description("Specifies an equation used to calculate field values.  The equation may reference other fields using [fieldname].")]
        [DesignOnly(false)]
        public string Equation
        {
            get { return _strEquation; }
            set { _strEquation = value; }
        }

        /// <summary>
        /// Set only by the public constructor, when the table's SecondaryKey names this field. It
        /// is hidden from the property grid and is not part of MetadataLoad or MetadataSave.
        /// </summary>
        internal bool _blnIsSecondaryKey;
        [Browsable(false)]
        [ReadOnly(false)]
        [Category("Misc")]
        [Bindable(false)]
        [Description("Specifies an equation used to calculate field values.  The equation may reference other fields using [fieldname].")]
        [DesignOnly(false)]
        public bool IsSecondaryKey
        {
            get { return _blnIsSecondaryKey; }
            set { _blnIsSecondaryKey = value; }
        }

		/// <summary>
		/// Indicates whether or not the value should be copied when a new record is created.
		/// </summary>
		internal bool _blnRetainValue;
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Data")]
        [Bindable(false)]
        [Description("Defines if the most recent value should be retained as the new default value.")]
        [DesignOnly(false)]
        public bool RetainValue
        {
            get { return _blnRetainValue; }
            set { _blnRetainValue = value; }
        }

		/// <summary>
		/// Indicates whether or not the server should write entries in the event log when an edit is detected.
		/// </summary>
		internal bool _blnLogEdits;
        [Browsable(true)]
        [ReadOnly(false)]
        [Category("Data")]
        [Bindable(false)]
        [Description("Specifies whether or not the data binder should create event log entries when this field is edited.")]
        [DesignOnly(false)]
        public bool LogEdits
        {
            get { return _blnLogEdits; }
            set { _blnLogEdits = value; }
        }


        /// <summary>
        /// The cache the field was loaded through. While it is null, Table returns null and
        /// PickListValues returns an empty array.
        /// </summary>
        private MetadataCache _Metadata;

        /// <summary>
        /// The CLR type of the schema column. Only the public constructor sets it, and only when
        /// the schema has a column with this name; otherwise it stays null and DataFieldType falls
        /// through to String.
        /// </summary>
        internal System.Type _DataType;

        /// <summary>
        /// Maps the schema type to a UI field kind, checking in this order. DateTime gives Date. An
        /// int, Int16 or Int32 column whose name contains date in any case gives DateAsNumber. Bool
        /// gives Bool. Other integer and floating types give Number. Everything else gives String,
        /// including decimal and a null type. For example, an Int32 column named StartDate yields
        /// DateAsNumber, while an Int64 column named StartDate yields Number.
        /// </summary>
        public SYTAREX.UI.FieldTypes DataFieldType {
            get
            {
                if(_DataType == typeof(DateTime)) {
                    return FieldTypes.Date;
                }
                // This name test runs before the general numeric test, so it wins for these three
                // integer types.
                if(this.Name.ToLower().Contains("date"))
                    if(_DataType == typeof(int) || _DataType == typeof(Int16) || _DataType == typeof(Int32))
                        return FieldTypes.DateAsNumber;
                        
                if(_DataType == typeof(bool)) {
                    return FieldTypes.Bool;
                }
                else if(_DataType == typeof(int) || _DataType == typeof(Int16) || _DataType == typeof(Int32) ||
                   _DataType == typeof(Int64) || _DataType == typeof(float) || _DataType == typeof(double)) {
                    return FieldTypes.Number;
                }
                return FieldTypes.String;
            }
        }

        /// <summary>
        /// Contains the MDFields row loaded by MetadataLoad.
        /// </summary>
        private DataRow _dr;

		/// <summary>
		/// Creates a MetadataField from a metadata row and the table schema.
		/// </summary>
		public MetadataField(MetadataCache Metadata,MetadataTable table,DataTable tableSchema,DataRowView dr)
		{
            // Starts as true so that a field missing from the schema is not forced to Required.
            bool blnSchemaAllowsDBNulls = true;
            try {
                // TableName and Name are read first because the schema lookup below keys on Name.
                this.TableName = SafeDataCaster.ToString(dr["TableName"], "");
                this.Name=SafeDataCaster.ToString(dr["FieldName"], "");

                // Schema facts are applied only when a column with this name exists. Otherwise
                // MaxLength stays 1000 and _DataType stays null.
                if(tableSchema.Columns.Contains(this.Name)) {
                    DataColumn c = tableSchema.Columns[this.Name];

                    if(c.DataType == typeof(string)) {
                        // Only string columns override MaxLength; other column types keep the 1000
                        // default.
                        this._intMaxLength = c.MaxLength;
                    }

                    blnSchemaAllowsDBNulls = tableSchema.Columns[this.Name].AllowDBNull;
                    this._DataType = c.DataType;
                }

                this.Caption = SafeDataCaster.ToString(dr["Caption"], "");
                this.DefaultValue = SafeDataCaster.ToString(dr["DefaultValue"], "");
                this.Description = SafeDataCaster.ToString(dr["Description"], "");
                this.PickList = SafeDataCaster.ToString(dr["PickList"], "");
                // Written to the backing field, so a stored Currency value is kept as is rather
                // than converted.
                this._strFormat = SafeDataCaster.ToString(dr["GridFormat"], "");
                // A column whose schema rejects DBNull forces Required on, whatever the row says.
                // For example, Required=false with AllowDBNull=false yields true.
                this.Required = SafeDataCaster.ToBool(dr["Required"], false) || blnSchemaAllowsDBNulls == false;
                this.ShowFilter = SafeDataCaster.ToBool(dr["ShowFilter"], false);
                this.ShowColumn = SafeDataCaster.ToBool(dr["ShowColumn"], false);
                this.FormFieldType = SafeDataCaster.ToString(dr["FormFieldType"], "");
                this.ExtMetadata = SafeDataCaster.ToString(dr["ExtMetadata"], "");
                // These columns are optional in the view. Each one is read only when the view's
                // table has it; otherwise the property keeps its default, which is an empty string
                // or false.
                if(dr.DataView.Table.Columns.Contains("ImportMap"))
                    this.ImportMap = SafeDataCaster.ToString(dr["ImportMap"], "");
                if(dr.DataView.Table.Columns.Contains("RetainValue"))
				    this.RetainValue=SafeDataCaster.ToBool(dr["RetainValue"],false);
                if(dr.DataView.Table.Columns.Contains("ReadOnly"))
                    this.ReadOnly = SafeDataCaster.ToBool(dr["ReadOnly"], false);
                if(dr.DataView.Table.Columns.Contains("LogEdits"))
                    this.LogEdits = SafeDataCaster.ToBool(dr["LogEdits"], false);
                if(dr.DataView.Table.Columns.Contains("AlwaysSelect")) {
                    this.AlwaysSelect = SafeDataCaster.ToBool(dr["AlwaysSelect"], false);
                }
                if(dr.DataView.Table.Columns.Contains("Equation")) {
                    this.Equation = SafeDataCaster.ToString(dr["Equation"], "");
                }


                // Case-insensitive match, so a SecondaryKey of customerid marks a field named
                // CustomerID.
                this._blnIsSecondaryKey = String.Compare(table.SecondaryKey, this.Name, true) == 0;
              
				// Assigned after every read above. If any of those reads throws, the cache stays
				// null, so Table returns null and PickListValues returns an empty array.
				_Metadata=Metadata;
			}
			catch(Exception ex)
			{

			}
		}

        /// <summary>
        /// Should only be called by the class.  Use MetadataField.MetadataLoad(MetadataCache Metadata,string TableName,string FieldName) to load a field from the database.
        /// </summary>
        private MetadataField(MetadataCache metadata)
        {
            // Only records the cache. MetadataLoad then fills in the row and every other value.
            _Metadata = metadata;
        }

        /// <summary>
        /// Returns the MetadataTable for the table this field belongs to.  Null is returned if the database MetadataCache wasn't used to load the field metadata.
        /// </summary>
        public MetadataTable Table
        {
            get
            {
                if (_Metadata != null)
                {
                    // Looks the owning table up by name through the cache on every read.
                    return _Metadata.Table(_strTableName);
                }

                return null;
            }
        }


		#region Properties

		[Category("Data")]
        [Bindable(false)]
		[Description("The caption that will be used to annotate the table.")]
        [ReadOnly(false)]
        [Browsable(true)]
		[DesignOnly(false)]
        
		public string Caption
		{
			get{return _strCaption;}
			set{_strCaption=value;}
		}

		[Category("_Key")]
        [Bindable(false)]
		[Description("The name of the field.")]
        [ReadOnly(true)]
        [Browsable(true)]
		[DesignOnly(false)]
		public string Name
		{
			get{return _strName;}
			set{_strName=value;}
		}

		[Category("Data")]
        [Bindable(false)]
		[Description("The description of the table.  This is a detailed description of what the table stores.")]
        [ReadOnly(false)]
        [Browsable(true)]
		[DesignOnly(false)]
		public string Description
		{
			get{return _strDescription;}
			set{_strDescription=value;}
		}

		[Category("Data")]
        [Bindable(false)]
		[Description("The description of the table.  This is a detailed description of what the table stores.")]
        [ReadOnly(false)]
        [Browsable(true)]
		[DesignOnly(false)]
		public string PickList
		{
			get{return _strPickList;}
			set{_strPickList=value;}
		}
        
        /// <summary>
        /// Returns an array of values belonging to the pick list.  An empty array is returned if no pick list exists.
        /// </summary>
        [Browsable(false)]
        public String[] PickListValues {
            get {
               // Asks the cache's engine for the values on every read, passing false as the second
               // argument. Without a cache it returns a new empty array.
               if(_Metadata == null) {
                   return new String[]{};
               }
               return _Metadata.Engine.PickListValues(this, false);
            }
        }


		[Category("_Key")]
        [Bindable(false)]
		[Description("The name of the table.")]
        [ReadOnly(true)]
        [Browsable(true)]
		[DesignOnly(false)]
		public string TableName
		{
			get{return _strTableName;}
			set{_strTableName=value;}
		}

		[Category("Data")]
        [Bindable(false)]
		[Description("Specifies if the fields must be populated in the user interface.")]
        [ReadOnly(false)]
        [Browsable(true)]
		[DesignOnly(false)]
		public bool Required
		{
			get{return _blnRequired;}
			set{_blnRequired=value;}
		}

		[Category("Data")]
        [Bindable(false)]
		[Description("The default value for new records.  Special values include: %useruuid%, %username%, %userfullname%, %useremail%, %now% ")]
        [ReadOnly(false)]
        [Browsable(true)]
		[DesignOnly(false)]
		public string DefaultValue
		{
			get{return _strDefaultValue;}
			set{_strDefaultValue=value;}
		}


		#endregion
        /// <summary>
        /// Loads a MetadataField from the MDFields table for editing.
        /// </summary>
        /// <param name="Metadata"></param>
        /// <param name="TableName"></param>
        /// <param name="FieldName"></param>
        public static MetadataField MetadataLoad(MetadataCache Metadata, string TableName, string FieldName)
        {
            // Built through the private constructor, so no schema is consulted. MaxLength stays
            // 1000 and _DataType stays null, which makes DataFieldType return String.
            MetadataField mdf = new MetadataField(Metadata);

            // Fetches the single MDFields row matching the table and field, with the two names
            // bound to the parameters in order. The row is kept in _dr because MetadataSave later
            // writes into this same row.
            mdf._dr = Metadata.Engine.ExecuteRowReader(
                                "select * from MDFields where TableName=@TableName and FieldName=@FieldName",
                                "MDFields",
                                TableName, FieldName);

            // Name and TableName come from the arguments, not from the row.
            mdf._strName = FieldName;
            mdf._strTableName = TableName;

            mdf._strCaption = SafeDataCaster.ToString(mdf._dr["Caption"], "");
            mdf._strDescription = SafeDataCaster.ToString(mdf._dr["Description"], "");
            // Only the stored flag is used here; the public constructor's rule that a non-nullable
            // schema column forces Required does not apply.
            mdf._blnRequired = SafeDataCaster.ToBool(mdf._dr["Required"], false);
            mdf._blnShowFilter = SafeDataCaster.ToBool(mdf._dr["ShowFilter"], false);
            mdf._blnShowColumn = SafeDataCaster.ToBool(mdf._dr["ShowColumn"], false);
            mdf._strDefaultValue = SafeDataCaster.ToString(mdf._dr["DefaultValue"], "");
            mdf._strPickList = SafeDataCaster.ToString(mdf._dr["PickList"], "");
            // Read into the backing field, so the stored format is kept unchanged.
            mdf._strFormat = SafeDataCaster.ToString(mdf._dr["GridFormat"], "");
            mdf._strFormFieldType = SafeDataCaster.ToString(mdf._dr["FormFieldType"], "");
            mdf._strExtMetadata = SafeDataCaster.ToString(mdf._dr["ExtMetadata"], "");
            // AlwaysSelect and ImportMap are read without a check, so the MDFields row must have
            // those columns. The four columns below are checked first and keep their defaults when
            // absent.
            mdf._blnAlwaysSelect = SafeDataCaster.ToBool(mdf._dr["AlwaysSelect"], false);
            mdf._strImportMap = SafeDataCaster.ToString(mdf._dr["ImportMap"], "");
            if (mdf._dr.Table.Columns.Contains("ReadOnly"))
            {
                mdf._blnReadOnly = SafeDataCaster.ToBool(mdf._dr["ReadOnly"], false);
            }
            if (mdf._dr.Table.Columns.Contains("Equation"))
            {
                mdf._strEquation = SafeDataCaster.ToString(mdf._dr["Equation"], "");
            }
            if (mdf._dr.Table.Columns.Contains("RetainValue"))
                mdf._blnRetainValue = SafeDataCaster.ToBool(mdf._dr["RetainValue"], false);
            if (mdf._dr.Table.Columns.Contains("LogEdits"))
                mdf._blnLogEdits = SafeDataCaster.ToBool(mdf._dr["LogEdits"], false);

            return mdf;
        }

        /// <summary>
        /// Saves changes to the metadata internal to MetadataField
        /// </summary>
        /// <param name="metadata"></param>
        public void MetadataSave(MetadataCache metadata)
        {
            // Requires a field obtained from MetadataLoad, because only that path sets _dr; the
            // public constructor leaves it null.
            _dr["Caption"] = this._strCaption;
            _dr["Description"] = this._strDescription;
            _dr["Required"] = this._blnRequired;
            _dr["ShowFilter"] = this._blnShowFilter;
            _dr["ShowColumn"] = this._blnShowColumn;
            _dr["DefaultValue"] = this._strDefaultValue;
            _dr["PickList"] = this._strPickList;
            // Read through the property. A value set to Currency has already been stored as 0.00.
            _dr["GridFormat"] = this.GridFormat;
            _dr["FormFieldType"] = this.FormFieldType;
            _dr["ExtMetadata"] = this.ExtMetadata;
            _dr["AlwaysSelect"] = this.AlwaysSelect;
            _dr["ImportMap"] = this.ImportMap;
            // Optional columns are written only when the loaded row's table has them, matching the
            // checks in MetadataLoad.
            if (_dr.Table.Columns.Contains("ReadOnly"))
                _dr["ReadOnly"] = this.ReadOnly;
            if (_dr.Table.Columns.Contains("Equation"))
                _dr["Equation"] = this.Equation;
            if (_dr.Table.Columns.Contains("RetainValue"))
                _dr["RetainValue"] = this.RetainValue;
            if(_dr.Table.Columns.Contains("LogEdits"))
                _dr["LogEdits"] = this.LogEdits;

            // The assignments above only change the in-memory row. This call hands the row to the
            // engine of the cache passed in, not the stored one, with null and false as its
            // further arguments.
            metadata.Engine.UpdateDataRow(_dr, null, false);
        }

        /// <summary>
        /// Lets the cache be replaced after construction. Table and PickListValues use whatever
        /// value is set here.
        /// </summary>
        public MetadataCache Metadata {
            get {
                return _Metadata;
            }
            set {
                _Metadata = value;
            }
        }

	}

    /// <summary>
    /// Wraps access to a list of available form field control names
    /// </summary>
    public class FormFieldTypeConverter : StringConverter
    {
        /// <summary>
        /// Returning true makes the property grid show a dropdown for FormFieldType.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {

            // Builds a new collection on each call from a fixed list of type names. Some names
            // include an assembly name after a comma.
            return new TypeConverter.StandardValuesCollection
                      (new String[] {
                                      "SYTAREX.DataUI.FormPageFields.FieldText",
                                      "SYTAREX.DataUI.FormPageFields.FieldNumeric",
                                      "SYTAREX.DataUI.FormPageFields.FieldNumericAlignRight",
                                      "SYTAREX.DataUI.FormPageFields.FieldMemo",
                                      "SYTAREX.DataUI.FormPageFields.FieldDate",
                                      "SYTAREX.DataUI.FormPageFields.FieldCombo",
                                      "SYTAREX.DataUI.FormPageFields.FieldList",
                                      "SYTAREX.DataUI.FormPageFields.FieldImage",
                                      "SYTAREX.DataUI.FormPageFields.FieldTrueFalse",
                                      "SYTAREX.DataUI.FormPageFields.FieldCustomPicker",
                                      "SYTAREX.DataUI.FormPageFields.FieldUserInfoUUID",
                                      "SYTAREX.DataUI.FormPageFields.FieldEmployeePicker",
                                      "SYTAREX.DataUI.FormPageFields.FieldContactPicker",                                
                                      "SYTAREX.DataRecords.Blocks.FormFieldBlocks,SYTAREX.DataRecords",                               
                                      "SYTAREX.DataRecords.Equipment.FormFieldEquipment,SYTAREX.DataRecords",
                                      "SYTAREX.DataRecords.FormPageFields.FieldMap,SYTAREX.DataRecords",
                                      "SYTAREX.DataRecords.FormPageFields.FieldMaterial,SYTAREX.DataRecords",
                                      "ProControlLib.Controls.FormFieldDocumentList,ProControlLib",
                                      "ESScanBankLib.FieldDrawing,ESScanBankLib" });
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Returning false keeps the list non-exclusive, so a name not in the list can still be
            // entered.
            return false;
        }
    }

    class ExtMetadataEditor : UITypeEditor {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {

            // Modal style makes the grid show a button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Opens the parameter dictionary dialog on the current string and returns what
        /// EditParameters gives back, which becomes the new ExtMetadata value. The using block
        /// disposes the dialog afterward.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context,IServiceProvider provider,object value) {
            IWindowsFormsEditorService svc=
            (IWindowsFormsEditorService)provider.GetService(
            typeof(IWindowsFormsEditorService));

            using(frmEditParameterDictionary frm = new frmEditParameterDictionary()) {
               return frm.EditParameters((string)value);
            }
        }
    }
}
