namespace SYTAREX.DataUI
{
    partial class Find
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.RecordTable = new SYTAREX.DataUI.TableGrid();
            this.SuspendLayout();
            // 
            // RecordTable
            // 
            this.RecordTable.AllowAutoFetch = false;
            this.RecordTable.BackColor = System.Drawing.SystemColors.Control;
            this.RecordTable.Caption = "";
            this.RecordTable.Criteria = "";
            this.RecordTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RecordTable.InternalFilter = "";
            this.RecordTable.Location = new System.Drawing.Point(0, 0);
            this.RecordTable.Name = "RecordTable";
            this.RecordTable.ShowActionButtons = false;
            this.RecordTable.ShowFilters = true;
            this.RecordTable.ShowRecordButtons = false;
            this.RecordTable.ShowStatusBar = true;
            this.RecordTable.ShowToolbar = false;
            this.RecordTable.Size = new System.Drawing.Size(906, 651);
            this.RecordTable.TabIndex = 3;
            this.RecordTable.TableName = null;
            this.RecordTable.ClickRecord += new SYTAREX.DataUI.TableGrid.DoubleClickHandler(this.RecordTable_ClickRecord);
            this.RecordTable.OpenRecord += new SYTAREX.DataUI.TableGrid.OpenRecordHandler(this.RecordTable_OpenRecord);
            // 
            // Find
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(10)))), ((int)(((byte)(100)))), ((int)(((byte)(100)))), ((int)(((byte)(100)))));
            this.Controls.Add(this.RecordTable);
            this.Name = "Find";
            this.Size = new System.Drawing.Size(906, 651);
            this.ResumeLayout(false);

        }

        #endregion

        protected TableGrid RecordTable;
    }
}
