/*
 * Holds one logical table's metadata, read from its MDTables row and MDFields rows, and exposes it
 * to a property grid. The constructors copy a cached row through Load; the one taking a table name
 * also builds the field cache at once, while the other leaves it for LoadFieldMetadat to build on
 * the first field request. MetadataLoad instead reads a live row into _dr in editor mode, and
 * property edits stay in the fields until MetadataSave copies them back and asks the engine to
 * update the row. Optional MDTables columns are read and written only when the row's table has
 * them.
 */
using System;
using System.Data;
using System.Runtime.Remoting.Messaging;
using SYTAREX.Services;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using SYTAREX.Data.Properties;

namespace SYTAREX.Data
{
    public partial class MetadataTable
    {
        internal string _strName;
        /// <summary>
        /// Starts empty because both loaders set it only when the CaptionFieldName column exists.
        /// </summary>
        internal string _strCaptionFieldName = "";
        internal string _strCaption;
        internal string _strCaptionFormat;
        internal string _strDescription;
        internal string _strSingular;
        internal string _strPlural;
        internal string _strViewName;
        internal string _strGridCriteria;
        internal string _strStateMachineXML;
        internal string _strActionRoles;
        internal bool _blnGridAutoFetch;
        internal string _strSumFields;
        /// <summary>
        /// Stays empty on objects built by the constructors, since only MetadataLoad reads
        /// RecordDetailFormProgID.
        /// </summary>
        internal string _strRecordDetailFormProgID = "";
        /// <summary>
        /// Every instance starts with the shared TableGlyph resource; no loader in this class
        /// replaces it.
        /// </summary>
        internal Bitmap _bmpGlyph = Resources.TableGlyph;
        /// <summary>
        /// Set only by MetadataLoad, from the MDType column its query derives; it stays false on
        /// objects from the constructors.
        /// </summary>
        internal bool _blnIsView;
        /// <summary>
        /// These start as empty strings so a row lacking the optional column leaves an empty value
        /// rather than null; SchemaTableName reads Length on _strPhysicalTableName and depends on
        /// this.
        /// </summary>
        internal string _strPhysicalTableName = "";
        internal string _strPhysicalTableFilter = "";
        internal string _strVTableNameColumn = "";
        internal string _strParseFormat = "";
        internal string _strSecondaryKey = "";
        internal string _strImageKey = "";
        private string _strGroupBy = "";
        /// <summary>
        /// True only for objects from MetadataLoad; LoadFieldMetadat passes it on to the PCache
        /// select.
        /// </summary>
        internal bool _blnEditorMode;

        /// <summary>
        /// Parsed form of _strActionRoles keyed by action; only Load fills it through
        /// LoadActionRoles, so setting ActionRoles or building the object with MetadataLoad leaves
        /// it as it was.
        /// </summary>
        internal Dictionary<string, string[]> _colActionRoles = new Dictionary<string, string[]>();
        /// <summary>
        /// Field cache keyed by field name; a second MDFields row with the same name makes
        /// Dictionary.Add throw during loading.
        /// </summary>
        internal Dictionary<string, MetadataField> _colFields = new Dictionary<string, MetadataField>();
        /// <summary>
        /// Field, Fields, FilterFields, TableFields, FieldExists and DialogFields check this before
        /// reading _colFields, and call LoadFieldMetadat when it is false.
        /// </summary>
        internal bool _blnFieldsLoaded;
        /// <summary>
        /// Live MDTables row kept only by MetadataLoad; MetadataSave writes into it, so objects
        /// from the constructors have no row to save into.
        /// </summary>
        internal DataRow _dr;
        public MetadataCache Metadata;

        /// <summary>
        /// Used only by MetadataLoad, which fills the fields itself instead of going through Load.
        /// </summary>
        private MetadataTable()
        {
        }

