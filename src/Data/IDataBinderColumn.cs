/*
 * Declares what a bound column provides: a value and its display text, a validity flag, setup from
 * a DataBinder, and validation.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace SYTAREX.Data
{
    public delegate void IDataBinderColumnInitializeHandler(DataBinder Binder);

    public interface IDataBinderColumn
    {
        /// <summary>
        /// Browsable(false) keeps Value out of the Windows Forms property grid.
        /// </summary>
        [Browsable(false)]
        Object Value { get; set; }

        String DisplayValue();

        Boolean DataIsValid { get; set; }

        void Init(DataBinder Binder, MetadataField fieldMetadata = null);
                      
        void IsValid(DataBinderIsValidArgs e);
    }
}
