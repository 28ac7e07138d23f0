using System.Data;
using System.Drawing;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// A type of record that a RecordTree holds: its table, the caption shown for it and its glyph
    /// </summary>
    public class RecordTreeTable
    {
        public string TableName = "";
        public string Caption = "";
        public Image Glyph;

        public RecordTreeTable()
        {
        }

        public RecordTreeTable(string TableName, string Caption, Image Glyph)
        {
            this.TableName = TableName;
            this.Caption = Caption;
            this.Glyph = Glyph;
        }
    }

    /// <summary>
    /// Names the node a RecordTree is about to select, delete or clone; Cancel stops it.
    /// </summary>
    public class RecordTreeSelectArgs
    {
        public RecordTreeNode Node;
        public bool Cancel;

        public RecordTreeSelectArgs(RecordTreeNode Node)
        {
            this.Node = Node;
        }
    }

    /// <summary>
    /// The new detail row of a record added to a RecordTree, for the AddRecord handler to fill.
    /// UUID is the row's UUID, which the tree row takes; Cancel stops the add.
    /// </summary>
    public class RecordTreeAddArgs
    {
        public DataRow Row;
        public string Caption = "New Folder";
        public bool Cancel;

        public RecordTreeAddArgs(DataRow Row)
        {
            this.Row = Row;
        }

        public string UUID
        {
            get { return Row["UUID"].ToString(); }
            set { Row["UUID"] = value; }
        }
    }
}
