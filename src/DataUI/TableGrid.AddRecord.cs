using System;
using System.Data;
using System.Windows.Forms;

using SYTAREX.Data;

namespace SYTAREX.DataUI
{
    public partial class TableGrid
    {
        /// <summary>
        /// Adds a new record, applying the parent link and raising the RecordAdding and OpenNewRecord events.
        /// </summary>
        /// <param name="CustomAddName">Name of the custom add command, or empty.</param>
        public void AddNewRecord(string CustomAddName)
        {
            AddRecordParameters e = new AddRecordParameters(CustomAddName, Metadata.NewDataRow(_tableMetadata.Name));

            if (ParentLinkDefined)
            {
                e.NewDataRow[_strParentKeyField] = _strParentKeyValue;
            }

            if (RecordAdding != null)
            {
                try
                {
                    RecordAdding(this, e);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "TableGrid.AddNewRecord", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                    throw;
                }
            }

            if (!e.Cancel && OpenNewRecord != null)
            {
                OpenNewRecord(e.NewDataRow);
            }
        }

        /// <summary>
        /// Clones the selected record, raising the RecordCloning and OpenNewRecord events.
        /// </summary>
        public void CloneRecord()
        {
            try
            {
                DataRow drSource = _Metadata.Engine.OpenRecord(_tableMetadata.Name, SelectedUUID);
                AddRecordParameters e = new AddRecordParameters(drSource, _Metadata.Engine.CloneDataRow(drSource));

                if (RecordCloning != null)
                {
                    RecordCloning(this, e);
                }

                if (!e.Cancel && OpenNewRecord != null)
                {
                    OpenNewRecord(e.NewDataRow);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "TableGrid.CloneRecord", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Parameters for adding or cloning a record.
        /// </summary>
        public class AddRecordParameters : EventArgs
        {
            public bool Cancel;
            public string CustomAddName;
            public DataRow NewDataRow;
            public DataRow SourceDataRow;

            private bool _blnIsClone;

            public AddRecordParameters(DataRow NewDataRow)
            {
                this.NewDataRow = NewDataRow;
                _blnIsClone = false;
            }

            public AddRecordParameters(string CustomAddName, DataRow NewDataRow)
            {
                this.CustomAddName = CustomAddName;
                this.NewDataRow = NewDataRow;
                _blnIsClone = false;
            }

            public AddRecordParameters(DataRow SourceDataRow, DataRow NewDataRow)
            {
                this.NewDataRow = NewDataRow;
                this.SourceDataRow = SourceDataRow;
                _blnIsClone = true;
            }

            /// <summary>
            /// Gets or sets the UUID of the new record.
            /// </summary>
            public string UUID
            {
                get { return NewDataRow["UUID"].ToString(); }
                set { NewDataRow["UUID"] = value; }
            }

            /// <summary>
            /// Gets or sets the UUID of the source record.
            /// </summary>
            public string SourceUUID
            {
                get { return SourceDataRow["UUID"].ToString(); }
                set { SourceDataRow["UUID"] = value; }
            }

            /// <summary>
            /// Gets a value indicating whether the new record is a clone.
            /// </summary>
            public bool IsClone
            {
                get { return _blnIsClone; }
            }

            /// <summary>
            /// Gets a value indicating whether the record is added by a custom add command.
            /// </summary>
            public bool IsCustomAdd
            {
                get { return !string.IsNullOrEmpty(CustomAddName); }
            }
        }
    }
}