        /// <summary>
        /// Loads the table row and all its fields at once; throws when MDTables has no row for
        /// TableName.
        /// </summary>
        public MetadataTable(MetadataCache Metadata, string TableName)
        {
            this.Metadata = Metadata;
            // The row is looked up in the engine's PCache by TableName; the fourth argument is
            // false here, while LoadFieldMetadat passes the editor-mode flag.
            DataView dvTable = Metadata.Engine.PCache.Select("MDTables", string.Format("TableName='{0}'", TableName), "",
                                                             false);
            if (dvTable.Count == 0)
            {
                throw new Exception(string.Format("{0} does not have necessary Metadata", TableName));
            }
            // Stored before SchemaTableName is read below, since it falls back to this name when
            // no physical table is set.
            _strName = TableName;
            Load(dvTable[0]);

            // This must follow Load, which sets _strPhysicalTableName; a VTable therefore takes
            // its column schema from the physical table while its fields are still selected by the
            // logical name.
            DataTable dtSchema = Metadata.Engine.TableSchema(SchemaTableName);
            DataView dv = Metadata.Engine.PCache.Select("MDFields", string.Format("TableName='{0}'", TableName),
                                                        "Ordinal", false);
            // Rows arrive sorted by Ordinal and are added to the cache in that order, each built
            // with the same schema table.
            foreach (DataRowView r in dv)
            {
                MetadataField mdField = new MetadataField(Metadata, this, dtSchema, r);
                _colFields.Add(mdField.Name, mdField);
            }
            // Marking the cache loaded keeps the lazy accessors from calling LoadFieldMetadat,
            // whose Add calls would throw on the names already present.
            _blnFieldsLoaded = true;
        }

        /// <summary>
        /// Copies only the table row; fields are loaded on first use by the accessors. TableName
        /// must hold a string or the cast throws.
        /// </summary>
        public MetadataTable(MetadataCache Metadata, DataRowView drMDTable)
        {
            this.Metadata = Metadata;
            _strName = (string) drMDTable["TableName"];
            Load(drMDTable);
        }

        /// <summary>
        /// Builds the field cache on demand with the same steps as the name constructor's field
        /// loop, but filtered by Name and passing _blnEditorMode to the PCache select. Callers
        /// invoke it only while _blnFieldsLoaded is false.
        /// </summary>
        private void LoadFieldMetadat()
        {
            DataTable dtSchema = Metadata.Engine.TableSchema(SchemaTableName);
            DataView dv = Metadata.Engine.PCache.Select("MDFields", string.Format("TableName='{0}'", Name), "Ordinal",
                                                        _blnEditorMode);
            foreach (DataRowView r in dv)
            {
                MetadataField mdField = new MetadataField(Metadata, this, dtSchema, r);
                _colFields.Add(mdField.Name, mdField);
            }
            _blnFieldsLoaded = true;
        }

        /// <summary>
        /// Required columns go through ToString, so DBNull becomes an empty string, while
        /// GridAutoFetch is cast directly and throws on DBNull. Each optional column is checked
        /// with Columns.Contains first, so a row from a table without it keeps the field's initial
        /// value.
        /// </summary>
        private void Load(DataRowView dr)
        {
            _strCaption = dr["Caption"].ToString();
            _strCaptionFormat = SafeDataCaster.ToString(dr["CaptionFormat"], "");
            _strDescription = dr["Description"].ToString();
            _strSingular = dr["Singular"].ToString();
            _strPlural = dr["Plural"].ToString();
            _strViewName = dr["ViewName"].ToString();
            _strGridCriteria = dr["GridCriteria"].ToString();
            _strStateMachineXML = dr["StateMachine"].ToString();
            _blnGridAutoFetch = (bool) dr["GridAutoFetch"];
            _strSumFields = dr["SumFields"].ToString();
			
			if(dr.DataView.Table.Columns.Contains("CaptionFieldName"))
				_strCaptionFieldName = SafeDataCaster.ToString(dr["CaptionFieldName"], "");
			
            // The raw string and the parsed dictionary are set together only here.
            if (dr.DataView.Table.Columns.Contains("ActionRoles"))
            {
                _strActionRoles = SafeDataCaster.ToString(dr["ActionRoles"], "");
                _colActionRoles = LoadActionRoles(_strActionRoles);
            }
            if (dr.DataView.Table.Columns.Contains("PhysicalTableName"))
                _strPhysicalTableName = SafeDataCaster.ToString(dr["PhysicalTableName"], "");
            if (dr.DataView.Table.Columns.Contains("PhysicalTableFilter"))
                _strPhysicalTableFilter = SafeDataCaster.ToString(dr["PhysicalTableFilter"], "");
            if (dr.DataView.Table.Columns.Contains("VTableNameColumn"))
                _strVTableNameColumn = SafeDataCaster.ToString(dr["VTableNameColumn"], "");
            if (dr.DataView.Table.Columns.Contains("ParseFormat"))
                _strParseFormat = SafeDataCaster.ToString(dr["ParseFormat"], "");
            if (dr.DataView.Table.Columns.Contains("SecondaryKeyField"))
                _strSecondaryKey = SafeDataCaster.ToString(dr["SecondaryKeyField"], "");
            if (dr.DataView.Table.Columns.Contains("ImageKey"))
                _strImageKey = SafeDataCaster.ToString(dr["ImageKey"], "");
            if (dr.DataView.Table.Columns.Contains("GroupColumns"))
                _strGroupBy = SafeDataCaster.ToString(dr["GroupColumns"], "");
        }


