#region Using Directives

using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.Services;
using SYTAREX.Data.Properties;

#endregion

namespace SYTAREX.DataUI.Editors
{
    /// <summary>
    /// Provides a dropdown for selecting a SQL user name.
    /// </summary>
    public class SqlUserNamePicker : ComboBox, IDataBinderColumn
    {
        private DataBinder _Binder;

        public SqlUserNamePicker()
        {
            this.InitializeComponent();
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
            _Binder = Binder;
            Items.Clear();
            // Lists logins and Windows users or groups from the current database's sysusers,
            // sorted by name.
            string s = "select name from dbo.sysUsers u" +

                        " WHERE u.islogin = 1 or u.isntname = 1 or u.isntgroup = 1" +
                        " order by name";

            // Items are reloaded on each Init, and Clear runs first so repeated calls do not
            // duplicate names.
            DataTable dt = _Binder.Engine.OpenTable(s);
            foreach (DataRow dr in dt.Rows)
            {
                Items.Add(dr["name"]);
            }

        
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

        public object Value
        {
            get
            {
                return this.Text;
            }
            set
            {
                // Text is set directly, so a name not in the list is still accepted and returned
                // by Value; null becomes an empty string.
                this.Text = SafeDataCaster.ToString(value, "");
            }
        }

        #endregion

    
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // SqlUserNamePicker
            // 
            this.DropDown += new System.EventHandler(this.SqlUserNamePicker_DropDown);
            this.ResumeLayout(false);
        }

        private void SqlUserNamePicker_DropDown(object sender, EventArgs e) {
        }
    }
}
