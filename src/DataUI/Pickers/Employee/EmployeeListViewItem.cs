/*
 * A list item for one employee row. It shows the full name, keeps the UUID and employee type, and
 * picks its image by type, so type 1 uses image 0 and type 2 uses image 1.
 */
using System.Data;
using System.Windows.Forms;

namespace SYTAREX.DataUI.Pickers.Employee
{
    class EmployeeListViewItem : ListViewItem
    {
        public int
            EmployeeType = 1;

        public string
            UUID = "";

        public EmployeeListViewItem(DataRowView dr) : base()
        {
            this.Text = string.Format("{0}", dr["FullName"]);
            this.UUID = (string)dr["UUID"];
            this.EmployeeType = (int)dr["EmployeeType"];
            this.ImageIndex = this.EmployeeType - 1;
        }

        public EmployeeListViewItem()
            : base()
        {
            this.Text = "-";
            this.UUID = string.Empty;
            this.EmployeeType = 1;
            this.ImageIndex = 0;
        }
    }
}
