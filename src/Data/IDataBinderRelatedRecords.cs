using System;
using System.Windows.Forms;
using System.Data;
using SYTAREX.Data;

namespace SYTAREX.Data
{
    /// <summary>
    /// Declares how related records join a DataBinder: select, lazy select, validation and dirty
    /// checks, and a Boolean update inside a transaction.
    /// </summary>
    public interface IDataBinderRelatedRecords
    {
        void Select(DataBinder Binder);
        void IsValid(DataBinderIsValidArgs e);
        void LazySelect(DataBinderLazySelectArgs e);
        void IsDirty(DataBinderIsDirtyArgs e);
        Boolean Update(DataBinder Binder, IDbTransaction Transaction);
    }
}
