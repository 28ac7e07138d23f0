using SYTAREX.UI.Graphite;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// Lets an OrderBuilder take metadata fields, adding each by Name and Caption.
    /// </summary>
    public class DBOrderBuilder : OrderBuilder
    {
        public void AddMDField(SYTAREX.Data.MetadataField Field)
        {
            base.AddField(Field.Name, Field.Caption);
        }
    }
}
