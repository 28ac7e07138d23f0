/*
 * Concrete detail form that derives from baseRecordDetailForm and builds its controls through
 * InitializeComponent in its constructor.
 */
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI.Base
{
    public partial class RecordDetailForm : baseRecordDetailForm
    {
        public RecordDetailForm()
        {
            InitializeComponent();
        }
    }
}