        /// <summary>
        /// Splits the semicolon list into entries and each entry at its first colon. Example:
        /// "Edit:admin,clerk;Delete:admin" gives Edit -&gt; [admin, clerk] and Delete -&gt;
        /// [admin]. Entries without a colon, such as the empty entry after a trailing semicolon or
        /// an empty input, are skipped; roles are not trimmed, so "Edit: admin" yields " admin",
        /// and "A:b:c" yields action A with the single role "b:c".
        /// </summary>
        internal static Dictionary<string, string[]> LoadActionRoles(string ActionRoles)
        {
            Dictionary<string, string[]> ar = new Dictionary<string, string[]>();
            string[] strARList = ActionRoles.Split(';');
            foreach (string strAR in strARList)
            {
                if (strAR.Contains(":"))
                {
                    string strAction = strAR.Substring(0, strAR.IndexOf(':'));
                    string[] strRoles = strAR.Substring(strAR.IndexOf(':') + 1).Split(',');
                    // A repeated action name makes Add throw, and the exception leaves Load
                    // uncaught.
                    ar.Add(strAction, strRoles);
                }
            }
            return ar;
        }

        #region public properties

		/// <summary>
		/// The converter offers this table's field names in a drop-down while still accepting typed
		/// text.
		/// </summary>
		[TypeConverter(typeof(SecondaryKeyConverter))]
		[Category("_Key"), Description("The name of the field that represents the secondary key for the table.  The primary key for the table should always be UUID"), Browsable(true), Bindable(false), ReadOnly(false)]
		[DesignOnly(false)]
		public string SecondaryKey
		{
			get { return _strSecondaryKey; }
			set { _strSecondaryKey = value; }
		}
		/// <summary>
        /// This is the comma seperated list of columns by which to group the data in the table grid
        /// </summary>
		[Category("Table Grid"), Browsable(true), Description("Specisies the columns to group the table content into by default"), DesignOnly(false), ReadOnly(false), Bindable(false)]
        public string GroupBy
        {
            get { return _strGroupBy; }
            set { _strGroupBy = value; }
        }

        /// <summary>
        /// Always reports UUID; with no setter and ReadOnly(true), the converter's drop-down cannot
        /// change it.
        /// </summary>
        [TypeConverter(typeof (SecondaryKeyConverter))]
        [Category("_Key"), Description("The name of the field that represents the primary key for the table.  The primary key for the table should always be UUID"), Browsable(true), Bindable(false)]
        [ReadOnly(true),
        DesignOnly(true)]
        public string PrimaryKey
        {
            get { return "UUID"; }
        }

        [Category("_Key"), Description("The name of the table.")]
        [ReadOnly(true),
        DesignOnly(false),
        Browsable(true), Bindable(false)]
        public string Name
        {
            get { return _strName; }
            // The grid shows Name read-only, but code can still rename the object here;
            // SchemaTableName and the lazy field load then use the new name.
            set { _strName = value; }
        }

        [Category("Presentation"), Description("The caption that will be used to annotate the table.")]
        [Browsable(true), Bindable(false)]
        [ReadOnly(false)]
        [DesignOnly(false)]
        public string Caption
        {
            get { return _strCaption; }
            set { _strCaption = value; }
        }

