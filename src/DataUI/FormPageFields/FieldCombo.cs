/*
 * Wraps a docked ComboBox as a form field. The box's text is the field's value, its items can be
 * read or replaced as strings, and entering or leaving the box is reported through the base focus
 * methods. FieldList reuses the same inner box in drop-down-list style, so only listed items can
 * be picked, and it starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI.FormPageFields
{
    public class FieldCombo : FieldBase
    {
        protected ComboBox cboValue;

        public FieldCombo()
        {
            InitializeComponent();
        }

        public override object Value
        {
            get
            {
                return cboValue.Text;
            }
            set
            {
                cboValue.Text = SafeDataCaster.ToString(value, "");
            }
        }
        public override string[] ListItems
        {
            get
            {
                List<string> lstValues = new List<string>();
                // The loop variable is typed string, so every item must be a string or this loop
                // throws.
                foreach(string strValue in this.cboValue.Items)
                {
                    lstValues.Add(strValue);
                }

                return lstValues.ToArray();
            }
            set
            {
                // Replaces the existing items.
                this.cboValue.Items.Clear();
                this.cboValue.Items.AddRange(value);
            }
        }

        private void InitializeComponent()
        {
            this.cboValue = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // cboValue
            // 
            this.cboValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboValue.FormattingEnabled = true;
            this.cboValue.Location = new System.Drawing.Point(106, 2);
            this.cboValue.Name = "cboValue";
            this.cboValue.Size = new System.Drawing.Size(418, 22);
            this.cboValue.TabIndex = 0;
            this.cboValue.Leave += new System.EventHandler(this.cboValue_Leave);
            this.cboValue.Enter += new System.EventHandler(this.cboValue_Enter);
            this.Controls.Add(cboValue);
            // 
            // FieldCombo
            // 
            this.Name = "FieldCombo";
            this.Size = new System.Drawing.Size(526, 27);
            this.ResumeLayout(false);

        }

        public override void Clear()
        {
            cboValue.Text = "";
        }

        private void cboValue_Leave(object sender, EventArgs e)
        {
            DoLostFocus();
        }

        private void cboValue_Enter(object sender, EventArgs e)
        {
            DoGotFocus();
        }
    }

    public class FieldList : FieldCombo
    {
        public FieldList()
        {
            // This runs after the base constructor, so cboValue already exists when its style is
            // changed here.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // cboValue
            // 
            this.cboValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboValue.Size = new System.Drawing.Size(418, 22);
            ListItems = new string[0];
            // 
            // FieldList
            // 
            this.Name = "FieldList";
            this.ResumeLayout(false);

        }
    }
}
