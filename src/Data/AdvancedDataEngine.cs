using System;
using System.Collections.Generic;
using System.Data;
using SYTAREX.Services;

namespace SYTAREX.Data
{
    /// <summary>
    /// The data engine with the services the metadata layer uses: the persistent table cache,
    /// the connected user's details, parameters (MDParameters), pick lists, action roles, the
    /// image list (MDImageList) and the event log.
    /// </summary>
    public class AdvancedDataEngine : DataEngine
    {
        private PersistantCache _PCache;
        private MetaImageList _MetaImageList;

        public AdvancedDataEngine()
        {
            _PCache = new PersistantCache(this);
            _MetaImageList = new MetaImageList(this);
        }

        public PersistantCache PCache
        {
            get { return _PCache; }
        }

        public MetaImageList MetaImageList
        {
            get { return _MetaImageList; }
        }

        /// <summary>
        /// Also drops the cached tables and images, so edited metadata is read again.
        /// </summary>
        public override void RefreshCache()
        {
            base.RefreshCache();
            _PCache.Refresh();
            _MetaImageList.Refresh();
        }

        #region User

        /// <summary>
        /// A column of the UserInfo row that matches the filter, or "" when no row does.
        /// </summary>
        private string UserInfoValue(string KeyColumn, string KeyValue, string Column)
        {
            DataView dv = QueryCache("UserInfo", "", "", string.Format("{0}='{1}'", KeyColumn, KeyValue.Replace("'", "''")));
            if (dv.Count == 0)
                return "";
            return SafeDataCaster.ToString(dv[0][Column], "");
        }

        public string UserUUID
        {
            get { return UserInfoValue("UserName", UserName, "UUID"); }
        }

        public string UserFullName
        {
            get { return UserInfoValue("UserName", UserName, "FullName"); }
        }

        public string UserEMail
        {
            get { return UserInfoValue("UserName", UserName, "EMail"); }
        }

        /// <summary>
        /// The full name of the user whose UUID is given, or "" when it is not a user's.
        /// </summary>
        public string GetUserFullNameUUID(string UUID)
        {
            return UserInfoValue("UUID", UUID, "FullName");
        }

        #endregion

        #region Parameters

        public string GetParameterValue(string Name)
        {
            return GetParameterValue(Name, "");
        }

        /// <summary>
        /// The value of an MDParameters row; Default when there is no such row or its value is
        /// NULL.
        /// </summary>
        public string GetParameterValue(string Name, string Default)
        {
            DataRow dr = ExecuteRowReader("select Value from MDParameters where Name=@Name", "MDParameters", Name);
            if (dr == null)
                return Default;
            return SafeDataCaster.ToString(dr["Value"], Default);
        }

        #endregion

        /// <summary>
        /// The values of a field's PickList: a query ("select ...") gives the first column of its
        /// rows, cached until the table it reads is saved unless Refresh asks for them as they are
        /// now; any other text is a comma-separated list. "?!" (values supplied by the caller) and
        /// an empty PickList give none.
        /// </summary>
        public string[] PickListValues(MetadataField Field, bool Refresh)
        {
            string strPickList = (Field.PickList ?? "").Trim();
            if (strPickList.Length == 0 || strPickList == "?!")
                return new string[0];

            List<string> colValues = new List<string>();
            if (strPickList.StartsWith("select ", StringComparison.OrdinalIgnoreCase))
            {
                DataTable dt;
                if (Refresh)
                    dt = ExecuteTableReader(strPickList, ExtractTableName(strPickList));
                else
                    dt = QueryCache(strPickList, strPickList, ExtractTableName(strPickList)).Table;
                foreach (DataRow dr in dt.Rows)
                    colValues.Add(SafeDataCaster.ToString(dr[0], ""));
            }
            else
            {
                foreach (string strValue in strPickList.Split(','))
                    colValues.Add(strValue.Trim());
            }
            return colValues.ToArray();
        }

        /// <summary>
        /// Whether the user may do the action on the table: the action lists no roles in the
        /// table's ActionRoles, or the user holds one of them.
        /// </summary>
        public bool ActionRoleGranted(MetadataTable Table, string Action)
        {
            return IsRoleGranted(Table.GetActionRoles(Action));
        }

        /// <summary>
        /// Logs a comment against the record with the given UUID in EventLog, under the user's
        /// name.
        /// </summary>
        public void EventLogAddComment(string UUID, string Title, string Text)
        {
            ExecuteNonQuery("insert into EventLog (UUID, RecordUUID, Title, Comment, UserName) values (@UUID, @RecordUUID, @Title, @Comment, @UserName)",
                            NewUUID(), UUID, Title, Text, UserName);
        }
    }
}