        [Category("Presentation"), Description("The description of the table.  This is a detailed description of what the table stores.")]
        [ReadOnly(false),
        Browsable(true),
        DesignOnly(false), Bindable(false)]
        public string Description
        {
            get { return _strDescription; }
            set { _strDescription = value; }
        }

        [Category("Presentation"), Description("The singular caption of the table.")]
        [Browsable(true), ReadOnly(false),
        DesignOnly(false), Bindable(false)]
        public string Singular
        {
            get { return _strSingular; }
            set { _strSingular = value; }
        }

        [Category("Presentation"), Description("The plural caption of the table.")]
        [Browsable(true), ReadOnly(false),
        DesignOnly(false), Bindable(false)]
        public string Plural
        {
            get { return _strPlural; }
            set { _strPlural = value; }
        }


        [Category("Table Grid"), Description("The name of the view that is used to present related information about the table the user.")]
        [Browsable(true), ReadOnly(false),
        Bindable(false),
        DesignOnly(false)]
        public string ViewName
        {
            get { return _strViewName; }
            set { _strViewName = value; }
        }


        [Category("Table Grid"), Description("The name of the table.")]
        [Browsable(true),Bindable(false),
        DesignOnly(false)]
        [ReadOnly(false)]
        public string GridCriteria
        {
            get { return _strGridCriteria; }
            set { _strGridCriteria = value; }
        }

        [Category("Parameters"), Description("The list of actions and the roles required to perform them.  \ne.g: Action1:role1,role2;Action2:role1,role3")]
        [Browsable(true),ReadOnly(false),
        DesignOnly(false), Bindable(false)]
        [Editor(typeof(ActionRolesEditor), typeof(UITypeEditor))]
        public string ActionRoles
        {
            get { return _strActionRoles; }
            // Setting this changes only the raw string; GetActionRoles keeps answering from the
            // dictionary Load parsed.
            set { _strActionRoles = value; }
        }


        [Category("Table Grid"), Description("The name of the table.")]
        [Browsable(true),
        DesignOnly(false), Bindable(false)]
        [ReadOnly(false)]
        public bool GridAutoFetch
        {
            get { return _blnGridAutoFetch; }
            set { _blnGridAutoFetch = value; }
        }


        [Category("Parameters"), Description("The name of the table.")]
        [Browsable(true),
        DesignOnly(false), Bindable(false)]
        [Editor(typeof(StateXmlEditor), typeof(UITypeEditor))]
        [ReadOnly(false)]
        public string StateMachineXml
        {
            get { return _strStateMachineXML; }
            set { _strStateMachineXML = value; }
        }

        [Category("Table Grid"), Description("A comma seperated list of fields to sum.")]
        [Browsable(true),
        DesignOnly(false), Bindable(false)]
        [ReadOnly(false)]
        public string SumFields
        {
            get { return _strSumFields; }
            set { _strSumFields = value; }
        }

        /// <summary>
        /// This is the format that the caption should take
        /// </summary>
        [Category("Record Captioning"), Description("The format for a record caption for this table."), Browsable(true), Bindable(false)]
        [ReadOnly(false),
        DesignOnly(false)]
        public string CaptionFormat
        {
            get { return _strCaptionFormat; }
            set { _strCaptionFormat = value; }
        }

		[Category("Record Captioning"), Description("The name of the field to store the formatted caption in."), Browsable(true), Bindable(false)]
		[ReadOnly(false),
		DesignOnly(false)]
		public string CaptionFieldName
		{
			get { return _strCaptionFieldName; }
			set
			{
				_strCaptionFieldName = value;
			}
		}

        [Category("Parameters"), Description("The ProdID of the impementation of baseRecordDetail the record broker will use to edit a row from this table.")]
        [Browsable(true),Bindable(false),
        DesignOnly(false)]
        [ReadOnly(false)]
        public string RecordDetailFormProgID
        {
            get { return _strRecordDetailFormProgID; }
            set { _strRecordDetailFormProgID = value; }
        }

