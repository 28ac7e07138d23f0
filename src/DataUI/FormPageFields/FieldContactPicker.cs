using SYTAREX.DataUI.Pickers;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// A contact picked with a ContactPicker (from frmFind), stored as its UUID; no contact is NULL.
    /// </summary>
    public class FieldContactPicker : FieldPicker<ContactPicker>
    {
    }
}
