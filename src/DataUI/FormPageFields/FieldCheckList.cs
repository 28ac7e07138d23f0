/*
 * Edits a set of values as a checked list. The item texts come from ListItems, and Value is the
 * checked texts joined by commas, in list order. For example, items A, B and C with A and C
 * checked read as "A,C". Setting Value checks each item whose text is one of the comma-separated
 * parts and unchecks the rest. Item texts must not contain commas, because the setter splits on
 * them. Focus changes in the list view are passed on to the base field's focus methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SYTAREX.DataUI.FormPageFields
{
    public class FieldCheckList : FieldBase
    {
        private ListView lstValues;

        public FieldCheckList()
        {
            InitializeComponent();
        }

        public override string[] ListItems
        {
            get
            {
                string[] items = new string[lstValues.Items.Count];
                for(int i=0; i<lstValues.Items.Count; i++) {
                    items[i] = lstValues.Items[i].Text;
                }
                return items;
            }
            set
            {
                // Replacing the items drops all checks; set Value after ListItems.
                lstValues.Items.Clear();
                foreach(string item in value) {
                    lstValues.Items.Add(item);
                }
            }    
        }

        public override object Value
        {
            get
            {
                List<string> lst = new List<string>();
                foreach (ListViewItem item in this.lstValues.CheckedItems) {
                    lst.Add(item.Text);
                }
                return string.Join(",", lst.ToArray());
            }
            set
            {
                // Null or DBNull gives "", which unchecks every item. Matching is exact and
                // case-sensitive, without trimming, so "A, C" leaves " C" unchecked.
                string[] arr = Convert.ToString(value).Split(new char[] { ',' });
                List<string> lst = new List<string>(arr);
                foreach (ListViewItem item in this.lstValues.Items)
                {
                    if (lst.Contains(item.Text))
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

        private void InitializeComponent()
        {
            this.lstValues = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // lstValues
            // 
            this.lstValues.CheckBoxes = true;
            this.lstValues.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstValues.Location = new System.Drawing.Point(106, 2);
            this.lstValues.Name = "lstValues";
            this.lstValues.Size = new System.Drawing.Size(418, 141);
            this.lstValues.TabIndex = 0;
            this.lstValues.UseCompatibleStateImageBehavior = false;
            this.lstValues.View = System.Windows.Forms.View.List;
            this.lstValues.Leave += new System.EventHandler(this.lstValues_Leave);
            this.lstValues.Enter += new System.EventHandler(this.lstValues_Enter);
            // 
            // FieldCheckList
            // 
            this.Controls.Add(this.lstValues);
            this.Name = "FieldCheckList";
            this.Size = new System.Drawing.Size(526, 145);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Removes the items themselves, not only their checks, so ListItems must be set again
        /// before use.
        /// </summary>
        public override void Clear()
        {
            this.lstValues.Items.Clear();
        }

        #region Events
        private void lstValues_Enter(object sender, EventArgs e)
        {
            DoGotFocus();
        }

        private void lstValues_Leave(object sender, EventArgs e)
        {
            DoLostFocus();
        }
        #endregion
    }
}