        [Category("VTable"), Description("The name of the physical table the data is stored in.  If this parameter is blank, the table name will be used.")]
        [Browsable(true), ReadOnly(false),
        DesignOnly(false), Bindable(false)]
        public string PhysicalTableName
        {
            get { return _strPhysicalTableName; }
            set { _strPhysicalTableName = value; }
        }

        [Category("VTable"), Description("Specifies the where clause that would be used on the physical table to return only the rows relevant to the VTable.\ne.g.: IndicationType='INDWallThickness'")]
        [Browsable(true), ReadOnly(false),
        DesignOnly(false), Bindable(false)]
        public string PhysicalTableFilter
        {
            get { return _strPhysicalTableFilter; }
            set { _strPhysicalTableFilter = value; }
        }

        [Category("VTable"), Description("Specifies the column in the physical table that identifies the name of the V table.\ne.g.: IndicationType='IndicationType'")]
        [Browsable(true), ReadOnly(false),
        DesignOnly(false), Bindable(false)]
        public string VTableNameColumn
        {
            get { return _strVTableNameColumn; }
            set { _strVTableNameColumn = value; }
        }

        [Category("Parameters"), Description("The format to be used for parsing variable from a string.  Example: '{Name},{Value}'")]
        [Browsable(true), ReadOnly(false),
        DesignOnly(false), Bindable(false)]
        public string ParseFormat
        {
            get { return _strParseFormat; }
            set { _strParseFormat = value; }
        }
        #endregion

        #region private properties

        /// <summary>
        /// Name used for schema lookups: the physical table when one is set, otherwise the logical
        /// name. Example: Name "Orders" with PhysicalTableName "" gives "Orders"; with
        /// PhysicalTableName "OrderData" it gives "OrderData".
        /// </summary>
        internal string SchemaTableName
        {
            get
            {
                if (_strPhysicalTableName.Length == 0)
                    return _strName;
                return _strPhysicalTableName;
            }
        }
		[Category("Presentation"), Description("Specified the key to an image that is used to graphically represent the table."), Browsable(true), Bindable(false)]
		[ReadOnly(false),
		DesignOnly(false)]
		public string ImageKey
		{
			get { return _strImageKey; }
			set { _strImageKey = value; }
		}
        #endregion

        public void DebugFields()
        {
            foreach (MetadataField m in _colFields.Values)
            {
            }
        }

        /// <summary>
        /// An unknown action, or any action on an object from MetadataLoad, yields an empty array
        /// rather than null.
        /// </summary>
        public string[] GetActionRoles(string Action)
        {
            if (_colActionRoles.ContainsKey(Action))
                return _colActionRoles[Action];
            return new string[0];
        }

        /// <summary>
        /// Splits SumFields on commas and trims each name. Example: "Qty, Price " gives ["Qty",
        /// "Price"]; an empty string gives one empty element, not an empty array.
        /// </summary>
        public string[] GetSumFieldsList()
        {
            string[] arrFieldNames = _strSumFields.Split(',');
            for (int iCounter = 0; iCounter < arrFieldNames.Length; iCounter++)
            {
                arrFieldNames[iCounter] = arrFieldNames[iCounter].Trim();
            }
            return arrFieldNames;
        }

