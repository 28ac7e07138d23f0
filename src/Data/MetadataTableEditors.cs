/*
 * Provides the two modal editors the property grid opens for MetadataTable properties.
 * StateXmlEditor loads the current XML into a state-machine designer form and returns the edited
 * XML only when the dialog ends with OK, otherwise the original value; ActionRolesEditor passes
 * the current role string and the edited table's engine to frmActionRoleEditor and returns what it
 * returns.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace SYTAREX.Data
{
    internal class StateXmlEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService svc =
                (IWindowsFormsEditorService) provider.GetService(typeof (IWindowsFormsEditorService));

            using (sytarexStateMachine.frmStateXMLEditor frm = new sytarexStateMachine.frmStateXMLEditor())
            {
                frm.Editor.XML = (String) value;

                if (frm.ShowDialog() == DialogResult.OK)
                    return frm.Editor.XML;
                return value;
            }
        }
    }

    internal class ActionRolesEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The grid must be editing a single MetadataTable; any other instance makes this cast
            // throw.
            MetadataTable mdTable = (MetadataTable) context.Instance;

            return frmActionRoleEditor.EditActionRoles(mdTable.Metadata.Engine, (string) value);
        }
    }
}
