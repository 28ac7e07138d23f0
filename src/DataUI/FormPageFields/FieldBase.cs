using System;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// A captioned field of a FormPage: the caption (Text) is drawn in the left margin and the
    /// derived field's input control fills the rest. It reports each change of its inner
    /// controls' text as FieldValueChanged.
    /// </summary>
    public class FieldBase : UserControl, IFormField, IDataBinderColumn
    {
        protected const string FIELD_FONT_NAME = "Tahoma";

        /// <summary>
        /// The metadata field the page built this field from; FormPage reads its Equation.
        /// </summary>
        internal MetadataField _metadata;
        private object _objValue;
        private string[] _ListItems = new string[0];
        private string _strDescription = "";
        private string _strExtMetadata = "";
        private bool _blnRequired;
        private bool _blnReadOnly;
        private bool _blnDataIsValid = true;
        private bool _blnFocused;

        public event SimpleEventHandler FieldValueChanged;
        public event FieldSendMessageHandler FieldSendMessage;

        public FieldBase()
        {
            this.Font = new Font(FIELD_FONT_NAME, 8.25F);
            this.Padding = new Padding(104, 2, 2, 2);
            this.Size = new Size(526, 27);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public virtual object Value
        {
            get { return _objValue; }
            set { _objValue = value; }
        }

        public virtual string[] ListItems
        {
            get { return _ListItems; }
            set { _ListItems = value; }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        public string Description
        {
            get { return _strDescription; }
            set { _strDescription = value; }
        }

        public bool Required
        {
            get { return _blnRequired; }
            set { _blnRequired = value; Invalidate(); }
        }

        public string ExtMetadata
        {
            get { return _strExtMetadata; }
            set { _strExtMetadata = value; }
        }

        /// <summary>
        /// Text boxes become read-only; other input controls are disabled.
        /// </summary>
        public virtual bool ReadOnly
        {
            get { return _blnReadOnly; }
            set
            {
                _blnReadOnly = value;
                foreach (Control c in this.Controls)
                {
                    if (c is TextBoxBase) { (c as TextBoxBase).ReadOnly = value; }
                    else { c.Enabled = !value; }
                }
            }
        }

        /// <summary>
        /// The width of the caption margin left of the input control.
        /// </summary>
        public int CaptionWidth
        {
            get { return Padding.Left - 4; }
            set { Padding = new Padding(value + 4, Padding.Top, Padding.Right, Padding.Bottom); }
        }

        public virtual void Clear()
        {
            Value = null;
        }

        protected void DoGotFocus()
        {
            _blnFocused = true;
            Invalidate();
        }

        protected void DoLostFocus()
        {
            _blnFocused = false;
            Invalidate();
        }

        protected void DoValueChanged()
        {
            if (FieldValueChanged != null)
            {
                FieldValueChanged(this);
            }
        }

        protected void DoSendMessage(string Message, object Args)
        {
            if (FieldSendMessage != null)
            {
                FieldSendMessage(this, Message, Args);
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.TextChanged += delegate { DoValueChanged(); };
        }

        /// <summary>
        /// Required captions are bold, a failed validation shows the caption red and the focused
        /// field's caption is blue.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color color = !_blnDataIsValid ? Color.Red : _blnFocused ? Color.RoyalBlue : ForeColor;
            using (Font f = new Font(FIELD_FONT_NAME, 9, _blnRequired ? FontStyle.Bold : FontStyle.Regular))
            {
                TextRenderer.DrawText(e.Graphics, Text, f, new Rectangle(2, Padding.Top + 2, CaptionWidth, Height - Padding.Top), color, TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.EndEllipsis);
            }
        }

        #region IDataBinderColumn
        public virtual string DisplayValue()
        {
            return SafeDataCaster.ToString(Value, "");
        }

        public bool DataIsValid
        {
            get { return _blnDataIsValid; }
            set { _blnDataIsValid = value; Invalidate(); }
        }

        public virtual void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
        }

        public virtual void IsValid(DataBinderIsValidArgs e)
        {
        }
        #endregion
    }
}
