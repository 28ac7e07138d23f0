using System;
using System.Windows.Forms;

using SYTAREX.Data;
using SYTAREX.Data.Properties;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// A Find whose Add button stays hidden after every Init.
    /// </summary>
    class FindRecord: Find
    {
        /// <summary>
        /// Do nothing for Add ... event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void cmdAdd_Clicked(object sender, EventArgs e){}

        /// <summary>
        /// Turn off  Add button for FindRecord user control
        /// </summary>
        protected override void DoInitCustomAdd() 
        {
            // Takes effect because Init refreshes the toolbar right after this hook.
            ShowAdd = false;
        }

        /// <summary>
        /// Requery Find grid
        /// </summary>

        public void Requery()
        {
            RecordTable.Requery();
        }
    }
}
