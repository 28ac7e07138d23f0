using System;
using SYTAREX.UI.Graphite;

namespace SYTAREX.Data
{
    public delegate void UpdateNotificationHandler(String UUID);
    /// <summary>
    /// Reports progress as a whole-number percentage.
    /// </summary>
    public delegate void UpdateProgressHandler(Int32 Percent);

    public delegate void DoOpenRecordHandler(String TableName, String UUID);
}
