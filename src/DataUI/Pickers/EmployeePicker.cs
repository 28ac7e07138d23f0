/*
 * An owner-drawn picker that shows one selected employee with an active or inactive glyph and lets
 * the user choose another. It starts disabled. An Init overload loads the cached employee view, or
 * shares another picker's view, and then decides how choices are offered: above 20 rows a popup
 * list is used, otherwise a context menu built on first click. Each selection path stores the UUID
 * in _strValue, calls GetSelection to find the row, name and active state, repaints, and raises
 * Changed. The Selected* properties read columns of the found row.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using SYTAREX.UI.Popups;
using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI.Pickers
{
    [Designer(typeof(EmployeePickerDesigner))]
    public class EmployeePicker : UserControl, IDataBinderColumn
    {
        /// <summary>
        /// The row count above which the popup list replaces the context menu. Exactly 20 rows
        /// still use the menu.
        /// </summary>
        private const int MAX_MENU_SIZE = 20;
        public delegate void OpenContactHandler(string UUIDContact);

        public event OpenContactHandler OpenContact;
        public event SimpleEventHandler Changed;

        /// <summary>
        /// When true, clicks open neither the list nor the menu, but Value can still be set in
        /// code.
        /// </summary>
        public bool ReadOnly;

        /// <summary>
        /// _blnListLoaded makes ShowMenu build its items only once. The two mouse flags choose the
        /// button image state in OnPaint, and _blnEmployeeActive picks the glyph.
        /// </summary>
        private bool _blnListLoaded, _blnMouseDown, _blnMouseOverButton, _blnEmployeeActive = true;
        /// <summary>
        /// The row matching _strValue, or null when none matches. Only GetSelection sets it.
        /// </summary>
        private DataRowView _drSelected;
        private DataView _dvEmployees;
        private EmployeePickerDropDown _lstEmployees;
        private Popup _popup;

        private string _strCaption = "";
        private string _strValue = "";
        private string _strRoleFilter = "";

        /// <summary>
        /// Set by InitList: true means the popup list is used, false means the context menu.
        /// </summary>
        private bool _blnShowList;

        public EmployeePicker()
        {
            InitializeComponent();
            // Paints double-buffered, because each mouse-state change repaints the whole control.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            // Stays disabled, and so draws the disabled button, until an Init overload runs.
            this.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        private System.ComponentModel.IContainer components;
        private ContextMenuStrip mnuContext;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mnuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // mnuContext
            // 
            this.mnuContext.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.mnuContext.Name = "mnuContext";
            this.mnuContext.Size = new System.Drawing.Size(61, 4);
            // 
            // EmployeePicker
            // 

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.MaximumSize = new System.Drawing.Size(2000, 21);
            this.MinimumSize = new System.Drawing.Size(21, 21);
            this.Name = "EmployeePicker";
            this.Size = new System.Drawing.Size(150, 21);
            this.ResumeLayout(false);

        }
        #endregion

        public string DataView
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        public bool DataIsValid { get { return true; } set { } }

        public void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
            this.Init(Binder.Engine);
        }

        public void IsValid(DataBinderIsValidArgs e)
        {
        }

        public string DisplayValue()
        {
            return SafeDataCaster.ToString(_strCaption, "");
        }

        public object Value
        {
            get
            {
                return _strValue;
            }
            set
            {
                // Unlike the menu and list paths, this path raises Changed on any assignment, even
                // from code or with the same UUID.
                _strValue = SafeDataCaster.ToString(value, "");
                this.GetSelection();
                this.Invalidate();
                if (Changed != null) Changed(this);
            }
        }

        public void Init(AdvancedDataEngine Engine)
        {
            this.Enabled = (Engine != null);

            _dvEmployees = Engine.QueryCache("vwREFEmpoloyees", "", "", "", "");

            InitList();
        }

        /// <summary>
        /// Shares the other picker's loaded view, so that picker must be initialised first. This
        /// one is enabled only when the view has rows.
        /// </summary>
        public void Init(EmployeePicker cboOwner)
        {
            _dvEmployees = cboOwner._dvEmployees;

            this.Enabled = (_dvEmployees.Count > 0);

            InitList();
        }

        private void InitList()
        {
            // For example, 25 rows give the popup list and 12 rows give the menu.
            _blnShowList = _dvEmployees.Count > MAX_MENU_SIZE;

            if (_blnShowList)
            {
                // The role filter is read only here, when the list is built, so RoleFilter must be
                // set before Init to affect it.
                _lstEmployees = new EmployeePickerDropDown(_dvEmployees, _strRoleFilter);
                _lstEmployees.EmployeeSelected += this.EmployeeSelected;
                // A 150-pixel picker whose list has 3 columns gives 450 pixels. ShowDropDown later
                // resets the width to twice the picker's width.
                _lstEmployees.Width = this.Width * _lstEmployees.NumColumns;
                _popup = new Popup(_lstEmployees);
                _popup.ResizeContents();
                _popup.Closed += _popup_Closed;
            }
        }

        private void EmployeeSelected(string uuid)
        {
            // Closes the popup first, then applies the choice the same way the menu path does.
            _popup.Close();
            _strValue = uuid;
            this.GetSelection();
            this.Invalidate();
            if (Changed != null) Changed(this);
        }

        void _popup_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
        }

        public string SelectedMail
        {
            get
            {
                if (_drSelected != null) return _drSelected["email"].ToString();
                return "";
            }
        }

        public string SelectedName
        {
            get
            {
                if (_drSelected != null) return _drSelected["FullName"].ToString();
                return "";
            }
        }
        public string SelectedAddress
        {
            get
            {
                if (_drSelected != null) return _drSelected["AddressBusiness"].ToString();
                return "";
            }
        }
        public string SelectedPhone
        {
            get
            {
                if (_drSelected != null) return _drSelected["PhoneBusiness"].ToString();
                return "";
            }
        }
        public string SelectedFAX
        {
            get
            {
                if (_drSelected != null) return _drSelected["PhoneFAX"].ToString();
                return "";
            }
        }

        public string SelectedUUID
        {
            get { return _strValue; }
        }

        public string RoleFilter
        {
            get { return _strRoleFilter; }
            set { _strRoleFilter = value; }
        }

        /// <summary>
        /// Matches UUIDs case-insensitively and stops at the first hit. If nothing matches or no
        /// view is loaded, the row stays null, the caption is empty and the glyph shows as active.
        /// </summary>
        private DataRowView GetSelection()
        {
            _drSelected = null;
            _strCaption = "";
            _blnEmployeeActive = true;

            if (_dvEmployees != null)
            {
                foreach (DataRowView dr in _dvEmployees)
                {
                    if (string.Compare((string)dr["UUID"], _strValue, true) == 0)
                    {
                        _drSelected = dr;
                        _strCaption = SafeDataCaster.ToString(_drSelected["FullName"], "");
                        _blnEmployeeActive = SafeDataCaster.ToInt(_drSelected["EmployeeType"]) == 1;
                        break;
                    }
                }
            }

            return _drSelected;
        }

        /// <summary>
        /// The background image stacks four button states, each 21 pixels high: normal at 0, hover
        /// at 21, pressed at 42 and disabled at 63. i is the top of the chosen state, and pressed
        /// shows only while the mouse is also over the control.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            int i = 0;

            if (this.Enabled)
            {
                if (_blnMouseOverButton)
                {
                    i = 1 * 21;
                    if (_blnMouseDown)
                    {
                        i = 2 * 21;
                    }
                }
            }
            else
            {
                i = 3 * 21;
            }

            // Three slices form the button. The 3-pixel left edge goes at 0, a 16-pixel slice from
            // x 5 goes at Width - 13, and a 2-pixel strip from x 3 is stretched across Width - 16
            // pixels between them.
            e.Graphics.DrawImage(global::SYTAREX.Data.Properties.Resources.ComboButtonBackground, 0, 0, new Rectangle(0, i, 3, 21), GraphicsUnit.Pixel);
            e.Graphics.DrawImage(global::SYTAREX.Data.Properties.Resources.ComboButtonBackground, this.Width - 13, 0, new Rectangle(5, i, 16, 21), GraphicsUnit.Pixel);
            e.Graphics.DrawImage(global::SYTAREX.Data.Properties.Resources.ComboButtonBackground, new Rectangle(3, 0, this.Width - 16, 21), new Rectangle(3, i, 2, 21), GraphicsUnit.Pixel);

            // The text area leaves 22 pixels on each side for the glyph and the button part. For a
            // 150x21 control it ends at x 22, y 2, 106 wide and 19 high.
            Rectangle r = this.ClientRectangle;
            r.Inflate(-22, -1);
            r.Y = r.Y + 1;

            if (this._blnEmployeeActive)
                e.Graphics.DrawImage(global::SYTAREX.Data.Properties.Resources.EmployeeActive, 4, 2);
            else
                e.Graphics.DrawImage(global::SYTAREX.Data.Properties.Resources.EmployeeInactive, 4, 2);

            using (StringFormat fmt = new StringFormat())
            {
                fmt.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString(_strCaption, this.Font, Brushes.Black, r, fmt);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _blnMouseOverButton = true;
            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _blnMouseOverButton = false;
            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _blnMouseDown = true;
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _blnMouseDown = false;
            this.Invalidate();
        }

        /// <summary>
        /// The base OnClick is not called, so Click handlers attached to the picker do not run.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (ReadOnly) return;
            if (_blnShowList)
            {
                ShowDropDown();
            }
            else
            {
                ShowMenu();
            }
        }

        /// <summary>
        /// Marks the current value in the list, shows the list below the picker and moves focus to
        /// it.
        /// </summary>
        private void ShowDropDown()
        {
            _lstEmployees.SelectEmployee(this._strValue);
            _lstEmployees.Width = this.Width * 2;
            _popup.ShowBelow(this);
            _lstEmployees.Focus();
        }

        private void ShowMenu()
        {
            ToolStripMenuItem mnu;

            // The menu is built once from the view as it stands at the first click, so later
            // changes to the view do not show.
            if (!_blnListLoaded)
            {
                mnuContext.Items.Clear();

                // The "-" entry has an empty tag, so choosing it clears the value and leaves the
                // caption empty.
                mnu = new ToolStripMenuItem("-", global::SYTAREX.Data.Properties.Resources.EmployeeActive, new EventHandler(EmployeeClicked));
                mnu.Tag = "";
                mnuContext.Items.Add(mnu);

                foreach (DataRowView dr in _dvEmployees)
                {
                    // Type-1 employees with a non-empty name go at the top level and type-2
                    // employees go into the submenu. Other types and blank names are left out.
                    if (SafeDataCaster.ToInt(dr["EmployeeType"]) == 1 && SafeDataCaster.ToString(dr["FullName"], "").Length > 0)
                    {
                        mnu = new ToolStripMenuItem(string.Format("{0}", dr["FullName"]), global::SYTAREX.Data.Properties.Resources.EmployeeActive, new EventHandler(EmployeeClicked));
                        mnu.Tag = dr["UUID"];
                        mnuContext.Items.Add(mnu);
                    }
                }

                ToolStripMenuItem
                    groupMenu = new ToolStripMenuItem("Inactive Employees", global::SYTAREX.Data.Properties.Resources.EmployeeInactive);

                foreach (DataRowView dr in _dvEmployees)
                {
                    if (SafeDataCaster.ToInt(dr["EmployeeType"]) == 2 && SafeDataCaster.ToString(dr["FullName"], "").Length > 0)
                    {
                        mnu = new ToolStripMenuItem(string.Format("{0}", dr["FullName"]),
                            global::SYTAREX.Data.Properties.Resources.EmployeeInactive, new EventHandler(EmployeeClicked));
                        mnu.Tag = dr["UUID"];
                        groupMenu.DropDownItems.Add(mnu);
                    }
                }

                // The submenu is added only when it has entries; otherwise it is disposed.
                if (groupMenu.DropDownItems.Count > 0)
                {
                    mnuContext.Items.Add(groupMenu);
                }
                else
                {
                    groupMenu.DropDownItems.Clear();
                    groupMenu.Dispose();
                    groupMenu = null;
                }
                _blnListLoaded = true;
            }

            mnuContext.Show(this, 0, this.Height);

        }

        private void EmployeeClicked(object sender, EventArgs e)
        {
            ToolStripMenuItem mnu = (ToolStripMenuItem)sender;
            // The tag holds the row's UUID, or "" for the blank entry.
            _strValue = (string)mnu.Tag;
            this.GetSelection();
            this.Invalidate();
            if (Changed != null) Changed(this);
        }
    }
}
