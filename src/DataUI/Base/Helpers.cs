using System.Windows.Forms;

namespace SYTAREX.DataUI.Base
{
    /// <summary>
    /// Looks up the application's open record windows.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The open detail window of the record UUID, or null when no open window holds it.
        /// </summary>
        public static baseRecordDetailForm DetailWindowOpen(string UUID)
        {
            foreach (Form frm in Application.OpenForms)
            {
                baseRecordDetailForm frmDetail = frm as baseRecordDetailForm;
                if (frmDetail != null && frmDetail.DataBinder.Record != null && frmDetail.DataBinder.UUID == UUID)
                {
                    return frmDetail;
                }
            }
            return null;
        }
    }
}
