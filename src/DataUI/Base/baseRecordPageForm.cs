using System.Windows.Forms;
using System.Data;

using SYTAREX.Data;

namespace SYTAREX.DataUI.Base
{
    /// <summary>
    /// An extension of baseRecordDetailForm that supports paged layout
    /// for record details of very large records.
    /// </summary>
    public class baseRecordPageForm : SYTAREX.DataUI.Base.baseRecordDetailForm
    {
        protected FormPage page;

        /// <summary>
        /// Default constructor (Field initialization handled in designer)
        /// </summary>
        public baseRecordPageForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates page. Sharing the form's binder lets
            // page selections show up in DataBinder.Record.
            page._Binder = DataBinder;
        }

        /// <summary>
        /// Intiailize only with default table name as a convenience
        /// </summary>
        public baseRecordPageForm(string TableName)
        {
            InitializeComponent();
            page._Binder = DataBinder;
            page.TableName = TableName;
        }

        private void InitializeComponent()
        {
            this.page = new SYTAREX.DataUI.FormPage();
            ((System.ComponentModel.ISupportInitialize)(this.SpellChecker)).BeginInit();
            this.SuspendLayout();
            // 
            // SpellChecker
            // 
            this.SpellChecker.Options.DialogLanguage = C1.Win.C1SpellChecker.DialogLanguage.English;
            // 
            // page
            // 
            this.page.AutoScroll = true;
            this.page.BackColor = System.Drawing.Color.White;
            this.page.Dock = System.Windows.Forms.DockStyle.Fill;
            this.page.Location = new System.Drawing.Point(0, 30);
            this.page.Margin = new System.Windows.Forms.Padding(0);
            this.page.Name = "page";
            this.page.Size = new System.Drawing.Size(472, 309);
            this.page.TabIndex = 1;
            this.page.TableName = null;
            // 
            // baseRecordPageForm
            // 
            this.ClientSize = new System.Drawing.Size(472, 339);
            this.Controls.Add(this.page);
            this.Name = "baseRecordPageForm";
            this.Controls.SetChildIndex(this.page, 0);
            ((System.ComponentModel.ISupportInitialize)(this.SpellChecker)).EndInit();
            this.ResumeLayout(false);

        }

        public string TableName
        {
            get { return page.TableName; }
            set { page.TableName = value; }
        }




        /// <summary>
        /// Static entry point that initializes a form's binder for the given table
        /// </summary>
        public static void EditRecord(MetadataCache Metadata, string TableName, string UUID)
        {
            using (baseRecordPageForm frm = new baseRecordPageForm())
            {
                frm.DataBinder.TableName = TableName;
                frm.DataBinder.Init(Metadata);
                if (frm.Select(Metadata, UUID)) { frm.ShowDialog(); }
            }
        }

        /// <summary>
        /// Select the specified record for editing
        /// </summary>
        /// <param name="UUID"></param>
        /// <returns></returns>
        public override bool Select(MetadataCache metadata, string UUID)
        {
            // The page is bound to the metadata before it loads the record. If nothing loads, the
            // form closes and false tells the caller not to show it.
            page.Init(metadata);

            page.Select(UUID);
            if (DataBinder.Record == null)
            {
                Close();
                return false;
            }

            this.Text = DataBinder.TableMetadata.Singular + " Details";
            return true;
        }

        /// <summary>
        /// Select the specified record for editing
        /// </summary>
        /// <param name="dr"></param>
        public override void Select(MetadataCache metadata, System.Data.DataRow dr)
        {
            page.Init(metadata);

            // Same order as above: page first, then the base loads the row into the binder.
            base.Select(metadata, dr);

            this.Text = DataBinder.TableMetadata.Singular + " Details";
        }

        /// <summary>
        /// Returns the desired height of the form based on its containing
        /// fieldsets.
        /// </summary>
        public int FormHeight
        {
            get
            {
                // Window chrome plus page content plus toolBar. For example, Height 378 and
                // ClientSize.Height 339 give 39; with page.FormHeight 500 and toolBar.Height 30 the
                // result is 569.
                return Height - ClientSize.Height + page.FormHeight + toolBar.Height;
            }
        }

    }
}
