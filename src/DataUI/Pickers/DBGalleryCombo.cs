/*
 * Adapts a gallery combo to the data-binder column contract. The bound value is the selected key
 * as text, validation always passes, and Init and IsValid do nothing. Items come from a DataTable
 * or DataView, and the table's column layout decides which columns give each item's key, caption
 * and description.
 */
using System;
using System.Data;
using System.Windows.Forms;

using SYTAREX.UI.Plastic;
using SYTAREX.UI.Plastic.Gallery;
using SYTAREX.Data;

using SYTAREX.Services;

namespace SYTAREX.DataUI.Pickers
{
    public class DBGalleryCombo : GalleryCombo, IDataBinderColumn
    {
        public string DisplayValue()
        {
            return SafeDataCaster.ToString(Value, "");
        }
        public object Value
        {
            get
            {
                return this.SelectedKey;
            }
            set
            {
                this.SelectedKey = SafeDataCaster.ToString(value, "");
            }
        }

        /// <summary>
        /// Always reports valid, and assignments are ignored.
        /// </summary>
        public bool DataIsValid { get { return true; } set { } }

        public void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
        }

        public void IsValid(DataBinderIsValidArgs e)
        {
        }
        /// <summary>
        /// The first matching layout wins. With a Key column, the key comes from Key, and Caption
        /// and Description are read by name. Otherwise, with a Caption column, Caption serves as
        /// both key and caption. Otherwise, exactly three columns map by position to key, caption
        /// and description. Exactly two columns give the first as key and caption and the second as
        /// description, so a row ("E7", "Seller") yields key "E7", caption "E7", description
        /// "Seller". Any other layout adds nothing.
        /// </summary>
        public void AddItems(DataTable dt)
        {
            if (dt.Columns.Contains("Key"))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // A Key that is not a string is read as its text, and DBNull as "".
                    this.AddItem(SafeDataCaster.ToString(dr["Key"], ""), SafeDataCaster.ToString(SafeDataCaster.GetColumnValue(dr, "Caption"), ""),
                        SafeDataCaster.ToString(SafeDataCaster.GetColumnValue(dr, "Description"), ""), null, true);
                }
            }
            else
                if (dt.Columns.Contains("Caption"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        this.AddItem(SafeDataCaster.ToString(dr["Caption"], ""), SafeDataCaster.ToString(SafeDataCaster.GetColumnValue(dr, "Caption"), ""),
                            SafeDataCaster.ToString(SafeDataCaster.GetColumnValue(dr, "Description"), ""), null, true);
                    }
                }
                else
                    if (dt.Columns.Count == 3)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            this.AddItem(SafeDataCaster.ToString(dr[0], ""), SafeDataCaster.ToString(dr[1], ""),
                                SafeDataCaster.ToString(dr[2], ""), null, true);
                        }
                    }
                    else
                        if (dt.Columns.Count == 2)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                this.AddItem(SafeDataCaster.ToString(dr[0], ""), SafeDataCaster.ToString(dr[0], ""),
                                    SafeDataCaster.ToString(dr[1], ""), null, true);
                            }
                        }
        }
        /// <summary>
        /// Uses the same column rules as the DataTable overload, checked against the view's
        /// underlying table. Only rows visible through the view are added, in the view's order.
        /// </summary>
        public void AddItems(DataView dv)
        {
            if (dv.Table.Columns.Contains("Key"))
            {
                foreach (DataRowView dr in dv)
                {
                    this.AddItem(SafeDataCaster.ToString(dr["Key"], ""), SafeDataCaster.ToString(SafeDataCaster.GetColumnValue(dr, "Caption"), ""),
                        SafeDataCaster.ToString(SafeDataCaster.GetColumnValue(dr, "Description"), ""), null, true);
                }
            }
            else
                if (dv.Table.Columns.Contains("Caption"))
                {
                    foreach (DataRowView dr in dv)
                    {
                        this.AddItem(SafeDataCaster.ToString(dr["Caption"], ""), SafeDataCaster.ToString(SafeDataCaster.GetColumnValue(dr, "Caption"), ""),
                            SafeDataCaster.ToString(SafeDataCaster.GetColumnValue(dr, "Description"), ""), null, true);
                    }
                }
                else
                    if (dv.Table.Columns.Count == 3)
                    {
                        foreach (DataRowView dr in dv)
                        {
                            this.AddItem(SafeDataCaster.ToString(dr[0], ""), SafeDataCaster.ToString(dr[1], ""),
                                SafeDataCaster.ToString(dr[2], ""), null, true);
                        }
                    }
                    else
                        if (dv.Table.Columns.Count == 2)
                        {
                            foreach (DataRowView dr in dv)
                            {
                                this.AddItem(SafeDataCaster.ToString(dr[0], ""), SafeDataCaster.ToString(dr[0], ""),
                                    SafeDataCaster.ToString(dr[1], ""), null, true);
                            }
                        }
        }
    }
}
