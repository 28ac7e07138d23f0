/*
 * Offers the users of the engine's cached UserInfo query in a drop-down list that shows FullName
 * and returns UUID. Init must run before Value is set, because the setter can only select among
 * rows already loaded. Each selection change raises the value change, and focus moves are relayed.
 */
using System;
using System.Data;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// A user from UserInfo, stored as its UUID and shown by full name; no user is NULL.
    /// </summary>
    public class FieldUserInfoUUID : FieldBase
    {
        private ComboBox cboValue;

        public FieldUserInfoUUID()
        {
            this.cboValue = new ComboBox();
            this.cboValue.Dock = DockStyle.Fill;
            this.cboValue.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboValue.Name = "cboValue";
            this.cboValue.DisplayMember = "FullName";
            this.cboValue.ValueMember = "UUID";
            this.cboValue.SelectedIndexChanged += delegate { DoValueChanged(); };
            this.cboValue.Enter += delegate { DoGotFocus(); };
            this.cboValue.Leave += delegate { DoLostFocus(); };
            this.Controls.Add(this.cboValue);
        }

        /// <summary>
        /// Loads the users (the engine's cached UserInfo query) by full name.
        /// </summary>
        public override void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
            // Binding a DataTable makes each combo item a DataRowView, which the Value setter
            // casts to.
            cboValue.DataSource = Binder.Engine.QueryCache("UserInfo", "", "", "", "FullName").ToTable();
        }

        public override object Value
        {
            // No selection reads as DBNull.
            get { return cboValue.SelectedIndex < 0 ? DBNull.Value : cboValue.SelectedValue; }
            set
            {
                string strUUID = SafeDataCaster.ToString(value, "");
                // Clearing first means a UUID with no match leaves nothing selected, so Value then
                // reads DBNull.
                cboValue.SelectedIndex = -1;
                foreach (DataRowView drv in cboValue.Items)
                {
                    // The comparison ignores case, and the loop does not stop at a match, so when
                    // several rows match, the last one is selected.
                    if (string.Compare(SafeDataCaster.ToString(drv["UUID"], ""), strUUID, true) == 0)
                    {
                        cboValue.SelectedItem = drv;
                    }
                }
            }
        }

        public override string DisplayValue()
        {
            // The shown full name, or an empty string when nothing is selected.
            return cboValue.Text;
        }
    }
}
