using System.Data;
using System.Windows.Forms;

namespace SYTAREX.DataUI.Pickers
{
    using Employee;

    /// <summary>
    /// The list EmployeePicker drops down when it has too many employees for a menu: a "-" entry
    /// that clears the pick, then the employees in the view's order, in NumColumns columns. A
    /// click or Enter on an entry raises EmployeeSelected with its UUID.
    /// </summary>
    public class EmployeePickerDropDown : ListView
    {
        private const int MAX_ROWS = 15;

        public delegate void EmployeeSelectedHandler(string UUID);

        public event EmployeeSelectedHandler EmployeeSelected;

        public readonly int NumColumns = 2;

        /// <summary>
        /// RoleFilter, when not empty, is a row filter (DataView.RowFilter syntax) on the
        /// employees' columns; only the rows it keeps are listed.
        /// </summary>
        public EmployeePickerDropDown(DataView Employees, string RoleFilter)
        {
            this.View = System.Windows.Forms.View.List;
            this.MultiSelect = false;
            this.HideSelection = false;
            this.Activation = ItemActivation.OneClick;
            this.BorderStyle = BorderStyle.FixedSingle;
            // EmployeeListViewItem sets ImageIndex to EmployeeType - 1: active glyph first.
            this.SmallImageList = new ImageList();
            this.SmallImageList.ColorDepth = ColorDepth.Depth32Bit;
            this.SmallImageList.Images.Add(global::SYTAREX.Data.Properties.Resources.EmployeeActive);
            this.SmallImageList.Images.Add(global::SYTAREX.Data.Properties.Resources.EmployeeInactive);

            DataView dv = Employees;
            if (!string.IsNullOrEmpty(RoleFilter))
            {
                dv = new DataView(Employees.Table, RoleFilter, Employees.Sort, DataViewRowState.CurrentRows);
            }

            this.Items.Add(new EmployeeListViewItem());
            foreach (DataRowView dr in dv)
            {
                this.Items.Add(new EmployeeListViewItem(dr));
            }

            int rows = System.Math.Min(MAX_ROWS, (this.Items.Count + NumColumns - 1) / NumColumns);
            this.Height = rows * (System.Math.Max(this.Font.Height, 16) + 6) + 8;
        }

        /// <summary>
        /// Marks the entry of the UUID, or the "-" entry when no employee has it.
        /// </summary>
        public void SelectEmployee(string UUID)
        {
            ListViewItem selected = this.Items[0];
            foreach (EmployeeListViewItem lvi in this.Items)
            {
                if (string.Compare(lvi.UUID, UUID, true) == 0)
                {
                    selected = lvi;
                    break;
                }
            }
            selected.Selected = true;
            selected.Focused = true;
            selected.EnsureVisible();
        }

        protected override void OnItemActivate(System.EventArgs e)
        {
            base.OnItemActivate(e);
            if (this.SelectedItems.Count > 0 && EmployeeSelected != null)
            {
                EmployeeSelected(((EmployeeListViewItem)this.SelectedItems[0]).UUID);
            }
        }
    }
}