        /// <summary>
        /// Loads the cache if needed, then indexes it; a missing name raises KeyNotFoundException,
        /// which the catch turns into null. The catch also swallows any failure of the lazy load,
        /// so a null result does not by itself mean the field is absent.
        /// </summary>
        public MetadataField Field(string FieldName)
        {
            try
            {
                if (!_blnFieldsLoaded)
                    LoadFieldMetadat();
                return _colFields[FieldName];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Being an iterator, the lazy load runs when enumeration begins, not when Fields() is
        /// called.
        /// </summary>
        public IEnumerable<MetadataField> Fields()
        {
            if (!_blnFieldsLoaded)
                LoadFieldMetadat();
            foreach (MetadataField fieldMetadata in _colFields.Values)
                yield return fieldMetadata;
        }

        /// <summary>
        /// Keeps fields marked ShowFilter, leaving out the UUID key.
        /// </summary>
        public List<MetadataField> FilterFields()
        {
            if (!_blnFieldsLoaded)
                LoadFieldMetadat();
            List<MetadataField> fieldMetadataList = new List<MetadataField>();
            foreach (MetadataField field in _colFields.Values)
            {
                if ((field._strName != "UUID") && (field.ShowFilter))
                    fieldMetadataList.Add(field);
            }
            return fieldMetadataList;
        }

        /// <summary>
        /// Keeps non-UUID fields that are shown as a column, are marked AlwaysSelect, or have a
        /// non-empty ImportMap.
        /// </summary>
        public List<MetadataField> TableFields()
        {
            if (!_blnFieldsLoaded)
                LoadFieldMetadat();
            List<MetadataField> fieldMetadataList = new List<MetadataField>();
            foreach (MetadataField field in _colFields.Values)
            {
                if ((field._strName != "UUID")
                    && (field.ShowColumn || field.AlwaysSelect || !string.IsNullOrEmpty(field.ImportMap)))
                    fieldMetadataList.Add(field);
            }
            return fieldMetadataList;
        }

        /// <summary>
        /// The lookup uses the dictionary's default comparer, so field names match
        /// case-sensitively.
        /// </summary>
        public bool FieldExists(string FieldName)
        {
            if (!_blnFieldsLoaded)
                LoadFieldMetadat();
            return _colFields.ContainsKey(FieldName);
        }


        /// <summary>
        /// Matches ImportMap case-insensitively and returns the first hit in dictionary order. It
        /// reads _colFields without the lazy load, so on an object whose fields were never loaded
        /// it returns null.
        /// </summary>
        public MetadataField GetImportField(string ImportMap)
        {
            foreach (MetadataField objField in _colFields.Values)
            {
                if (String.Compare(objField._strImportMap, ImportMap, true) == 0)
                    return objField;
            }
            return null;
        }


        /// <summary>
        /// Builds an editor-mode object from a live MDTables row read through the engine, passing
        /// each column through SafeDataCaster so DBNull gives the stated defaults. The extra MDType
        /// column comes from the SQL Server catalog view sys.all_objects, letting _blnIsView tell
        /// tables from views. Any exception raised while reading is caught and yields null.
        /// </summary>
        public static MetadataTable MetadataLoad(DataEngine Engine, string TableName)
        {
            try
            {
                MetadataTable meta = new MetadataTable();
                meta._dr =
                    Engine.ExecuteRowReader(
                        "select *, (select type_desc from sys.all_objects where name = MDTables.TableName) as MDType from MDtables where TableName=@TableName",
                        "MDTables", TableName);
                meta._strName = TableName;
                // Editor mode is later handed to the PCache select when the fields load lazily.
                meta._blnEditorMode = true;
                meta._strCaption = SafeDataCaster.ToString(meta._dr["Caption"], "");
                meta._strCaptionFormat = SafeDataCaster.ToString(meta._dr["CaptionFormat"], "");
				if(meta._dr.Table.Columns.Contains("CaptionFieldName"))
					meta._strCaptionFieldName = SafeDataCaster.ToString(meta._dr["CaptionFieldName"], "");

                meta._strDescription = SafeDataCaster.ToString(meta._dr["Description"], "");
                meta._strSingular = SafeDataCaster.ToString(meta._dr["Singular"], "");
                meta._strPlural = SafeDataCaster.ToString(meta._dr["Plural"], "");
                meta._strViewName = SafeDataCaster.ToString(meta._dr["ViewName"], "");
                meta._strGridCriteria = SafeDataCaster.ToString(meta._dr["GridCriteria"], "");
                meta._strStateMachineXML = SafeDataCaster.ToString(meta._dr["StateMachine"], "");
                meta._blnGridAutoFetch = SafeDataCaster.ToBool(meta._dr["GridAutoFetch"], false);
                meta._strSumFields = SafeDataCaster.ToString(meta._dr["SumFields"], "");
                // Only the raw ActionRoles string is kept; unlike Load, this path does not fill
                // _colActionRoles.
                meta._strActionRoles = SafeDataCaster.ToString(meta._dr["ActionRoles"], "");
                meta._strRecordDetailFormProgID = SafeDataCaster.ToString(meta._dr["RecordDetailFormProgID"], "");
                // type_desc is compared case-insensitively with VIEW; a name with no catalog
                // object gives DBNull, hence an empty string and false.
                meta._blnIsView = (String.Compare(SafeDataCaster.ToString(meta._dr["MDType"], ""), "VIEW", true) == 0);
                if (meta._dr.Table.Columns.Contains("PhysicalTableName"))
                    meta._strPhysicalTableName = SafeDataCaster.ToString(meta._dr["PhysicalTableName"], "");
                if (meta._dr.Table.Columns.Contains("PhysicalTableFilter"))
                    meta._strPhysicalTableFilter = SafeDataCaster.ToString(meta._dr["PhysicalTableFilter"], "");
                if (meta._dr.Table.Columns.Contains("VTableNameColumn"))
                    meta._strVTableNameColumn = SafeDataCaster.ToString(meta._dr["VTableNameColumn"], "");
                if (meta._dr.Table.Columns.Contains("ParseFormat"))
                    meta._strParseFormat = SafeDataCaster.ToString(meta._dr["ParseFormat"], "");
                if (meta._dr.Table.Columns.Contains("SecondaryKeyField"))
                    meta._strSecondaryKey = SafeDataCaster.ToString(meta._dr["SecondaryKeyField"], "");
                if (meta._dr.Table.Columns.Contains("ImageKey"))
                    meta._strImageKey = SafeDataCaster.ToString(meta._dr["ImageKey"], "");
                if (meta._dr.Table.Columns.Contains("GroupColumns"))
                    meta._strGroupBy = SafeDataCaster.ToString(meta._dr["GroupColumns"], "");
                return meta;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Writes every property back into the row kept by MetadataLoad and hands it to the engine
        /// for update, so it applies only to objects from MetadataLoad. Optional columns are
        /// written only when present, mirroring how they were read. The engine comes from the
        /// Metadata argument, not from the instance's own Metadata field.
        /// </summary>
        public void MetadataSave(MetadataCache Metadata)
        {
            _dr["Caption"] = _strCaption;
            _dr["CaptionFormat"] = _strCaptionFormat;
            if (_dr.Table.Columns.Contains("CaptionFieldName"))
                _dr["CaptionFieldName"] = _strCaptionFieldName;
            _dr["Description"] = _strDescription;
            _dr["Singular"] = _strSingular;
            _dr["Plural"] = _strPlural;
            _dr["ViewName"] = _strViewName;
            _dr["GridCriteria"] = _strGridCriteria;
            _dr["StateMachine"] = _strStateMachineXML;
            _dr["GridAutoFetch"] = _blnGridAutoFetch;
            _dr["SumFields"] = _strSumFields;
            _dr["ActionRoles"] = _strActionRoles;
            _dr["RecordDetailFormProgID"] = _strRecordDetailFormProgID;
            if (_dr.Table.Columns.Contains("PhysicalTableName"))
                _dr["PhysicalTableName"] = _strPhysicalTableName;
            if (_dr.Table.Columns.Contains("PhysicalTableFilter"))
                _dr["PhysicalTableFilter"] = _strPhysicalTableFilter;
            if (_dr.Table.Columns.Contains("VTableNameColumn"))
                _dr["VTableNameColumn"] = _strVTableNameColumn;
            if (_dr.Table.Columns.Contains("ParseFormat"))
                _dr["ParseFormat"] = _strParseFormat;
            if (_dr.Table.Columns.Contains("SecondaryKeyField"))
                _dr["SecondaryKeyField"] = _strSecondaryKey;
            if (_dr.Table.Columns.Contains("ImageKey"))
                _dr["ImageKey"] = _strImageKey;
            if (_dr.Table.Columns.Contains("GroupColumns"))
                _dr["GroupColumns"] = _strGroupBy;
            Metadata.Engine.UpdateDataRow(_dr, null, false);
        }

        /// <summary>
        /// Yields non-UUID fields that have a form field type; the lazy load runs when enumeration
        /// starts.
        /// </summary>
        public IEnumerable DialogFields()
        {
            if (!_blnFieldsLoaded)
                LoadFieldMetadat();
            foreach (MetadataField objField in _colFields.Values)
                if ((objField._strFormFieldType.Length > 0) && (objField._strName != "UUID"))
                    yield return objField;
        }
    }
}
