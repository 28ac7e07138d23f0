using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.Data;


namespace SYTAREX.DataUI
{
    /// <summary>
    /// frmFind - Searches a table and returns the value of the key of the selected one.
    /// </summary>
    public class frmFind:Form
	{
		/// <summary>
		/// Fills the form. Its OK, Cancel and double-click events set the dialog result and close
		/// the form.
		/// </summary>
		FindRecord FindTable;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region " Windows Form Designer generated code "
		/// <summary>
		/// This method is required by the Windows Form Designer.
		/// Do not modify it using the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            FindTable = new FindRecord();
            SuspendLayout();
            // 
            // FindTable
            // 
            FindTable.Criteria = "";
            FindTable.Dock = DockStyle.Fill;
            FindTable.Location = new Point(0, 0);
            FindTable.Name = "FindTable";
            FindTable.Size = new Size(988, 544);
            FindTable.TabIndex = 0;
            FindTable.OKPressed += new BasicEventHandler(FindTable_OKPressed);
            FindTable.RecordDoubleClicked += new BasicEventHandler(FindTable_RecordDoubleClicked);
            FindTable.CancelPressed += new BasicEventHandler(FindTable_CancelPressed);
            // 
            // frmFind
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(988, 544);
            Controls.Add(FindTable);
            Name = "frmFind";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Find";
            ResumeLayout(false);
        }
        #endregion


        public frmFind()
        {

            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        /// <summary>
        /// This function will query the database and then display the table.
        /// See frmFind for more details.
        /// </summary>
        /// <param name="Metadata"></param>
        /// <param name="TableName"></param>
        /// <param name="Selection"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public static DialogResult MultiFind(SYTAREX.Data.MetadataCache Metadata, string TableName, out object Selection)
        {
            // Stays null unless the user confirms with something selected.
            Selection = null;
            using (frmFind frm = new frmFind())
            {
                frm.FindTable.Init(Metadata, TableName, "");
                frm.Text = string.Format("Find {0}", frm.FindTable.TableMetadata.Singular);
                frm.FindTable.MultiSelect = true;
                // The add button is hidden, so the dialog only picks existing records.
                frm.FindTable.ShowAdd = false;

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    Selection = frm.FindTable.MultiSelection;
                    // OK with a null MultiSelection still returns Cancel.
                    if ((Selection != null))
                    {
                        return DialogResult.OK;
                    }
                }

                return DialogResult.Cancel;
            }
        }

        /// <summary>
        /// This function will query the database and then display the table.
        /// See frmFind for more details.
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public static DialogResult Find(SYTAREX.Data.MetadataCache Metadata, string TableName, out DataRowView record, bool autoQuery = false, string FindCriteria = "", string FormTitle = "")
        {
            record = null;
            using (frmFind frm = new frmFind())
            {
                // this set + load trick is required due to a weird error where the criteria was not getting set if you give a criteria (why???)
                frm.FindTable.Criteria = FindCriteria;
                frm.FindTable.Init(Metadata, TableName);
                // Multi-select is on here too, but only the single Result row is returned.
                frm.FindTable.MultiSelect = true;
                frm.FindTable.ShowAdd = false;

                // Set the form title based upon formTitle, or the table name.
                if (!string.IsNullOrEmpty(FormTitle))
                    frm.Text = FormTitle;
                else
                    frm.Text = string.Format("Find {0}", frm.FindTable.TableMetadata.Singular);

                // The search runs before the dialog opens only when autoQuery is set.
                if (autoQuery)
                {
                    frm.FindTable.Requery();
                }

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    record = frm.FindTable.Result;
                    // OK with no current row still returns Cancel.
                    if (record != null)
                    {
                        return DialogResult.OK;
                    }
                }


                return DialogResult.Cancel;

            }
        }



        private void FindTable_OKPressed()
        {
            // Starts as Cancel. It becomes OK when multi-select has at least one row selected, or
            // when there is a Result row.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            if (this.FindTable.MultiSelect && this.FindTable.SelectionCount > 0)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            else if (this.FindTable.Result == null)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
            else
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            this.Close();
        }

        private void FindTable_CancelPressed()
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }


        private void FindTable_RecordDoubleClicked()
        {
            // A double-click closes with OK only when a row is the current result.
            if (this.FindTable.Result == null)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
            else
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            this.Close();
        }
    }

}
