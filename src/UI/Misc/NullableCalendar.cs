using System;
using System.Windows.Forms;
using SYTAREX.Services;

namespace SYTAREX.UI.Misc
{
    /// <summary>
    /// A date picker whose Value may be null (no date, shown blank); picking a date ends that.
    /// </summary>
    public class NullableCalendar : DateTimePicker
    {
        private bool _blnNull;
        private bool _blnSetting;
        private string _strFormat = "MMMM d, yyyy";

        public NullableCalendar()
        {
            base.Format = DateTimePickerFormat.Custom;
            base.CustomFormat = _strFormat;
        }

        /// <summary>
        /// A DateTime, or null for no date (as are DBNull and empty text).
        /// </summary>
        public new object Value
        {
            get { return _blnNull ? null : (object)base.Value; }
            set
            {
                _blnSetting = true;
                _blnNull = SafeDataCaster.ToString(value, "").Trim().Length == 0;
                if (!_blnNull) { base.Value = SafeDataCaster.ToDateTime(value); }
                base.CustomFormat = _blnNull ? " " : _strFormat;
                _blnSetting = false;
            }
        }

        /// <summary>
        /// The date as yyyymmdd (SafeDataCaster.DateToValue); 0 is no date.
        /// </summary>
        public int ValueInt
        {
            get { return _blnNull ? 0 : SafeDataCaster.DateToValue(base.Value); }
            set { Value = value == 0 ? null : (object)SafeDataCaster.DateFromValue(value); }
        }

        /// <summary>
        /// The custom format the date is shown in, for example "MMMM d, yyyy".
        /// </summary>
        public new string Format
        {
            get { return _strFormat; }
            set
            {
                _strFormat = value;
                if (!_blnNull) { base.CustomFormat = value; }
            }
        }

        /// <summary>
        /// The shown date; text that is no date sets no date.
        /// </summary>
        public override string Text
        {
            get { return _blnNull ? "" : base.Text; }
            set
            {
                DateTime dtmValue;
                Value = DateTime.TryParse(value, out dtmValue) ? (object)dtmValue : null;
            }
        }

        protected override void OnValueChanged(EventArgs eventargs)
        {
            if (!_blnSetting && _blnNull)
            {
                _blnNull = false;
                base.CustomFormat = _strFormat;
            }
            base.OnValueChanged(eventargs);
        }
    }
}
