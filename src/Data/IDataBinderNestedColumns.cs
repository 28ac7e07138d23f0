using System.Collections.Generic;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.UI.Graphite;

namespace SYTAREX.Data
{
    /// <summary>
    /// Declares what a group of nested columns provides: setup, validation, select and update
    /// against a DataBinder, and its field names.
    /// </summary>
    public interface IDataBinderNestedColumns
    {
        void Init(DataBinder Binder);
        void IsValid(DataBinderIsValidArgs e);
        void Select(DataBinder Binder);
        void Update(DataBinder Binder);
        List<string> Fields();
    }
}
