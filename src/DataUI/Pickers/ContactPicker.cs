/*
 * Combo-style control that holds one contact's UUID and shows a label built from that contact's
 * row. Setting UUIDContact, directly or through Value, reads the row from the view named by
 * ContactsTableName through the metadata engine and repaints. Clicking the control opens the
 * frmFind dialog, and the context menu selects, clears, opens or e-mails the contact. Init must
 * supply metadata first: the control starts disabled, is enabled only for non-null metadata, and
 * every lookup uses _Metadata.Engine. Painting is done by the control itself, from bands of a
 * button background image chosen by hover, pressed and enabled state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI.Pickers
{
    /// <summary>
    /// ContactPickerDesigner adds a baseline snap line for this control in the designer.
    /// </summary>
    [global::System.ComponentModel.Designer(typeof(ContactPickerDesigner))]
    public class ContactPicker : UserControl, IDataBinderColumn
    {
        public delegate void OpenContactHandler(string UUIDContact);

        /// <summary>
        /// Blocks click-to-find and disables Select and Clear in the menu; code can still set
        /// UUIDContact.
        /// </summary>
        public bool ReadOnly;
        protected MetadataCache _Metadata;
        public enum ContactPickerDisplayModes
        {
            FullNameAndCompany,
            Company,
            FullName,
        }
        ContactPickerDisplayModes _DisplayMode;
        /// <summary>
        /// These mouse flags choose the band of the background image that OnPaint draws.
        /// </summary>
        bool _blnMouseDown;
        bool _blnMouseOverButton;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip mnuContext;
        private System.Windows.Forms.ToolStripMenuItem mnuSelectContact;
        private System.Windows.Forms.ToolStripMenuItem mnuContactClear;
        private System.Windows.Forms.ToolStripMenuItem mnuContactOpen;
        private System.Windows.Forms.ToolStripMenuItem mnuContactEMail;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;

        // Data
        protected string _UUIDContact = "";
        /// <summary>
        /// FetchContactInfo queries this view by its UUID column, and FindContact reads UUID from
        /// the row chosen in the find dialog.
        /// </summary>
        private string _strContactsTableName = "vwContacts";
        /// <summary>
        /// The fetched contact row, or null when there is no contact or no row matched. Label and
        /// the e-mail action read from it.
        /// </summary>
        protected DataRow _info;
        private string _strFilter = "";

        public ContactPicker()
        {
            InitializeComponent();
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // Stays disabled until Init receives metadata, because every lookup needs its engine.
            Enabled = false;
        }
        /// <summary>
        /// You have to define your table name to the right view in order to properly
        /// use the extended fields on the table
        /// </summary>
        public string ContactsTableName
        {
            get { return _strContactsTableName; }
            set { _strContactsTableName = value; }
        }
        public ContactPickerDisplayModes DisplayMode
        {
            get { return _DisplayMode; }
            set
            {
                _DisplayMode = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Values shorter than five characters, including "", count as no contact: the text and row
        /// are cleared without a query. For example, "abc" clears the picker, while a 36-character
        /// UUID runs a lookup.
        /// </summary>
        public virtual string UUIDContact
        {
            get { return _UUIDContact; }
            set
            {
                _UUIDContact = value;
                if (value.Length < 5)
                {
                    this.Text = "";
                    _info = null;
                }
                else
                {
                    _info = FetchContactInfo();
                    this.Text = Label;
                }
                Invalidate();
            }
        }
        public DataRow SelectedContactInfo
        {
            get
            {
                // When no row is cached, this queries again with the current UUID, even a short
                // one.
                if(_info == null)return FetchContactInfo();
                return _info;
            }
        }
        public event OpenContactHandler OpenContact;
        #region Exposed Functions
        /// <summary>
        /// Opens a modal find window and sets the picker to the chosen contact.
        /// </summary>
        public void FindContact()
        {
            DataRowView drv;
            // A non-empty Filter is passed to the find dialog together with a flag that tells it
            // to apply the filter.
            bool filter = _strFilter.Length > 0;
            if (frmFind.Find(_Metadata, _strContactsTableName, out drv, filter, _strFilter, "") == System.Windows.Forms.DialogResult.OK)
            {
                if (drv != null) 
                    UUIDContact = drv["UUID"].ToString();
                else
                    UUIDContact = "";
            }
        }
        #endregion Exposed Functions
        #region Functions and Subrotitunes
        private DataRow FetchContactInfo()
        {
            // The view name is formatted into the SQL text, while the UUID goes as a parameter.
            // The same name is also passed as the table name for the returned row.
            string sql = string.Format("select * from {0} where UUID=@UUID", _strContactsTableName);
            _info = _Metadata.Engine.ExecuteRowReader(sql, _strContactsTableName, UUIDContact);
            // Refreshes the text from the new row; a missing row gives an empty label.
            this.Text = Label;
            return _info;
        }
        #endregion Functions and Subrotitunes


        #region IDataBinderColumn Members

        public void Init(MetadataCache metadata)
        {
            _Metadata = metadata;
            // Null metadata leaves the picker disabled.
            this.Enabled = _Metadata != null;
        }

        /// <summary>
        /// fieldMetadata is ignored; the metadata comes from the binder.
        /// </summary>
        public void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
            _Metadata = Binder.Metadata;
            this.Enabled = _Metadata != null;
        }
        
        public void IsValid(DataBinderIsValidArgs e)
        {
        }

        /// <summary>
        /// Returns the shown label, while Value returns the UUID.
        /// </summary>
        public string DisplayValue()
        {
            return SafeDataCaster.ToString(this.Text, "");
        }

        public object Value
        {
            get
            {
                return _UUIDContact;
            }
            set
            {
                // Goes through UUIDContact, so assigning a value also fetches the contact row.
                this.UUIDContact = SafeDataCaster.ToString(value, "");
            }
        }

        public bool DataIsValid
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        #endregion

        #region Drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            // Picks a 21-pixel-high band of ComboButtonBackground: 0 for normal, 21 for hovered,
            // 42 for hovered and pressed, 63 for disabled. Pressing without hovering stays at 0.
            int yimagepos = 0;

            if (this.Enabled)
            {
                if (_blnMouseOverButton)
                {
                    yimagepos = 21;
                    if (_blnMouseDown) yimagepos = 2 * 21;
                }
            }
            else
            {
                yimagepos = 3 * 21;
            }

            // The background is drawn in three pieces. A 3-pixel left edge comes first; a 16-pixel
            // piece taken from source x=5 is placed at Width-13; a 2-pixel slice from x=3 is
            // stretched to Width-16. For Width 150, the middle spans x 3 to 137, where the right
            // piece starts.
            e.Graphics.DrawImage(SYTAREX.Data.Properties.Resources.ComboButtonBackground,
                0, 0, new Rectangle(0, yimagepos, 3, 21), GraphicsUnit.Pixel);
            e.Graphics.DrawImage(SYTAREX.Data.Properties.Resources.ComboButtonBackground,
                this.Width - (16 - 3), 0, new Rectangle(5, yimagepos, 16, 21), GraphicsUnit.Pixel);
            e.Graphics.DrawImage(SYTAREX.Data.Properties.Resources.ComboButtonBackground,
                new Rectangle(3, 0, (this.Width - 16), 21), new Rectangle(3, yimagepos, 2, 21), GraphicsUnit.Pixel);

            // For a 150x21 control, Inflate(-2,-4) gives (2,4,146,13); the width then drops to 136
            // and Y becomes 3, which keeps the text clear of the icon.
            Rectangle crect = this.ClientRectangle;
            crect.Inflate(-2, -4);
            crect.Width -= 10;
            crect.Y-=1;

            e.Graphics.DrawString(Text, this.Font, Brushes.Black, crect);

            // No pick icon is drawn while the control is disabled.
            if (this.Enabled)
            {
                if (_blnMouseOverButton)
                {
                    e.Graphics.DrawImage(SYTAREX.Data.Properties.Resources.PickContact2, PointButton());
                }
                else
                {
                    e.Graphics.DrawImage(SYTAREX.Data.Properties.Resources.PickContact1, PointButton());
                }
 
            }

         }
        /// <summary>
        /// Same top-left corner as PointButton, with a size of 15 by 17 pixels.
        /// </summary>
        private Rectangle RectButton()
        {
            return new Rectangle(this.Width - 16 - 1, 2, 15, 17);
        }
        private Point PointButton()
        {
            return new Point(this.Width - 16 - 1, 2);
        }

        #endregion


        /// <summary>
        /// A Label column wins outright. Otherwise FullName and Company are joined with " @ " when
        /// both are non-empty. For example, FullName "X" and Company "Y" give "X @ Y", and Company
        /// "Y" alone gives "Y".
        /// </summary>
        public string Label
        {
            get {
                if (_info == null) return "";
                if (_info.Table.Columns.Contains("Label"))
                {
                    return _info["Label"] as string;
                }
                string s = "";
                if (_info.Table.Columns.Contains("FullName"))
                {
                    string full = _info["FullName"] as string;
                    if (!string.IsNullOrEmpty(full)) s = full;
                }
                if (_info.Table.Columns.Contains("Company"))
                {
                    if (s.Length > 0 && !string.IsNullOrEmpty(_info["Company"] as string))
                        s += " @ ";
                    // A null or missing Company value adds nothing, because concatenating null
                    // leaves the string unchanged.
                    s += _info["Company"] as string;
                }
                return s;

             }
        }

        public string Filter
        {
            get
            {
                return _strFilter;
            }
            set
            {
                _strFilter = value;
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The hover flag is set when the mouse enters any part of the control, not only the
            // icon.
            _blnMouseOverButton = true;
            Invalidate();
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _blnMouseOverButton = false;
            Invalidate();
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _blnMouseDown = true;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _blnMouseDown = false;
            Invalidate();
        }

        private void ContactPicker_Click(object sender, EventArgs e)
        {
            // A click anywhere on the control opens the find dialog unless ReadOnly is set.
            if (!ReadOnly) FindContact();
        }

        private void mnuContactEMail_Click(object sender, EventArgs e)
        {
            // Builds a mailto: URL from the row's eMail column and starts it through the shell,
            // which passes it to the registered mail handler.
            string url = string.Format("mailto:{0}", this._info["eMail"]);
            Process channel = new Process();
            channel.StartInfo.FileName = url;
            channel.StartInfo.UseShellExecute = true;
            channel.StartInfo.RedirectStandardOutput = false;
            channel.Start();
        }

        private void mnuContactClear_Click(object sender, EventArgs e)
        {
            UUIDContact = "";
        }

        private void mnuSelectContact_Click(object sender, EventArgs e)
        {
            FindContact();
        }

        private void mnuContactOpen_Click(object sender, EventArgs e)
        {
            // Opening is handed to the engine as an "OpenContact" component message carrying the
            // current UUID.
            this._Metadata.Engine.SendComponentMessage(this, "OpenContact", new UUIDEventArgs( this._UUIDContact) );
        }

        private void mnuContext_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clear and Open are enabled only when a contact UUID is set, EMail only when its row
            // was found; a ReadOnly picker offers neither Select nor Clear.
            mnuSelectContact.Enabled = !ReadOnly;
            mnuContactClear.Enabled = !ReadOnly && this._UUIDContact.Length > 0;
            mnuContactEMail.Enabled = this._info != null;
            mnuContactOpen.Enabled = this._UUIDContact.Length > 0;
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
            this.mnuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuSelectContact = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuContactClear = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContactOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContactEMail = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuContext
            // 
            this.mnuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSelectContact,
            this.toolStripSeparator1,
            this.mnuContactClear,
            this.mnuContactOpen,
            this.mnuContactEMail});
            this.mnuContext.Name = "mnuContext";
            this.mnuContext.Size = new System.Drawing.Size(158, 98);
            this.mnuContext.Opening += new System.ComponentModel.CancelEventHandler(this.mnuContext_Opening);
            // 
            // mnuSelectContact
            // 
            this.mnuSelectContact.Image = global::SYTAREX.Data.Properties.Resources.ContactSelect;
            this.mnuSelectContact.Name = "mnuSelectContact";
            this.mnuSelectContact.Size = new System.Drawing.Size(157, 22);
            this.mnuSelectContact.Text = "Select Contact";
            this.mnuSelectContact.Click += new System.EventHandler(this.mnuSelectContact_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(154, 6);
            // 
            // mnuContactClear
            // 
            this.mnuContactClear.Image = global::SYTAREX.Data.Properties.Resources.ContactClear;
            this.mnuContactClear.Name = "mnuContactClear";
            this.mnuContactClear.Size = new System.Drawing.Size(157, 22);
            this.mnuContactClear.Text = "Clear Contact";
            this.mnuContactClear.Click += new System.EventHandler(this.mnuContactClear_Click);
            // 
            // mnuContactOpen
            // 
            this.mnuContactOpen.Image = global::SYTAREX.Data.Properties.Resources.ContactOpen;
            this.mnuContactOpen.Name = "mnuContactOpen";
            this.mnuContactOpen.Size = new System.Drawing.Size(157, 22);
            this.mnuContactOpen.Text = "Open Contact...";
            this.mnuContactOpen.Click += new System.EventHandler(this.mnuContactOpen_Click);
            // 
            // mnuContactEMail
            // 
            this.mnuContactEMail.Image = global::SYTAREX.Data.Properties.Resources.ContactEMail;
            this.mnuContactEMail.Name = "mnuContactEMail";
            this.mnuContactEMail.Size = new System.Drawing.Size(157, 22);
            this.mnuContactEMail.Text = "EMail Contact...";
            this.mnuContactEMail.Click += new System.EventHandler(this.mnuContactEMail_Click);
            // 
            // ContactPicker
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ContextMenuStrip = this.mnuContext;
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.MaximumSize = new System.Drawing.Size(2000, 21);
            this.MinimumSize = new System.Drawing.Size(21, 21);
            this.Name = "ContactPicker";
            this.Size = new System.Drawing.Size(150, 21);
            this.Click += new System.EventHandler(this.ContactPicker_Click);
            this.mnuContext.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
    #region Designer

    /// <summary>
    /// Adds a baseline snap line at offset 15 so the picker's text lines up with other controls in
    /// the designer.
    /// </summary>
    class ContactPickerDesigner : System.Windows.Forms.Design.ControlDesigner
    {
        public override System.Collections.IList SnapLines
        {
            get
            {
                System.Collections.IList snapLines = base.SnapLines;
                snapLines.Add(new System.Windows.Forms.Design.Behavior.SnapLine(System.Windows.Forms.Design.Behavior.SnapLineType.Baseline, 15));
                return snapLines;
            }
        }
    }
    #endregion

}
