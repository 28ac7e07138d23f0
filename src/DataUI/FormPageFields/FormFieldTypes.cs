namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// Lists the kinds of form field, from plain text to image and checklist.
    /// </summary>
    public enum FormFieldTypes
    {
        Text,
        Memo,
        Date,
        Combo,
        List,
        State,
        Boolean,
        CustomPicker,
        Image,
        CheckList
    }
}
