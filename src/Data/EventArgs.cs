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

namespace SYTAREX.Data
{
    /// <summary>
    /// The record to open with the "OpenRecord" component message: its table and UUID.
    /// </summary>
    public class OpenRecordEventArgs : EventArgs
    {
        public readonly string TableName;
        public readonly string UUID;

        public OpenRecordEventArgs(string TableName, string UUID)
        {
            this.TableName = TableName;
            this.UUID = UUID;
        }
    }

    /// <summary>
    /// The key to look up with the "DoQuickFind" component message.
    /// </summary>
    public class SecondaryKeyEventArgs : EventArgs
    {
        public readonly string SecondaryKey;

        public SecondaryKeyEventArgs(string SecondaryKey)
        {
            this.SecondaryKey = SecondaryKey;
        }
    }

    /// <summary>
    /// The UUID of the record a component message is about, such as "OpenContact".
    /// </summary>
    public class UUIDEventArgs : EventArgs
    {
        public readonly string UUID;

        public UUIDEventArgs(string UUID)
        {
            this.UUID = UUID;
        }
    }
}
