using System;
using System.Collections.Generic;
using System.Data;

namespace SYTAREX.Data
{
    /// <summary>
    /// Whole tables (metadata and reference tables) kept in memory once read, so that repeated
    /// lookups do not go back to the database. MDPCache lists the tables an application keeps
    /// this way.
    /// </summary>
    public class PersistantCache
    {
        private DataEngine _Engine;
        private Dictionary<string, DataTable> _colTables = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);

        public PersistantCache(DataEngine Engine)
        {
            _Engine = Engine;
        }

        /// <summary>
        /// A view of the table's cached rows, filtered and sorted. The table is read on its first
        /// use, and again whenever EditorMode asks for the rows as they are now.
        /// </summary>
        public DataView Select(string TableName, string RowFilter, string Sort, bool EditorMode)
        {
            DataTable dt;
            if (EditorMode || !_colTables.TryGetValue(TableName, out dt))
            {
                dt = _Engine.ExecuteTableReader(string.Format("select * from {0}", TableName), TableName);
                _colTables[TableName] = dt;
            }
            return new DataView(dt, RowFilter, Sort, DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// Drops every cached table, so each is read again on its next use.
        /// </summary>
        public void Refresh()
        {
            _colTables.Clear();
        }

        public static void AddTableToPCache(DataEngine Engine, string TableName)
        {
            Engine.ExecuteNonQuery("insert into MDPCache (TableName) values (@TableName)", TableName);
        }

        public static void RemoveTableFromPCache(DataEngine Engine, string TableName)
        {
            Engine.ExecuteNonQuery("delete from MDPCache where TableName=@TableName", TableName);
        }
    }
}
