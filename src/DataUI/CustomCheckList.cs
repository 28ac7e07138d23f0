using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Text;
using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// This control implements a multivalued checklist with an eye towards unifing it with the datamodel
    /// </summary>
    /// <remarks></remarks>
    public class CustomCheckList:CheckedListBox, IDataBinderColumn
    {
		/// <summary>
		/// Set by Init and used by SelectElements. TableName and FieldName must be set before Init
		/// runs the query.
		/// </summary>
		private DataEngine _engine;
		private string _fieldName;
		private string _tableName;

		public string TableName {
			get { return _tableName; }
			set { _tableName = value; }
		}
		public string FieldName {
			get { return _fieldName; }
			set { _fieldName = value; }
		}

		public void Init(DataEngine engine, MetadataField fieldMetadata)
		{
			_engine = engine;
            List<string> Options = SelectElements();
            // Null means the query failed and the error was already shown; the existing items
            // stay.
            if ((Options == null))
            {
                return;
            }

            // Suspends repainting so the list is not redrawn after each added item.
            this.BeginUpdate();

            Items.Clear();
            foreach (object Opt in Options)
            {
                Items.Add(Opt);
            }
            this.EndUpdate();
        }

        /// <summary>
        /// Get our primary list of provisioned elements from the database.
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        private List<string> SelectElements()
        {
            List<string> ElementList = new List<string>();
            DataTable Elements;
            string SQL;

            try
            {
                // One item per row of the column, sorted by it. Duplicate values in the column
                // give duplicate items.
                SQL = string.Format("SELECT {0} FROM {1} ORDER BY {0}", _fieldName, _tableName);
                Elements = this._engine.ExecuteTableReader(SQL, this._tableName, null);
                foreach (DataRow dr in Elements.Rows)
                {
                    // Only the first column is read; a DBNull value becomes "" through ToString.
                    ElementList.Add(dr[0].ToString());
                }
            }
            catch (System.Exception Except)
            {
                System.Windows.Forms.MessageBox.Show("An error has occured while selecting the check-list items.\n\n" + Except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ElementList = null;
            }

            return ElementList;
        }

        /// <summary>
        /// Parse the elements in the list into individual tokens.  Then mark them boolen.
        /// </summary>
        /// <param name="text"></param>
        /// <remarks></remarks>
        private void SplitElementText(string text)
        {
            // Uses the same ", " separator as JoinElementText. For example, "Red, Blue" checks Red
            // and Blue and unchecks the rest. Tokens with no matching item are ignored.
            string[] seps = new string[] { ", " };
            List<string> elTokens = new List<string>(text.Split(seps, System.StringSplitOptions.None));
            int i;
            for (i = 0; i <= Items.Count - 1; i++)
            {
                SetItemChecked(i, elTokens.Contains(Items[i].ToString()));
            }
        }

        /// <summary>
        /// combine the elements into a string of text for storage in the value of the control
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        private string JoinElementText()
        {
            // With Red and Blue checked this gives "Red, Blue"; with none checked it gives "". An
            // item whose text contains ", " reads back as two tokens.
            System.Text.StringBuilder ElementValue = new System.Text.StringBuilder();
            int i = 0;

            for (i = 0; i <= Items.Count - 1; i++)
            {
                if (GetItemChecked(i))
                {
                    if (ElementValue.Length > 0)
                    {
                        ElementValue.Append(", ");
                    }
                    ElementValue.Append(Items[i]);
                }
            }

            return ElementValue.ToString();
        }

		public bool DataIsValid
		{
			// Always reports valid; anything assigned is ignored.
			get {
				return true;
			}
			set { }
        }

        public void Init(SYTAREX.Data.DataBinder Binder, MetadataField fieldMetadata = null)
        {
        }

        public void IsValid(SYTAREX.Data.DataBinderIsValidArgs e)
        {
        }

        public string DisplayValue()
        {
            return SafeDataCaster.ToString(Value, "");
        }

        /// <summary>
        /// set or get the check list items value as a string in a comma separated list.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public object Value
        {
            get {
                return JoinElementText();
            }
            set {
                SplitElementText(value.ToString());
            }
        }
    }
}
