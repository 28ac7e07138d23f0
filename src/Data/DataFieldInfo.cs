using System.Windows.Forms;

namespace SYTAREX.Data
{
    /// <summary>
    /// What a DataBinder knows of one control: the field it is bound to and the label that names
    /// it. A control that only has a label is not bound.
    /// </summary>
    public class DataFieldInfo
    {
        public string DataFieldName = "";

        public Label DataFieldLabel;

        public DataFieldInfo(string DataFieldName)
        {
            this.DataFieldName = DataFieldName;
        }

        public DataFieldInfo(Label DataFieldLabel)
        {
            this.DataFieldLabel = DataFieldLabel;
        }

        public bool HasFieldName
        {
            get { return DataFieldName.Length > 0; }
        }
    }
}
