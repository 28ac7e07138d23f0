using System.Data;
using System.Windows.Forms;
using SYTAREX.Services;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// A node of a RecordTree: one row of the tree's view, the root "$" or the hourglass "&amp;"
    /// placeholder that stands for children not loaded yet.
    /// </summary>
    public class RecordTreeNode : TreeNode
    {
        public string UUID = "";
        public string UUIDParent = "";
        public string Caption = "";
        public string RecordTable = "";
        public int NumChildren;

        private RecordTreeNode()
        {
        }

        /// <summary>
        /// The root node, captioned with the tree's RootCaption
        /// </summary>
        public RecordTreeNode(string Caption) : base(Caption)
        {
            this.Caption = Caption;
            UUID = RecordTable = "$";
            SetImageKey("$");
        }

        /// <summary>
        /// The node of a view row; a row without RecordTable is a row of TableName. A row with
        /// children gets the hourglass, which RecordTree swaps for them on expanding.
        /// </summary>
        public RecordTreeNode(DataRow dr, string TableName)
        {
            UUID = dr["UUID"].ToString();
            UUIDParent = dr["UUIDParent"].ToString();
            Caption = Text = dr["Caption"].ToString();
            RecordTable = dr.Table.Columns.Contains("RecordTable") ? dr["RecordTable"].ToString() : "";
            if (RecordTable.Length == 0)
                RecordTable = TableName;
            if (dr.Table.Columns.Contains("NumChildren"))
                NumChildren = SafeDataCaster.ToInt(dr["NumChildren"]);
            if (NumChildren > 0)
            {
                RecordTreeNode hourglass = new RecordTreeNode();
                hourglass.Text = "Loading...";
                hourglass.SetImageKey("&");
                Nodes.Add(hourglass);
            }
        }

        public new RecordTreeNode Parent
        {
            get { return base.Parent as RecordTreeNode; }
        }

        public void SetImageKey(string Key)
        {
            ImageKey = SelectedImageKey = Key;
        }

        /// <summary>
        /// Copies the node without its children
        /// </summary>
        public new RecordTreeNode Clone()
        {
            RecordTreeNode node = new RecordTreeNode();
            node.UUID = UUID;
            node.UUIDParent = UUIDParent;
            node.Caption = Caption;
            node.RecordTable = RecordTable;
            node.NumChildren = NumChildren;
            node.Text = Text;
            node.Tag = Tag;
            node.SetImageKey(ImageKey);
            return node;
        }
    }
}
