/*
 * Declares delegates for form field change, click and message events, each given the sending
 * IFormField.
 */
using System;

namespace SYTAREX.DataUI.FormPageFields
{
    public delegate void FieldChangedArgs(IFormField sender, EventArgs e);
    public delegate void FieldClickedArgs(IFormField sender);
    public delegate void FieldSendMessageHandler(IFormField sender, String Message, Object args);
}
