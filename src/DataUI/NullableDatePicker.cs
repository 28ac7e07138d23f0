/*
 * Date picker built on NullableCalendar that a DataBinder can bind as a column. The binder's
 * untyped Value clears the date on DBNull or null, converts anything else with
 * SafeDataCaster.ToDateTime, then repaints.
 */
using System;

using SYTAREX.Data;
using SYTAREX.Services;
using SYTAREX.UI.Misc;

namespace SYTAREX.DataUI  {
    [global::System.Drawing.ToolboxBitmap(@"P:\SYTAREX\Library\Data\UI\Editors\NullableDatePicker.toolbox.png")]
    public partial class NullableDatePicker : NullableCalendar, IDataBinderColumn  {
        public string DisplayValue() {
            return SafeDataCaster.ToString(this.Value, "");
        }

        #region IDataBinderColumn Implimentation
        /// <summary>
        /// Validation always passes: the getter returns true and assignments are ignored.
        /// </summary>
        public bool DataIsValid {
            get {
                return true;
            }
            set {
            }
        }
        void IDataBinderColumn.Init(DataBinder Binder, MetadataField fieldMetadata = null) { }
        void IDataBinderColumn.IsValid(DataBinderIsValidArgs e) { }
        object IDataBinderColumn.Value {
            get {
                return this.Value;
            }
            set {
                // An empty database field and a null both leave the picker with no date.
                if (value == DBNull.Value || value == null) {
                    this.Value = null;
                } else {
                    this.Value = SafeDataCaster.ToDateTime(value);
                }
                // Requests a repaint so the new value shows.
                this.Invalidate();
            }
        }
        #endregion
    }
}
