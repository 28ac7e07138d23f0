/*
 * Declares delegates that supply list items for a field and that open a record by row or UUID to
 * add or edit it.
 */
using System;

namespace SYTAREX.DataUI
{
    public delegate String[] GetListItemsHandler(String FieldName);

    public delegate void OpenRecordRowHandler(String TableName, System.Data.DataRow Row, RecordEditModes Mode, SYTAREX.Data.UpdateNotificationHandler UpdateDelegateHandler);
    public delegate void OpenRecordUUIDHandler(String TableName, String UUID, RecordEditModes Mode, SYTAREX.Data.UpdateNotificationHandler UpdateDelegateHandler);

    public enum SimpleFilterTypes { Text, Number, Boolean };
}

/// <summary>
/// These enums are declared outside any namespace, so they are in the global namespace.
/// </summary>
public enum RecordEditModes { Add, Edit };
public enum EventTypes { Event, Comment };
