/*
 * Keeps one metadata object per table name, fills new rows with metadata defaults, syncs the
 * metadata tables with the database schema, and fills computed columns before saving. Table
 * creates entries on first use, while LoadTableMetadata and RefreshCache throw away the whole
 * dictionary. Both first clear each old entry's _dr, so objects still held elsewhere lose their
 * row. Update works in a fixed order: UpdateCaption, then EvaluateEquationFields, then the engine
 * write. A caption placeholder that names an equation column therefore shows the value it had
 * before the equations ran.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using SYTAREX.Services;

namespace SYTAREX.Data
{
    public class MetadataCache
    {
        protected internal AdvancedDataEngine _Engine;

        bool _blnImmediateLoadMetadata;
        /// <summary>
        /// Keyed by table name with the default comparer, which is case-sensitive, so "Orders" and
        /// "orders" get separate entries.
        /// </summary>
        Dictionary<string, MetadataTable> _colTables = new Dictionary<string, MetadataTable>();

        public MetadataCache(AdvancedDataEngine Engine)
        {
            this.Engine = Engine;
        }

        public virtual AdvancedDataEngine Engine
        {
            get { return _Engine; }
            set
            {
                _Engine = value;
            }
        }

        /// <summary>
        /// Returns the cached entry for the name, or creates, stores and returns a new one; only a
        /// null or empty name gives null.
        /// </summary>
        public MetadataTable Table(string TableName)
        {
            if (TableName == null || TableName.Length == 0)
                return null;

            MetadataTable table = null;
            if (_colTables.TryGetValue(TableName, out table))
                return table;
            else
            {
                table = new MetadataTable(this, TableName);
                _colTables.Add(TableName, table);
                return table;
            }
        }

        /// <summary>
        /// Clears each old entry's _dr before dropping the dictionary, then rebuilds it from the
        /// cached MDTables view. A duplicate Name in that view makes Add throw, which leaves the
        /// cache only partly filled.
        /// </summary>
        public void LoadTableMetadata()
        {
            foreach (MetadataTable table in _colTables.Values)
                table._dr = null;

            _colTables.Clear();
            _colTables = new Dictionary<string, MetadataTable>();

            DataView dvTables = _Engine.PCache.Select("MDTables", "", "", false);
            MetadataTable tableFromRow;
            foreach(DataRowView drv in dvTables)
            {
                tableFromRow = new MetadataTable(this, drv);
                _colTables.Add(tableFromRow.Name, tableFromRow);
            }            
        }

        /// <summary>
        /// The engine creates the row and metadata defaults are applied on top; the row is returned
        /// without being added to its table.
        /// </summary>
        public DataRow NewDataRow(string TableName)
        {
            DataRow dr = Engine.NewDataRow(TableName);
            PopulateDefaultValues(dr);
            return dr;
        }

        public DataRow NewDataRow(DataTable dataTable)
        {
            DataRow dr = Engine.NewDataRow(dataTable);
            PopulateDefaultValues(dr);
            return dr;
        }

        /// <summary>
        /// Only columns with a metadata field and a non-empty DefaultValue are touched. Any
        /// exception from a conversion or assignment is swallowed, and that column keeps the value
        /// the engine gave it.
        /// </summary>
        private void PopulateDefaultValues(DataRow dr)
        {
            MetadataTable tbl = Table(dr.Table.TableName);
            MetadataField fld;
            foreach (DataColumn col in dr.Table.Columns)
            {
                if (!tbl.FieldExists(col.ColumnName)) continue;
                
                fld = tbl.Field(col.ColumnName);
                if (fld.DefaultValue.Length > 0)
                {
                    try
                    {
                        // Bool columns parse the default with false as the fallback, so they never
                        // reach the token switch below.
                        if (col.DataType == typeof(bool))
                            dr[col.ColumnName] = SafeDataCaster.ToBool(fld.DefaultValue, false);
                        else
                        {
                            // Tokens are matched after lower-casing and trimming, so " %Now% "
                            // becomes DateTime.Now. Both spellings of the user-name token give
                            // UserName.
                            switch (fld.DefaultValue.ToLower().Trim())
                            {
                                case "%useruuid%":
                                    dr[col.ColumnName] = _Engine.UserUUID;
                                    break;
                                case "%username%":
                                case "%usermame%":
                                    dr[col.ColumnName] = _Engine.UserName;
                                    break;
                                case "%userfullname%":
                                    dr[col.ColumnName] = _Engine.UserFullName;
                                    break;
                                case "%useremail%":
                                    dr[col.ColumnName] = _Engine.UserEMail;
                                    break;
                                case "%now%":
                                    dr[col.ColumnName] = DateTime.Now;
                                    break;
                                default:
                                    // Any other text is assigned as a string, and ADO.NET converts
                                    // it to the column type; a failed conversion is caught below.
                                    dr[col.ColumnName] = fld.DefaultValue;
                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    { 
                    }
                }
                
            }
        }


        /// <summary>
        /// Refreshes the engine first; after that, tables are rebuilt lazily by later Table calls.
        /// </summary>
        public void RefreshCache()
        {
            _Engine.RefreshCache();
            foreach (MetadataTable table in _colTables.Values)
                table._dr = null;

            _colTables.Clear();
            _colTables = new Dictionary<string, MetadataTable>();
        }


        /// <summary>
        /// Adds an MDTables row and one MDFields row per schema column for the table, then deletes
        /// MDFields rows whose columns are no longer in the schema. When Prompt is true, an empty
        /// name returns at once, but the engine's schema cache has already been flushed.
        /// </summary>
        public void SyncTableMetadata(string TableName, bool Prompt = true)
        {
            _Engine.FlushTableSchemaCache();

            string realTableName = TableName;

            if (Prompt && TableName.Length == 0)
                return;

            // If MDTables gives a PhysicalTableName, the user is asked whether to read that
            // table's schema instead. The metadata rows are still stored under TableName.
            DataRow drTable = _Engine.ExecuteRowReader("select * from MDTables where TableName=@TableName", "MDTables", TableName);
            if (drTable != null)
            {
                realTableName = SafeDataCaster.ToString(drTable["PhysicalTableName"], "");

                if (realTableName.Length == 0)
                {
                    realTableName = TableName;
                }
                else
                {
                    string msg = "This view is related to a physical table. Do you want to use the table to generate the metadata?";
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(msg, "Table / View", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                    if (result == System.Windows.Forms.DialogResult.No)
                        realTableName = TableName;
                }
            }

            DataTable tbl = Engine.TableSchema(realTableName);

            if (tbl == null)
                return;

            try
            {
                // If this insert fails, the exception is ignored and the field inserts still run.
                // The plural is built naively, so "Order" becomes "Orders".
                Engine.ExecuteNonQuery("insert into MDTables (TableName, Caption, Singular, Plural) values (@TableName, @Caption, @Singular, @Plural)", TableName, TableName, TableName, TableName + "s");
            }
            catch (Exception ex) { }
            
            foreach (DataColumn col in tbl.Columns)
            {
                try
                {
                    // Each column is inserted on its own, so one failed insert does not stop the
                    // rest.
                    Engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName, Caption) values (@TableName, @FieldName, @Caption)", TableName, col.ColumnName, col.ColumnName);
                }
                catch(Exception ex){}
            }

            //fields, that have been deleted at the database level, can still
            //exist at the metadata level. Do a db and metadata synch to 
            //delete metadata fields that don't exist at the db level
            DataTable tblMDFields = Engine.ExecuteTableReader("select * from MDFields where TableName=@TableName", "MDFields", TableName);
            foreach (DataRow dr in tblMDFields.Rows)
            {
                // The (string) cast assumes FieldName is never DBNull.
                if (!tbl.Columns.Contains((string)dr["FieldName"]))
                    dr.Delete();
            }
            // Writes the deletions marked above back to the database in one call.
            Engine.UpdateDataTable(tblMDFields);
        }
        
        /// <summary>
        /// Updates the caption field in the record using the captionformat stipulated in the table metadata 
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public string UpdateCaption(DataRow record, MetadataTable TableMetadata = null)
        {
            // With the format "{First} {Last}", a row with First=Ann and Last=Lee gets "Ann Lee"
            // written into the caption field, and that text is also returned.
            if (TableMetadata == null)
                TableMetadata = Table(record.Table.TableName);

            if (TableMetadata == null)
                return string.Empty;

            string captionFieldName = TableMetadata.CaptionFieldName;
            string captionFormat = TableMetadata.CaptionFormat;

            if (string.IsNullOrEmpty(captionFieldName) || string.IsNullOrEmpty(captionFormat))
            {
                // When this table has no caption settings, a column of the record can name another
                // table whose settings are used. That table's object is built directly and is not
                // added to the cache.
                if (!string.IsNullOrEmpty(TableMetadata.VTableNameColumn))
                {
                    if (record.Table.Columns.Contains(TableMetadata.VTableNameColumn))
                    {
                        string vTableName = record[TableMetadata.VTableNameColumn].ToString();

                        MetadataTable tbl = new MetadataTable(this, vTableName);
                        captionFieldName = tbl.CaptionFieldName;
                        captionFormat = tbl.CaptionFormat;
                    }
                }
            }

            // No caption field, or a caption field the record does not have, means nothing is
            // written.
            if (string.IsNullOrEmpty(captionFieldName) || !record.Table.Columns.Contains(captionFieldName))
                return string.Empty;

            // Without a format, the table's plain caption is stored and returned.
            if (string.IsNullOrEmpty(captionFormat))
            {
                record[captionFieldName] = TableMetadata._strCaption;
                return TableMetadata._strCaption;
            }
  
            StringBuilder sb = new StringBuilder(captionFormat);

            // StringBuilder.Replace is case-sensitive. Placeholders that match no column stay in
            // the text unchanged.
            foreach (DataColumn col in record.Table.Columns)
            {
                sb.Replace("{" + col.ColumnName + "}", record[col].ToString());
            }

            record[captionFieldName] = sb.ToString();
            return sb.ToString();
        }

        public void Update(DataRow Row, IDbTransaction Transaction = null, bool Simulate = false, bool PopulateCaption = true, bool PopulateEquations = true)
        {
            if(PopulateCaption)
                UpdateCaption(Row);

            if(PopulateEquations)
                EvaluateEquationFields(Row);

            _Engine.UpdateDataRow(Row, Transaction, Simulate);

        }

        /// <summary>
        /// Deleted rows are skipped because reading or writing their current values throws in
        /// ADO.NET, but they are still passed on to the engine so the deletions are saved.
        /// </summary>
        public void Update(DataTable Table, IDbTransaction Transaction = null, bool Simulate = false, bool PopulateCaption = true, bool PopulateEquations = true)
        {
            if (PopulateCaption)
            {
                foreach(DataRow dr in Table.Rows)
                    if (dr.RowState != DataRowState.Deleted)
                        UpdateCaption(dr);
            }

            if(PopulateEquations)
            {
                foreach(DataRow dr in Table.Rows)
                    if (dr.RowState != DataRowState.Deleted)
                        EvaluateEquationFields(dr);
            }

            _Engine.UpdateDataTable(Table, Transaction, Simulate);
        }

        /// <summary>
        /// Populates any metadata fields that have equations associated with them.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public void EvaluateEquationFields(DataRow record, MetadataTable TableMetadata = null)
        {
            if (TableMetadata == null)
                TableMetadata = Table(record.Table.TableName);

            if (TableMetadata == null)
                return;

            // Fields run in the dictionary's enumeration order, so one equation that reads another
            // equation field may see its old or its new value.
            foreach (MetadataField fld in TableMetadata._colFields.Values)
            {
                if (fld.Equation.Length > 0)
                {
                    // An equation that gives no value stores NULL.
                    string value = EvaludateEquation(record, fld.Equation);
                    record[fld.Name] = value.Length == 0 ? (object)DBNull.Value : value;
                }
            }            
        }

        /// <summary>
        /// Turns each {name} into the record's value for that column, then passes the text to
        /// ExpressionEvaluator. For example, "{Qty}*{Price}" with Qty=2 and Price=5 becomes "2*5".
        /// A blank equation returns "" without evaluating.
        /// </summary>
        private string EvaludateEquation(DataRow record, string Equation)
        {
            if (Equation.Trim().Length == 0)
                return "";

            Dictionary<string, string> dctExpression = new Dictionary<string, string>();
            Regex find = new Regex(@"\{([^}]*)\}");

            string fieldName;
            foreach (Match match in find.Matches(Equation))
            {
                fieldName = match.ToString();
                // Removes the braces and trims, so "{ Qty }" looks up column "Qty".
                fieldName = fieldName.Substring(1, fieldName.Length - 2).Trim();
                // A name that is not a column makes record[] throw.
                dctExpression[fieldName] = SafeDataCaster.ToString(record[fieldName], "");
            }
            // The dictionary gives one Replace per distinct name. Replace needs the exact "{key}"
            // form, so a placeholder written with inner spaces is left in the text.
            foreach (string key in dctExpression.Keys)
            {
                Equation = Equation.Replace(string.Format("{{{0}}}", key), dctExpression[key]);
            }
            return ExpressionEvaluator.EvaluateExpression(Equation);
        }
    }
}
