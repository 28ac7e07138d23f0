/*
 * A checkbox list view of employees, bound as a data-binder column. Init reloads the cached
 * employee view, placing type-1 employees in the active group and every other type in the inactive
 * group. The value is a comma-joined string of the checked UUIDs. Setting it checks exactly the
 * items whose UUID is in that list.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Text;

using SYTAREX.UI.Popups;
using SYTAREX.Data;

namespace SYTAREX.DataUI.Pickers
{
    using Employee;

    public class EmployeeList : ListView, IDataBinderColumn
    {
        private System.ComponentModel.IContainer components;
        private DataView dt;
        private ImageList imgGlyphs;

        public EmployeeList()
        {
            InitializeComponent();

            this.CheckBoxes = true;
            this.ShowGroups = true;
            this.View = System.Windows.Forms.View.List;

            // Adding in this order makes index 0 the active glyph and index 1 the inactive one,
            // which matches the ImageIndex each item derives from its type.
            imgGlyphs.Images.Add("EmployeeActive", global::SYTAREX.Data.Properties.Resources.EmployeeActive);
            imgGlyphs.Images.Add("EmployeeInactive", global::SYTAREX.Data.Properties.Resources.EmployeeInactive);
        }

        public bool DataIsValid { get { return true; } set { } }

        public void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
            this.BeginUpdate();

            this.Items.Clear();

            AdvancedDataEngine engine = Binder.Engine;
            EmployeeListViewItem lvi;

            DataView dv = engine.QueryCache("vwREFEmpoloyees", "", "", "",
                "EmployeeType, FullName");
            foreach (DataRowView dr in dv)
            {
                lvi = new EmployeeListViewItem(dr);
                if (lvi.EmployeeType == 1)
                {
                    // Groups are looked up by the names given in InitializeComponent, so both
                    // places must agree.
                    lvi.Group = this.Groups["grpActive"];
                }
                else
                {
                    lvi.Group = this.Groups["grpInactive"];
                }
                this.Items.Add(lvi);
            }

            this.EndUpdate();
        }

        public void IsValid(DataBinderIsValidArgs e)
        {
        }

        public string DisplayValue()
        {
            return "*";
        }

        public object Value
        {
            get
            {
                StringBuilder
                    sb = new StringBuilder();

                // UUIDs come out in item order. If nothing is checked, the result is an empty
                // string.
                foreach (EmployeeListViewItem lvi in this.Items)
                {
                    if (lvi.Checked)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(",");
                        }
                        sb.Append(lvi.UUID);
                    }
                }
                return sb.ToString();
            }
            set
            {
                // For example, "a,b" checks the items with UUID a and b and unchecks all others.
                // Matching is exact and case-sensitive, and a null value makes ToString throw.
                string[]
                    arr = value.ToString().Split(',');
                List<string>
                    lst = new List<string>(arr);

                foreach (EmployeeListViewItem lvi in this.Items)
                {
                    lvi.Checked = lst.Contains(lvi.UUID);
                }
            }
        }

        internal void Load(DataView employees)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imgGlyphs = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imgGlyphs
            // 
            this.imgGlyphs.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imgGlyphs.ImageSize = new System.Drawing.Size(16, 16);
            this.imgGlyphs.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // EmployeeList
            // 
            ListViewGroup
                grpActive = new System.Windows.Forms.ListViewGroup("Active Employees", System.Windows.Forms.HorizontalAlignment.Left),
                grpInactive = new System.Windows.Forms.ListViewGroup("Inactive Employees", System.Windows.Forms.HorizontalAlignment.Left);

            grpActive.Header = "Active Employees";
            grpActive.Name = "grpActive";

            grpInactive.Header = "Inactive Employees";
            grpInactive.Name = "grpInactive";

            this.Groups.AddRange(new System.Windows.Forms.ListViewGroup[]
            {
                grpActive,
                grpInactive
            });

            this.SmallImageList = this.imgGlyphs;
            this.ResumeLayout(false);

        }


    }
}
