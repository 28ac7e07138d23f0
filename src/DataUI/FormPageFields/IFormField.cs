using SYTAREX.DataUI;
using System;

namespace SYTAREX.DataUI.FormPageFields
{
    /// <summary>
    /// Declares a form field's properties: name, text, description, value, list items, extended
    /// metadata, and required and read-only flags.
    /// </summary>
    public interface IFormField
    {
        string Name { get; set; }

        string Text { get; set; }

        string Description { get; set; }

        object Value { get; set; }

        Boolean Required { get; set; }

        String ExtMetadata { get; set; }

        String[] ListItems { get; set; }

        Boolean ReadOnly { get; set; }
    }
}
