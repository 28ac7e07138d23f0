using System.Data;

using SYTAREX.UI.SuperList;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// A SuperListView column that shows one field of a DataRowView, formatted with the field's
    /// GridFormat (e.g. "f1", "dd/MM/yyyy").
    /// </summary>
    public class TableGridColumn : Column
    {
        private string _strFormat;

        public TableGridColumn(string FieldName, string Caption, string Format, int Width, Alignment Alignment)
            : base(FieldName, Caption, Width, null)
        {
            _strFormat = Format;
            this.Alignment = Alignment;
            ColumnItemAccessor = delegate(object row) { return ((DataRowView)row)[FieldName]; };
            ColumnItemFormattedAccessor = delegate(object row)
            {
                object o = ((DataRowView)row)[FieldName];
                return !string.IsNullOrEmpty(_strFormat) ? string.Format("{0:" + _strFormat + "}", o) : o.ToString();
            };
        }
    }
}
