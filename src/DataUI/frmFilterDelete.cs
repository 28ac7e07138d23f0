using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// Modal picker showing filter names with a preview of their criteria. Callers use the static
    /// GetFilterName overloads, which return the chosen name or "" on cancel.
    /// </summary>
    public class frmFilterDelete : System.Windows.Forms.Form
    {
        /// <summary>
        /// Maps each name to its saved XML for the preview. Dictionary.Add throws ArgumentException
        /// if the same name is loaded twice.
        /// </summary>
        private Dictionary<string, string> _colFilters = new Dictionary<string, string>();
        private IContainer components;
        private Label lblSelectFilter;
        private ListBox lstFilters;
        private Button cmdOK;
        private Button cmdCancel;
        private TextBox txtPreview;
        private Label lblPreview;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblSelectFilter = new System.Windows.Forms.Label();
            this.lstFilters = new System.Windows.Forms.ListBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.txtPreview = new System.Windows.Forms.TextBox();
            this.lblPreview = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblSelectFilter
            // 
            this.lblSelectFilter.AutoSize = true;
            this.lblSelectFilter.Location = new System.Drawing.Point(9, 9);
            this.lblSelectFilter.Name = "lblSelectFilter";
            this.lblSelectFilter.Size = new System.Drawing.Size(106, 13);
            this.lblSelectFilter.TabIndex = 0;
            this.lblSelectFilter.Text = "Select filter to delete:";
            // 
            // lstFilters
            // 
            this.lstFilters.FormattingEnabled = true;
            this.lstFilters.Location = new System.Drawing.Point(12, 25);
            this.lstFilters.Name = "lstFilters";
            this.lstFilters.Size = new System.Drawing.Size(213, 212);
            this.lstFilters.TabIndex = 1;
            this.lstFilters.SelectedIndexChanged += new System.EventHandler(this.lstFilters_SelectedIndexChanged);
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(372, 243);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.TabIndex = 2;
            this.cmdOK.Text = "Delete Filter";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(453, 243);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 3;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // txtPreview
            // 
            this.txtPreview.Location = new System.Drawing.Point(231, 25);
            this.txtPreview.Multiline = true;
            this.txtPreview.Name = "txtPreview";
            this.txtPreview.Size = new System.Drawing.Size(297, 212);
            this.txtPreview.TabIndex = 4;
            // 
            // lblPreview
            // 
            this.lblPreview.AutoSize = true;
            this.lblPreview.Location = new System.Drawing.Point(228, 9);
            this.lblPreview.Name = "lblPreview";
            this.lblPreview.Size = new System.Drawing.Size(48, 13);
            this.lblPreview.TabIndex = 0;
            this.lblPreview.Text = "Preview:";
            // 
            // frmFilterDelete
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(535, 275);
            this.ControlBox = false;
            this.Controls.Add(this.txtPreview);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.lstFilters);
            this.Controls.Add(this.lblPreview);
            this.Controls.Add(this.lblSelectFilter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmFilterDelete";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Delete Filter";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmFilterDelete()
        {
            InitializeComponent();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        public static String GetFilterName(SYTAREX.Data.DataEngine Engine, string TableName)
        {
            using (frmFilterDelete f = new frmFilterDelete())
            {
                string sql = "select * from iMDSavedQueries where TableName=@TableName order by FilterName";
                // The reader is disposed before the dialog opens, so it stays open only while the
                // list is filled.
                using (System.Data.SqlClient.SqlDataReader rdrQueries = Engine.ExecuteSqlReader(sql, TableName))
                {
                    while (rdrQueries.Read())
                    {
                        f._colFilters.Add(rdrQueries["FilterName"].ToString(), rdrQueries["Xml"].ToString());
                        f.lstFilters.Items.Add(rdrQueries["FilterName"].ToString());
                    }
                }
                // Cancel covers both the button and the Escape key, since cmdCancel is the form's
                // CancelButton.
                if (f.ShowDialog() == DialogResult.Cancel)
                    return "";
                return f.lstFilters.Text;
            }
        }

        public static string GetFilterName(System.Xml.XmlDocument doc, string TableName)
        {

            using (frmFilterDelete dlg = new frmFilterDelete())
            {
                // Expects the MyFilters root as the document's first child, the layout
                // LoadMyFilters produces.
                XmlElement root = (XmlElement)doc.FirstChild;
                foreach (XmlElement xmlFilter in root.SelectNodes("Filter"))
                {
                    dlg._colFilters.Add(xmlFilter.GetAttribute("FilterName"), xmlFilter.GetAttribute("Xml"));
                    dlg.lstFilters.Items.Add(xmlFilter.GetAttribute("FilterName"));
                }

                if (dlg.ShowDialog() == DialogResult.Cancel)
                    return "";

                return dlg.lstFilters.Text;
            }

        }
        
        // show a preview of the filter which you are selectig to delete
        private void lstFilters_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Criteria takes precedence. FilterBuilderCriteria is shown only when there is no
            // Criteria, and it reads the FieldName and Value1 attributes. Operators appear raw, so
            // "{}" is not rewritten as BuildSummary does.
            StringBuilder sb = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(_colFilters[lstFilters.Text]);
            XmlNode nodeCriteria = doc.SelectSingleNode("//Criteria");
            if(nodeCriteria!=null)
            {
                foreach(XmlElement xmlField in nodeCriteria.SelectNodes("Field"))
                {
                    sb.AppendLine(String.Format("{0} {1} {2}", xmlField.GetAttribute("Name"), xmlField.GetAttribute("Operator"), xmlField.GetAttribute("Value")));
                }
            }
            else
            {
                nodeCriteria = doc.SelectSingleNode("//FilterBuilderCriteria");
                if(nodeCriteria!=null)
                {
                    foreach(XmlElement xmlField in nodeCriteria.SelectNodes("Field"))
                    {
                        sb.AppendLine(String.Format("{0} {1} {2}", xmlField.GetAttribute("FieldName"), xmlField.GetAttribute("Operator"), xmlField.GetAttribute("Value1")));
                    }
                }
            }
            this.txtPreview.Text = sb.ToString();
        }
    }
}
