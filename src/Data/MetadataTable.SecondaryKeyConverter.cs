/*
 * Supplies the property grid with a drop-down of field names for a MetadataTable's key properties.
 * Each request reads the edited table's MDFields rows through its engine, sorted by name, and
 * offers them only as suggestions, so any other typed string is still accepted.
 */
using System.ComponentModel.Design.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace SYTAREX.Data
{
    public partial class MetadataTable
    {
        public class SecondaryKeyConverter : StringConverter
        {
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                // Any other kind of instance yields null, which leaves the grid with no list.
                if (context.Instance is MetadataTable)
                {
                    MetadataTable objMeta = (MetadataTable)context.Instance;

                    List<string> colFieldList = new List<string>();
                    // The table's Name is bound to @TableName, and the query runs again on every
                    // drop-down request.
                    DataTable dtFields = objMeta.Metadata.Engine.ExecuteTableReader("select FieldName from MDFields where TableName=@TableName order by FieldName", "MDFields", objMeta.Name);
                    foreach (DataRow drField in dtFields.Rows)
                    {
                        colFieldList.Add((string)drField["FieldName"]);
                    }
                    return new StandardValuesCollection(colFieldList.ToArray());
                }
                else
                    return null;

            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return false;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

        }
    }
}
