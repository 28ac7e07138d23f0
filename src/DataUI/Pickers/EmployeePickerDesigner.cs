using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace SYTAREX.DataUI.Pickers
{
    using Employee;

    class EmployeePickerDesigner : ControlDesigner
    {
        public override System.Collections.IList SnapLines
        {
            get
            {
                IList snapLines = base.SnapLines;

                // A baseline 15 pixels down lets the 21-pixel-high picker line up with
                // neighbouring text in the designer.
                snapLines.Add(new SnapLine(SnapLineType.Baseline, 15));

                return snapLines;
            }
        }

    }



}
