using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI.Editors
{
    /// <summary>
    /// Implements a DB pick list as a simple list view control
    /// </summary>
    public class DBPickListView : System.Windows.Forms.ListView, IDataBinderColumn
    {
        private string _strRefTable;

        public DBPickListView() : base()
        {
            InitializeComponent();
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // DBPickListView
            // 
            this.CheckBoxes = true;
            this.ShowGroups = false;
            this.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.View = System.Windows.Forms.View.List;
            this.ResumeLayout(false);
        }

        public string RefTable
        {
            get { return _strRefTable; }
            set
            {
                _strRefTable = value;
            }
        }

        #region IDataBinderColumn Members

        /// <summary>
        /// Indicates whether or not the data binder should consider the column to contain valid data.  Always true.
        /// </summary>
        public bool DataIsValid
        {
            get { return true; }
            set { ; }
        }

        public void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
            this.BeginUpdate();
            this.Items.Clear();
            // This assumes field metadata is passed; with the default null, Init throws.
            foreach (string s in fieldMetadata.PickListValues)
            {
                this.Items.Add(s);
            }
            this.EndUpdate();

        }

        
        /// <summary>
        /// Indicates whether or not the data in the underlying control is considered valid.
        /// </summary>
        /// <param name="e"></param>
        public void IsValid(DataBinderIsValidArgs e)
        {
          
        }

        public string DisplayValue()
        {
            return SafeDataCaster.ToString(this.Value, "");
        }

        /// <summary>
        /// Returns the checked items, each prefixed by ";"
        /// </summary>
        public object Value
        {
            get
            {
                // Each checked item adds ";" followed by its text, so items "A" and "B" give
                // ";A;B" and nothing checked gives an empty string.
                StringBuilder sb = new StringBuilder();
                foreach (ListViewItem item in this.Items)
                {
                    if (item.Checked)
                    {
                        sb.Append(";" + item.Text);
                    }
                }
                return sb.ToString();
            }
            set
            {
                // Errors while applying a value are swallowed, so a bad value leaves the checks as
                // they were.
                try
                {
                    string s = SafeDataCaster.ToString(value, "");
                    // An empty value clears the check marks; otherwise only values in the
                    // leading-";" form are applied, anything else leaves them unchanged.
                    if (s.Length == 0) { s = ";"; }
                    if (s.StartsWith(";"))
                    {
                        s = s.Substring(1);

                        // After the first ";" is removed, ";A;B" splits into "A" and "B", and each
                        // item is checked only when its text matches exactly.
                        string[] sValues = SafeDataCaster.ToString(s, "").Split(';');
                        List<string> lValues = new List<string>(sValues);

                        foreach (ListViewItem item in this.Items)
                        {
                            if (lValues.Contains(item.Text))
                            {
                                item.Checked = true;
                            }
                            else
                            {
                                item.Checked = false;
                            }
                        }
                    }
                }
                catch
                {
                }

            }
        }

        #endregion


    }
}
