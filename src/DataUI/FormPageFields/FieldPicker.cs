/*
 * Hosts a picker control of type T that fills the field and hands binding, value and display text
 * straight to it, so the picker alone holds the value. Focus moves are relayed to the field, but
 * value changes are not; subclasses hook those up, as FieldEmployeePicker does.
 */
using System.Windows.Forms;
using SYTAREX.Data;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// A field around a picker that binds itself; the field's value is the picker's.
    /// </summary>
    public abstract class FieldPicker<T> : FieldBase where T : Control, IDataBinderColumn, new()
    {
        protected T cboValue;

        protected FieldPicker()
        {
            // The new() constraint on T is what lets the base class build the picker itself.
            this.cboValue = new T();
            this.cboValue.Dock = DockStyle.Fill;
            this.cboValue.Name = "cboValue";
            this.cboValue.Enter += delegate { DoGotFocus(); };
            this.cboValue.Leave += delegate { DoLostFocus(); };
            this.Controls.Add(this.cboValue);
        }

        public override void Init(DataBinder Binder, MetadataField fieldMetadata = null)
        {
            cboValue.Init(Binder, fieldMetadata);
        }

        public override object Value
        {
            get { return cboValue.Value; }
            set { cboValue.Value = value; }
        }

        public override string DisplayValue()
        {
            return cboValue.DisplayValue();
        }
    }
}
