/*
 * Gives the application one object for data access against either SQL Server or SQL Server
 * Compact, chosen by ConnectionType, and most methods have one branch per provider. Connect stores
 * the connection string. The query and update methods then open a fresh connection from that
 * string on each call instead of reusing one, and they leave a caller's transaction connection
 * open. UpdateDataRow turns a DataRow's state into an insert, update or delete statement and then
 * evicts cached query results that depend on that table. Table schemas, named query results and
 * the user's granted roles are cached per instance until a flush method clears them. Diagnostic
 * text, timings, status and progress are raised as events and are dropped when no handler is
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using SYTAREX.Services;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Text.RegularExpressions;

namespace SYTAREX.Data
{
  public class DataEngine
  {
    /// <summary>
    /// Selects the provider: Server routes calls through SqlClient and Local through SqlServerCe.
    /// </summary>
    public enum ConnectionTypes
    {
      Server,
      Local
    }

    /// <summary>
    /// Defaults to Server. Set ConnectionType before Connect, because Connect reads it to decide
    /// which kind of connection to build, and every later call reads it again to pick its branch.
    /// </summary>
    protected ConnectionTypes _ConnectionType = ConnectionTypes.Server;
    /// <summary>
    /// Held open by Connect only for the Local path; the data methods never use it and open their
    /// own connections through the SqlCeConnection property.
    /// </summary>
    SqlCeConnection _SqlCeConnection;
    /// <summary>
    /// Held open by Connect only for the Server path; the data methods open their own connections
    /// through the SqlConnection property instead of using this one.
    /// </summary>
    public SqlConnection _SqlConnection;

    //Properties
    public static bool DiagOn = true;
    /// <summary>
    /// Schema-only tables keyed by table name, filled by TableSchema and replaced wholesale by
    /// FlushTableSchemaCache.
    /// </summary>
    private DataSet DataStructureCache = new DataSet("DataStructureCache");
    /// <summary>
    /// The one piece of connection state that the data methods share: every SqlConnection and
    /// SqlCeConnection property read builds a new connection from it.
    /// </summary>
    private string _strConnect = "";
    /// <summary>
    /// Caches the resolved user name; an empty value makes UserName resolve it again, and Connect
    /// resets it.
    /// </summary>
    private string _strUserName = "";

    /// <summary>
    /// Key constants that callers can pass to QueryCache to reach the predefined queries below.
    /// </summary>
    public static class CommonQeuryCaches
    {
      public const string vwREFEmpoloyees = "vwREFEmpoloyees";
      public const string UserRoles = "UserRoles";
    }

    /// <summary>
    /// Predefined queries that QueryCache uses when it is given a key but no SQL. Both entries list
    /// Contacts as their dependent table, so an update to Contacts through UpdateDataRow evicts
    /// their cached results.
    /// </summary>
    Dictionary<string, QueryCacheItem> _colCommonQueries = new Dictionary<string, QueryCacheItem>
    {
        { 
            CommonQeuryCaches.vwREFEmpoloyees
            , new QueryCacheItem( "select * from vwREFEmployees order by EmployeeType, FullName"
                                , "Contacts")
        },
        {
            "UserInfo", new QueryCacheItem("select * from UserInfo", "Contacts")
        }
    };
    /// <summary>
    /// Cached results per caller-chosen key. Entries stay until a dependent table is updated, or
    /// until FlushInMemoryCache clears them.
    /// </summary>
    Dictionary<string, QueryCacheItem> _colQueryCache = new Dictionary<string, QueryCacheItem>();

    /// <summary>
    /// One cached query: its SQL, the loaded view and the table names whose updates invalidate it.
    /// </summary>
    internal class QueryCacheItem
    {
      internal string Source;
      internal DataView Table;
      internal List<string> DependantTables;

      public QueryCacheItem(string Source, string DependantTables, DataView Table = null)
      {
        this.Source = Source;
        // The list is split on commas without trimming, so "Contacts, Staff" yields "Contacts" and
        // " Staff", and the second entry will not match "Staff". An empty string yields one empty
        // entry.
        this.DependantTables = new List<string>(DependantTables.Split(','));
        this.Table = Table;
      }

      /// <summary>
      /// Compares each dependent name with TableName, ignoring case but not surrounding spaces, and
      /// stops at the first match.
      /// </summary>
      internal bool ReferencesTable(string TableName)
      {
        if (DependantTables == null) { return false; }
        foreach (string TName in DependantTables)
        {
          if (string.Compare(TName, TableName, true) == 0) 
              return true;
        }
        return false;
      }
    }

    //Events
    public delegate void DiagLogEventHandler(string Text);
    /// <summary>
    /// Raised by DiagLog with every logged SQL text, its parameters and any error message.
    /// </summary>
    public event DiagLogEventHandler DiagLogEvent;
    /// <summary>
    /// Raised by DiagLogExecutionTime with the formatted duration of a statement.
    /// </summary>
    public event DiagLogEventHandler DiagLogExecutionTimeEvent;

    public delegate void StatusMessageHandler(string Message);
    /// <summary>
    /// Raised by SendStatusMessage; a null handler list makes the call a no-op.
    /// </summary>
    public event StatusMessageHandler StatusMessage;

    public delegate void ProgressHandler(int Percent);
    /// <summary>
    /// Raised by SendProgressMessage, which UpdateDataTable calls as it works through a table.
    /// </summary>
    public event ProgressHandler ProgressMessage;

    public delegate void ComponentMessageHandler(object sender, string message, EventArgs args);
    /// <summary>
    /// Raised by SendComponentMessage so components can exchange messages through the shared
    /// engine.
    /// </summary>
    public event ComponentMessageHandler ComponentMessage;

    public delegate Form GetParentFormHandler();
    /// <summary>
    /// Lets the host supply the form that ParentForm returns.
    /// </summary>
    public event GetParentFormHandler GetParentForm;

    //Read-Only Properties
    public bool Connected { get { return _blnConnected; } }

    //Methods
    public IDbTransaction BeginTransaction()
    {
      // Each call opens a new connection for the transaction. Pass the transaction to
      // UpdateDataRow or ExecuteNonQuery so that those calls run on the same connection, and close
      // Transaction.Connection after commit or rollback.
      if (_ConnectionType == ConnectionTypes.Server)
        return BeginSqlTransaction();
      else
        return BeginSqlCeTransaction();
    }

    public SqlTransaction BeginSqlTransaction()
    {
      // The SqlConnection property opens a fresh connection here, and the transaction is its only
      // holder.
      return this.SqlConnection.BeginTransaction();
    }

    public SqlCeTransaction BeginSqlCeTransaction()
    {
      return this.SqlCeConnection.BeginTransaction();
    }

    /// <summary>
    /// Connect to a database
    /// </summary>
    /// <param name="ConnectionString">The connection string to use</param>
    public bool Connect(string ConnectionString, bool Silent = false)
    {
      // Stored before opening, so the string is kept even when the open fails; later property
      // reads build connections from it.
      _strConnect = ConnectionString;
      // The Server branch always returns, so the unconditioned block after it runs only for Local.
      if (_ConnectionType == ConnectionTypes.Server)
      {
        // Disposes a connection left by an earlier Connect call before replacing it.
        if (_SqlConnection != null)
        {
          _SqlConnection.Dispose();
        }
        // Cleared so that UserName resolves again against the new connection string.
        _strUserName = "";
        _SqlConnection = new SqlConnection(ConnectionString);
        try
        {
          _SqlConnection.Open();
        }
        catch (Exception err)
        {
          // With Silent set, the open failure reaches the caller as an exception and no message
          // box is shown.
          if (Silent)
          {
            throw err;
          }
          // Interactive failure: a message box shows the error and the method returns false
          // without changing Connected.
          System.Windows.Forms.MessageBox.Show(err.Message, "Connection Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
          return false;
        }
        // Connected reflects only this held connection; the per-call connections opened later are
        // not tracked by it.
        _blnConnected = (_SqlConnection.State == ConnectionState.Open);
        if (_blnConnected)
        {
          // The subclass hook runs only after a successful open, so overrides can query the
          // database straight away.
          OnConnectionEstablished();
        }
        return _blnConnected;
      }
      {
        // Local path, the same steps as the Server branch with SqlServerCe types.
        if (_SqlCeConnection != null)
        {
          _SqlCeConnection.Dispose();
        }
        _strUserName = "";
        _SqlCeConnection = new SqlCeConnection(ConnectionString);
        try
        {
          _SqlCeConnection.Open();
        }
        catch (Exception err)
        {
          if (Silent)
          {
            throw err;
          }
          System.Windows.Forms.MessageBox.Show(err.Message, "Connection Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
          return false;
        }
        _blnConnected = (_SqlCeConnection.State == ConnectionState.Open);
        if (_blnConnected)
        {
          OnConnectionEstablished();
        }
        return _blnConnected;
      }
    }

    /// <summary>
    /// The string last passed to Connect, stored whether or not the open succeeded.
    /// </summary>
    public string ConnectionString
    {
      get { return _strConnect; }
    }

    /// <summary>
    /// Value of the Initial Catalog key, or an empty string when the key is absent.
    /// </summary>
    public string CatalogName
    {
      get
      {
        return ConnectionStringParamter("Initial Catalog");
      }
    }

    /// <summary>
    /// Value of the Server key only; a Data Source key is not looked up, so such strings give an
    /// empty result.
    /// </summary>
    public string ServerName
    {
      get
      {
        return ConnectionStringParamter("Server");
      }
    }

    /// <summary>
    /// Formats as "catalog @ server"; either part is empty when its key is missing.
    /// </summary>
    public string CatalogFullName
    {
      get 
      {
          return string.Format("{0} @ {1}", ConnectionStringParamter("Initial Catalog"), ConnectionStringParamter("Server"));
      }
    }

    /// <summary>
    /// Gets the Database Connection.
    /// </summary>
    public IDbConnection Connection
    {
      // Returns a newly opened connection of the current provider on every read; the caller must
      // close it.
      get
      {
        if (_ConnectionType == ConnectionTypes.Server)
          return this.SqlConnection;
        else
          return this.SqlCeConnection;
      }
    }
    /// <summary>
    /// Each read creates and opens a new connection from the stored string, so two reads give two
    /// separate connections. An open failure surfaces as an exception, and null comes back only if
    /// Open returns without reaching the Open state.
    /// </summary>
    internal SqlConnection SqlConnection
    {
      get
      {
        SqlConnection Connection = new SqlConnection(_strConnect);
        Connection.Open();
        if (Connection.State == ConnectionState.Open)
        {
          return Connection;
        }
        return null;
      }
    }

    /// <summary>
    /// Same as SqlConnection but for SqlServerCe: a new open connection on every read, owned by the
    /// caller.
    /// </summary>
    internal SqlCeConnection SqlCeConnection
    {
      get
      {
        SqlCeConnection Connection = new SqlCeConnection(_strConnect);
        Connection.Open();
        if (Connection.State == ConnectionState.Open)
        {
          return Connection;
        }
        return null;
      }
    }

    /// <summary>
    /// Splits the stored string on ';' and lets Utility.ParseKey split each part at "=". The key
    /// match ignores case, the first matching part wins, and an empty string means no match.
    /// </summary>
    public string ConnectionStringParamter(string ParameterName)
    {
      string strFieldName;
      string strValue;
      string[] strParameters = this._strConnect.Split(';');
      foreach (string strParameter in strParameters)
      {
        Utility.ParseKey(strParameter, "=", out strFieldName, out strValue);
        if (string.Compare(ParameterName, strFieldName, true) == 0)
        {
          return strValue;
        }
      }
      return "";
    }

    /// <summary>
    /// Called by Connect after a successful open; the base does nothing.
    /// </summary>
    protected virtual void OnConnectionEstablished()
    { }

    /// <summary>
    /// Resolution order: the connection string's User ID or uid key, then the operating system
    /// account, then the server login name. The result is cached in _strUserName.
    /// </summary>
    public string UserName
    {
      get
      {
        if (_strUserName.Length == 0)
        {
          try
          {
            if (_strConnect.Length > 0)
            {
              string[] strParameters = _strConnect.Split(';');
              foreach (string strParameter in strParameters)
              {
                string[] strExpression = strParameter.Split('=');
                // Keys are trimmed and compared ignoring case; the value is the text between the
                // first and second '=', trimmed. "User ID = app" gives "app". A part without '='
                // throws on index 1, and the catch below moves on to the next source.
                if (string.Compare(strExpression[0].Trim(), "User ID", true) == 0 || string.Compare(strExpression[0].Trim(), "uid", true) == 0)
                {
                  _strUserName = strExpression[1].Trim();
                  return _strUserName;
                }
              }
            }
          }
          catch
          {

          }
          //try the Operating System
          _strUserName = System.Environment.UserName;
          // The OS account name is used when it is non-empty, so with integrated security this
          // wins over the database login.
          if (_strUserName.Length > 0)
            return _strUserName;

          // Reached only when Environment.UserName is empty; asks the server for the login of the
          // current session.
          DataTable dt = OpenQuery("select suser_sname()", "suser_sname", CommandBehavior.SingleRow);
          _strUserName = dt.Rows[0][0].ToString();
          if (_strUserName.Contains("\\"))
          {
            // Keeps only the text after the last backslash, so "DOMAIN\name" becomes "name".
            _strUserName = _strUserName.Substring(_strUserName.LastIndexOf("\\") + 1);
          }
        }
        return _strUserName;
      }
    }

    /// <summary>
    /// Lists logins and Windows users or groups mapped into the database, excluding the four
    /// built-in principals, ordered by name. The query runs anew on every read.
    /// </summary>
    public List<string> DatabaseUsers
    {
      get
      {
        List<string> Users = new List<string>();
        DataTable dt = ExecuteTableReader("select name from dbo.sysUsers u " +
                                                " where (u.islogin = 1 or u.isntname = 1 or u.isntgroup = 1) " +
                                                "and (name not in ('dbo', 'guest', 'sys', 'INFORMATION_SCHEMA')) " +
                                                " order by name", "");
        foreach (DataRow dr in dt.Rows)
        {
          Users.Add((string)dr["name"]);
        }
        return Users;
      }
    }

    string[] _astrAllRoles;
    /// <summary>
    /// Shares _astrAllRoles with AllRoles, so whichever property loads first fills the array for
    /// both. An empty result is not treated as cached, so an empty role table is queried again on
    /// each read.
    /// </summary>
    public string[] DatabaseRoles
    {
      get
      {
        if (_astrAllRoles == null || _astrAllRoles.Length == 0)
        {
          List<string> colRoles = new List<string>();
          DataTable dt = OpenQuery("select name from DatabaseRoles order by Name", "", CommandBehavior.Default);
          foreach (DataRow dr in dt.Rows)
          {
            colRoles.Add(dr[0].ToString());
          }
          _astrAllRoles = colRoles.ToArray();
        }
        return _astrAllRoles;
      }
    }

    protected bool _blnConnected;
    protected List<string> _colRoles;
    /// <summary>
    /// The roles of UserName, loaded once with sp_helpuser and kept until ClearRoles, RefreshCache
    /// or FlushInMemoryCache sets _colRoles to null.
    /// </summary>
    public List<string> RolesGranted
    {
      get
      {
        if (_colRoles == null)
        {
          _colRoles = new List<string>();
          if (this.ConnectionType == ConnectionTypes.Server)
          {
            SqlCommand cmd = new SqlCommand("sp_helpuser", SqlConnection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@name_in_db", UserName);
            // CloseConnection ties the fresh connection's lifetime to the reader, so dr.Close()
            // also closes the connection.
            SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            while (dr.Read())
            {
              _colRoles.Add(dr["RoleName"].ToString());
            }
            dr.Close();
          }
          else
          {
            // Local path: the same procedure call through SqlServerCe.
            SqlCeCommand cmd = new SqlCeCommand("sp_helpuser", SqlCeConnection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@name_in_db", UserName);
            SqlCeDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
              _colRoles.Add(dr["RoleName"].ToString());
            }
          }
        }
        return _colRoles;
      }
    }

    /// <summary>
    /// Reads the first column of DatabaseRoles into the array shared with DatabaseRoles; RoleAdd
    /// clears it so the next read reloads it.
    /// </summary>
    public string[] AllRoles
    {
      get
      {
        if (_astrAllRoles == null || _astrAllRoles.Length == 0)
        {
          List<string> colRoles = new List<string>();
          DataTable dt = OpenQuery("select * from DatabaseRoles order by name", "", CommandBehavior.Default);
          foreach (DataRow dr in dt.Rows)
          {
            colRoles.Add(dr[0].ToString());
          }
          _astrAllRoles = colRoles.ToArray();
        }
        return _astrAllRoles;
      }
    }

    /// <summary>
    /// True when the current user holds the DBAdmin role, checked through the cached role list.
    /// </summary>
    public bool UserIsAdmin
    {
      get
      {
        return IsRoleGranted("DBAdmin");
      }
    }

    /// <summary>
    /// Read by nearly every method at call time, so changing it switches the provider for later
    /// calls.
    /// </summary>
    public ConnectionTypes ConnectionType
    {
      get { return _ConnectionType; }
      set { _ConnectionType = value; }
    }

    /// <summary>
    /// The role name goes in brackets with ']' doubled, so "a]b" becomes [a]]b]. Clearing the role
    /// array makes DatabaseRoles and AllRoles reload it.
    /// </summary>
    public void RoleAdd(string RoleName)
    {
      ExecuteNonQuery(string.Format("CREATE ROLE [{0}]", RoleName.Replace("]", "]]")));
      _astrAllRoles = null;
    }

    /// <summary>
    /// Server only: adds UserName to RoleName through sp_addrolemember on a new connection, which
    /// is closed after a successful call.
    /// </summary>
    public void RoleGrant(string RoleName, string UserName)
    {
      SqlCommand cmd = new SqlCommand("sp_addrolemember", SqlConnection);
      cmd.CommandType = CommandType.StoredProcedure;
      cmd.Parameters.AddWithValue("@rolename", RoleName);
      cmd.Parameters.AddWithValue("@membername", UserName);
      DiagLog(cmd);
      cmd.ExecuteNonQuery();
      cmd.Connection.Close();
    }

    public void RoleRevoke(string RoleName, string UserName)
    {
      SqlCommand cmd = new SqlCommand("sp_droprolemember", SqlConnection);
      cmd.CommandType = CommandType.StoredProcedure;
      cmd.Parameters.AddWithValue("@rolename", RoleName);
      cmd.Parameters.AddWithValue("@membername", UserName);
      DiagLog(cmd);
      cmd.ExecuteNonQuery();
      cmd.Connection.Close();
    }

    /// <summary>
    /// If the login exists its password is replaced; otherwise it is created. Either way a database
    /// user of the same name is then created and given the data reader and writer roles.
    /// </summary>
    public void LoginCreate(string username, string password)
    {
      string strSQL;
      if (LoginExists(username))
      {
        LoginAlter(username, password);
      }
      else
      {
        // The name is bracket-escaped and the password has quotes doubled, so "it's" is sent as
        // 'it''s'. A null password becomes an empty one.
        strSQL = string.Format("CREATE LOGIN [{0}] WITH PASSWORD = '{1}'", username.Replace("]", "]]"), (password ?? "").Replace("'", "''"));
        SqlCommand cmdLogin = new SqlCommand(strSQL, SqlConnection);
        cmdLogin.ExecuteNonQuery();
        cmdLogin.Connection.Close();
      }

      //add to the database
      try
      {
        // Fails when the database user already exists, and in that case the role grants below are
        // skipped.
        strSQL = string.Format("CREATE USER [{0}] FOR LOGIN [{0}]", username.Replace("]", "]]"));
        ExecuteNonQuery(strSQL);

        // Each grant opens and closes its own connection, so the two grants are separate calls.
        RoleGrant("db_datawriter", username); RoleGrant("db_datareader", username);
      }
      catch (Exception err) {
        throw err;
      }
    }

    /// <summary>
    /// Compares lowercased names on both sides, so the check ignores case. The count comes back as
    /// an int in the first column of the row.
    /// </summary>
    internal bool LoginExists(string username)
    {
      DataRow drResult = ExecuteRowReader("select count(*) from sys.server_principals where LOWER(name)=@name", "", username.ToLower());
      if (drResult != null && ((int)drResult[0] > 0)) { return true; }
      return false;
    }

    /// <summary>
    /// Runs both drops in one batch on one connection, login first and then database user.
    /// </summary>
    public void LoginDrop(string username)
    {
      string strSQL;
      strSQL = string.Format("DROP LOGIN [{0}]; DROP USER [{0}];", username.Replace("]", "]]"));
      ExecuteNonQuery(strSQL);
    }

    /// <summary>
    /// Uses the same escaping as LoginCreate: brackets for the name and doubled quotes for the
    /// password.
    /// </summary>
    public void LoginAlter(string username, string password)
    {
      string strSQL;
      strSQL = string.Format("ALTER LOGIN [{0}] WITH PASSWORD = '{1}'", username.Replace("]", "]]"), (password ?? "").Replace("'", "''"));
      SqlCommand cmdLogin = new SqlCommand(strSQL, SqlConnection);
      cmdLogin.ExecuteNonQuery();
      cmdLogin.Connection.Close();
    }

    /// <summary>
    /// Forces RolesGranted to query again on its next read.
    /// </summary>
    public void ClearRoles() { _colRoles = null; }

    /// <summary>
    /// A blank name counts as granted. A comma-separated name is checked as a list, true if any
    /// part matches. Parts are not trimmed, so "DBAdmin, Sales" tests "DBAdmin" and " Sales".
    /// </summary>
    public bool IsRoleGranted(string RoleName)
    {
      if (RoleName.Trim().Length == 0) { return true; }
      if (RoleName.Contains(','))
      {
        return IsRoleGranted(RoleName.Split(','));
      }
      // Fills the cache on first use; RolesGranted does the same null check itself.
      if (_colRoles == null) { _colRoles = RolesGranted; }
      foreach (string strRole in _colRoles)
      {
        if (string.Compare(strRole, RoleName, true) == 0) { return true; }
      }
      return false;
    }

    /// <summary>
    /// True for an empty array, otherwise true when any non-empty name equals a granted role,
    /// ignoring case.
    /// </summary>
    public bool IsRoleGranted(string[] RoleNames)
    {
      if (_colRoles == null) { _colRoles = RolesGranted; }
      if (RoleNames.Length == 0) { return true; }
      foreach (string strRoleName in RoleNames)
      {
        foreach (string strRole in _colRoles)
        {
          // Empty strings are skipped on both sides, so an empty role name from a trailing comma
          // never matches.
          if (strRole.Length > 0 && strRoleName.Length > 0 &&
                string.Compare(strRole, strRoleName, true) == 0)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Does the same as RoleGrant with the arguments in the other order, and also supports the
    /// Local provider; it does not log the command.
    /// </summary>
    public void GrantRole(string UserName, string RoleName)
    {
      if (this.ConnectionType == ConnectionTypes.Server)
      {
        SqlCommand cmdUpdate = new SqlCommand("sp_addrolemember", SqlConnection);
        cmdUpdate.CommandType = CommandType.StoredProcedure;
        cmdUpdate.Parameters.AddWithValue("@rolename", RoleName);
        cmdUpdate.Parameters.AddWithValue("@membername", UserName);
        cmdUpdate.ExecuteNonQuery();
        cmdUpdate.Connection.Close();
      }
      else
      {
        SqlCeCommand cmdUpdate = new SqlCeCommand("sp_addrolemember", SqlCeConnection);
        cmdUpdate.CommandType = CommandType.StoredProcedure;
        cmdUpdate.Parameters.AddWithValue("@rolename", RoleName);
        cmdUpdate.Parameters.AddWithValue("@membername", UserName);
        cmdUpdate.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Returns the cached schema for TableName, or loads it with a schema-only select. When UUID is
    /// a column it becomes the primary key, which UpdateDataRow needs for updates and deletes.
    /// </summary>
    public DataTable TableSchema(string TableName)
    {
      DataTable dtSource = null;
      if (DataStructureCache.Tables.Contains(TableName))
      {
        dtSource = DataStructureCache.Tables[TableName];
      }
      else
      {
        try
        {
          if (_ConnectionType == ConnectionTypes.Server)
          {
            // TableName is inserted as is. SchemaOnly returns the columns with no rows.
            SqlCommand cmdSchema = new SqlCommand(string.Format("select * from {0}", TableName), SqlConnection);
            SqlDataReader dr = cmdSchema.ExecuteReader(CommandBehavior.SchemaOnly);
            dtSource = new DataTable(TableName);
            dtSource.Load(dr);
            cmdSchema.Connection.Close();
          }
          else
          {
            SqlCeCommand cmdSchema = new SqlCeCommand(string.Format("select * from {0}", TableName), SqlCeConnection);
            SqlCeDataReader dr = cmdSchema.ExecuteReader(CommandBehavior.SchemaOnly);
            dtSource = new DataTable(TableName);
            dtSource.Load(dr);
            cmdSchema.Connection.Close();
          }
          if (dtSource.Columns.Contains("UUID"))
          {
            // The final true makes UUID the table's PrimaryKey, not just a unique constraint.
            dtSource.Constraints.Add("PrimaryKey", dtSource.Columns["UUID"], true);
          }
          // Cached only after loading succeeds, so a failed load is retried on the next call.
          DataStructureCache.Tables.Add(dtSource);
        }
        catch (Exception err)
        {
          // Failures show a message box instead of throwing. The method then returns null if the
          // table was not yet created.
          MessageBox.Show(err.Message, "Schema Cache", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return dtSource;
    }

    /// <summary>
    /// Replaces the DataSet; rows made earlier from NewDataRow still belong to the old schema
    /// tables.
    /// </summary>
    public void FlushTableSchemaCache()
    {
      DataStructureCache = new DataSet("DataStructureCache");
    }

    /// <summary>
    /// With no Source, Key names a predefined query or is itself the SQL. The first call for a key
    /// loads and caches the result; later calls reuse it and ignore a different Source. Filter and
    /// OrderBy use DataView syntax.
    /// </summary>
    public DataView QueryCache(string Key, string Source = "", string DependandTables = "", string Filter = "", string OrderBy = "")
    {

      //create the key cache if it does not already exist
      if (Source.Length == 0)
      {
        //Query it from the commin queries
        if (_colCommonQueries.ContainsKey(Key))
        {
          // The predefined query's dependent list is joined back with commas so QueryCacheItem
          // splits it the same way.
          Source = _colCommonQueries[Key].Source;
          DependandTables = string.Join(",", _colCommonQueries[Key].DependantTables);
        }
        else
        {
          // An unknown key is run as SQL, and DependandTables stays as the caller passed it.
          Source = Key;
        }
      }
      // The table name given to the result comes from the first " from " in the SQL.
      if (!_colQueryCache.ContainsKey(Key))
      {
        DataTable dt = ExecuteTableReader(Source, ExtractTableName(Source));
        _colQueryCache.Add(Key, new QueryCacheItem(Source, DependandTables, new DataView(dt)));
      }
      DataView dv = _colQueryCache[Key].Table;
      // Filter and sort are set on the shared cached view, so each call replaces the previous
      // caller's settings.
      dv.RowFilter = Filter;
      dv.Sort = OrderBy;
      // ToTable copies the filtered, sorted rows, so the caller gets a detached snapshot that
      // later edits to the cache cannot alter.
      return new DataView(dv.ToTable());
    }

    /// <summary>
    /// Called at the end of a successful UpdateDataRow with the row's table name.
    /// </summary>
    internal void QueryCacheFlushTable(string TableName)
    {
      // Iterates over a copy of the keys, so every cached query that references the table goes.
      foreach (string TableKey in new List<string>(_colQueryCache.Keys))
      {
        if (_colQueryCache[TableKey].ReferencesTable(TableName))
        {
          _colQueryCache.Remove(TableKey);
        }
      }
    }

    /// <summary>
    /// Clears the role list, cached query results and cached schemas; subclasses can add more.
    /// </summary>
    public virtual void FlushInMemoryCache()
    {
      ClearRoles();
      _colQueryCache.Clear();
      FlushTableSchemaCache();
    }

    /// <summary>
    /// Loads the full result into a DataTable named TableName, or after the first " from " table
    /// when TableName is empty. The connection is disposed before returning.
    /// </summary>
    public DataTable OpenQuery(string SQL, string TableName = "", CommandBehavior behavoir = CommandBehavior.Default)
    {
      if (TableName.Length == 0)
      {
        TableName = ExtractTableName(SQL);
      }

      DateTime StartTime = DateTime.Now;
      try
      {
        if (_ConnectionType == ConnectionTypes.Server)
        {
          SqlCommand cmdSource = new SqlCommand(SQL, SqlConnection);
          // Disposing the command's own fresh connection closes it on both the return and the
          // exception path.
          using (cmdSource.Connection)
          {
            DiagLog(cmdSource);

            SqlDataReader dr = cmdSource.ExecuteReader(behavoir);
            DataTable dtSource = new DataTable(TableName);
            dtSource.Load(dr);
            DiagLogExecutionTime(DateTime.Now - StartTime);
            return dtSource;
          }
        }
        else
        {
          SqlCeCommand cmdSource = new SqlCeCommand(SQL, SqlCeConnection);
          using (cmdSource.Connection)
          {
            DiagLog(cmdSource);

            SqlCeDataReader dr = cmdSource.ExecuteReader(behavoir);
            DataTable dtSource = new DataTable(TableName);
            dtSource.Load(dr);
            DiagLogExecutionTime(DateTime.Now - StartTime);
            return dtSource;
          }
        }
      }
      catch (Exception err)
      {
        //Log the Failed SQL command
        DiagLog(SQL);
        DiagLogError(err);
        throw err;
      }
    }

    /// <summary>
    /// Returns the first word after the first " from ", matched ignoring case. "select * from
    /// vwREFEmployees order by EmployeeType" gives "vwREFEmployees". A "from" next to a line break
    /// is not found, and no match gives an empty string.
    /// </summary>
    protected string ExtractTableName(string SQL)
    {
      //get the source table form the sql
      int TNfrom = SQL.IndexOf(" from ", StringComparison.OrdinalIgnoreCase);
      // Also rejects a match at index 0 or 1, so text starting with " from " yields an empty name.
      if (TNfrom > 1)
      {
        string strTemp = SQL.Substring(TNfrom + 6).Trim();
        // With no space after the name, as in "select * from Contacts", the whole rest is kept.
        TNfrom = strTemp.IndexOf(' ');
        if (TNfrom > -1)
        {
          strTemp = strTemp.Substring(0, TNfrom);
        }
        return strTemp;
      }
      return "";
    }

    /// <summary>
    /// Runs a statement with no parameters on a new connection and then closes and disposes that
    /// connection.
    /// </summary>
    public void Execute(string SQL)
    {
      DateTime StartTime = DateTime.Now;
      if (_ConnectionType == ConnectionTypes.Server)
      {
        SqlCommand cmd = new SqlCommand(SQL, SqlConnection);
        DiagLog(cmd);
        cmd.ExecuteNonQuery();
        cmd.Connection.Close();
        cmd.Connection.Dispose();
      }
      else
      {
        SqlCeCommand cmd = new SqlCeCommand(SQL, SqlCeConnection);
        DiagLog(cmd);
        cmd.ExecuteNonQuery();
        cmd.Connection.Close();
        cmd.Connection.Dispose();
      }
    }

    /// <summary>
    /// Runs on whatever connection the command already has and leaves it open; the caller owns it.
    /// </summary>
    public void ExecuteNonQuery(SqlCommand cmd)
    {
      DiagLog(cmd);
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// "U", the eight-digit local date and an uppercase GUID without dashes: 1 + 8 + 32 = 41
    /// characters.
    /// </summary>
    public static string NewUUID()
    {
      return string.Format("U{0}{1}"
                              , DateTime.Now.ToString("yyyyMMdd")
                              , Guid.NewGuid().ToString().ToUpper().Replace("-", ""));
    }

    /// <summary>
    /// Length is checked first, so an unanchored pattern that needs all the characters has to match
    /// the whole string. A NewUUID value is 41 = 32 + 9 characters and passes the first check.
    /// </summary>
    public static bool IsUUID(string UUID)
    {
      //check for the old style, then for the new style.
      if (UUID.Length == 32 + 9)
      {
        Regex uuidOLD = new Regex("U\\d{8}[0-9a-zA-Z]{32}");
        if (uuidOLD.IsMatch(UUID))
        {
          return true;
        }
      }
      if (UUID.Length == 32 + 16)
      {
        // 48 = 32 + 16: "U", fourteen digits, any one character, then 32 letters or digits.
        Regex uuidNEW = new Regex("U\\d{14}.[0-9a-zA-Z]{32}");
        if (uuidNEW.IsMatch(UUID))
        {
          return true;
        }
      }
      return false;
    }

    public DataRow OpenRecord(string TableName, string UUID)
    {
      DataTable dt = OpenTable(
          CommandBehavior.KeyInfo,
          "select * from " + TableName + " where UUID=@UUID",
          UUID);
      if (dt.Rows.Count == 0)
      {
        return null;
      }
      else
      {
        return dt.Rows[0];
      }
    }

    public DataRow OpenRecord(string TableName, string UUID, string[] Columns)
    {
      if (UUID == null)
      {
        throw new Exception("No UUID specified.");
      }

      // UUID is always selected first, so Columns {"Name","Email"} gives "select UUID, Name, Email
      // from T where UUID=@UUID"; an empty array selects only UUID.
      StringBuilder strbColumns = new StringBuilder("UUID");
      foreach (string Column in Columns)
      {
        strbColumns.AppendFormat(", {0}", Column);
      }

      string strSQL = string.Format("select {0} from " + TableName + " where UUID=@UUID", strbColumns);
      DataTable dt = OpenTable(
          CommandBehavior.KeyInfo,
          strSQL,
          UUID);
      if (dt.Rows.Count == 0)
      {
        return null;
      }
      else
      {
        return dt.Rows[0];
      }
    }

    /// <summary>
    /// Server path: deletes the row and then calls DeleteRelatedRecords with the same UUID on the
    /// same connection, without a transaction. Local path deletes only the row. Query caches are
    /// not flushed here.
    /// </summary>
    public void DeleteRecord(string TableName, string UUID)
    {
      if (UUID == null)
      {
        throw new Exception("No UUID specified.");
      }
      string strSQL = string.Format("delete from {0} where UUID=@UUID", TableName);
      if (_ConnectionType == ConnectionTypes.Server)
      {
        SqlConnection cnn = SqlConnection;
        SqlCommand cmdDelete = new SqlCommand(strSQL, cnn);
        cmdDelete.Parameters.AddWithValue("@UUID", UUID);
        DiagLog(cmdDelete);
        cmdDelete.ExecuteNonQuery();
        // The second command reuses cnn, which is still open, and is closed only after both
        // statements ran.
        cmdDelete = new SqlCommand("DeleteRelatedRecords", cnn);
        cmdDelete.CommandType = CommandType.StoredProcedure;
        cmdDelete.Parameters.AddWithValue("@UUID", UUID);
        DiagLog(cmdDelete);
        cmdDelete.ExecuteNonQuery();
        cnn.Close();
      }
      else
      {
        SqlCeConnection cnn = SqlCeConnection;
        SqlCeCommand cmdDelete = new SqlCeCommand(strSQL, cnn);
        cmdDelete.Parameters.AddWithValue("@UUID", UUID);
        cmdDelete.ExecuteNonQuery();
        cnn.Close();
      }
    }

    /// <summary>
    /// Only Modified rows can report a change. Values are compared as strings, so DBNull and ""
    /// count as equal.
    /// </summary>
    public bool HasFieldChanged(DataRow Row, string FieldName)
    {
      if (Row.RowState != DataRowState.Modified)
      {
        return false;
      }

      return Row[FieldName, DataRowVersion.Original].ToString() != Row[FieldName, DataRowVersion.Current].ToString();

    }

    /// <summary>
    /// The new row belongs to the cached schema table, so UpdateDataRow adds a detached row to that
    /// cached table.
    /// </summary>
    public DataRow NewDataRow(string TableName)
    {
      DataTable dtSchema = TableSchema(TableName);
      return NewDataRow(dtSchema);
    }

    /// <summary>
    /// The row is detached; a UUID column gets a fresh NewUUID value and every other column keeps
    /// its default.
    /// </summary>
    public DataRow NewDataRow(DataTable Table)
    {
      DataRow drNew = Table.NewRow();
      if (Table.Columns.Contains("UUID"))
      {
        drNew["UUID"] = NewUUID();
      }
      return drNew;
    }

    /// <summary>
    /// Copies every source column by name into a new row of the same-named cached schema, so each
    /// source column must exist there. The UUID is replaced so the copy inserts as a new record.
    /// </summary>
    public DataRow CloneDataRow(DataRow Source)
    {
      DataRow dr = NewDataRow(Source.Table.TableName);
      foreach (DataColumn dc in Source.Table.Columns)
      {
        dr[dc.ColumnName] = Source[dc.ColumnName];
      }
      if (dr.Table.Columns.Contains("UUID"))
      {
        dr["UUID"] = DataEngine.NewUUID();
      }
      return dr;
    }

    public DataRow CloneDataRow(DataRow Source, string TableName)
    {
      DataTable dtSchema = TableSchema(TableName);
      DataRow dr = NewDataRow(TableName);
      // Walks the target schema's columns, so Source must contain each of them; extra source
      // columns are ignored.
      foreach (DataColumn dc in dtSchema.Columns)
      {
        dr[dc.ColumnName] = Source[dc.ColumnName];
      }
      if (dr.Table.Columns.Contains("UUID"))
      {
        dr["UUID"] = DataEngine.NewUUID();
      }
      return dr;
    }

    /// <summary>
    /// Same as UpdateDataRow.
    /// </summary>
    public void Update(DataRow Row, IDbTransaction Transaction = null, bool Simulate = false)
    {
      UpdateDataRow(Row, Transaction, Simulate);
    }

    /// <summary>
    /// Same as UpdateDataTable.
    /// </summary>
    public void Update(DataTable Table, IDbTransaction Transaction = null, bool Simulate = false)
    {
      UpdateDataTable(Table, Transaction, Simulate);
    }

    /// <summary>
    /// Saves each row in turn. Progress is raised only when the whole-number percentage rises: 3
    /// rows report 33, 66 and 100, while the first of 200 rows reports nothing. An empty table does
    /// nothing.
    /// </summary>
    public void UpdateDataTable(DataTable Table, IDbTransaction Transaction = null, bool Simulate = false)
    {
      int RowCount = 0;
      int TotalRowCount = Table.Rows.Count;
      int lastProgres = 0;
      foreach (DataRow Row in Table.Rows)
      {
        UpdateDataRow(Row, Transaction, Simulate);
        ++RowCount;
        if (((RowCount * 100) / TotalRowCount) > lastProgres)
        {
          lastProgres = (RowCount * 100) / TotalRowCount;
          SendProgressMessage(lastProgres);
        }
      }
    }

    /// <summary>
    /// Attaches a detached row, then issues an insert, update or delete that matches its RowState.
    /// With a transaction, its connection is used and left open; without one, a fresh connection is
    /// opened and closed. Simulate only logs the SQL.
    /// </summary>
    public void UpdateDataRow(DataRow Row, IDbTransaction Transaction = null, bool Simulate = false)
    {
      DateTime StartTime = DateTime.Now;
      // Rows.Add sets the state to Added, so a NewDataRow row reaches the insert branch below.
      if (Row.RowState == DataRowState.Detached) { Row.Table.Rows.Add(Row); }
      // Unchanged rows, and detached rows that stayed detached, return before any SQL, logging or
      // cache flush.
      if (Row.RowState == DataRowState.Unchanged || Row.RowState == DataRowState.Detached) { return; }

      bool blnFirst;

      DataTable dt = Row.Table;
      StringBuilder strbSQL = new StringBuilder();

      // The table name becomes the SQL target, so a nameless table cannot be saved.
      if (dt.TableName.Length == 0)
      {
        throw new Exception("Table name not specified.");
      }

      try
      {
        if (Row.RowState == DataRowState.Added)
        {
          strbSQL = new StringBuilder("insert into " + dt.TableName + " (");
          blnFirst = true;
          foreach (DataColumn dcColumn in dt.Columns)
          {
            // Only non-null current values are listed, so omitted columns take the database
            // default.
            if (Row[dcColumn.ColumnName, DataRowVersion.Current] != DBNull.Value)
            {
              if (blnFirst)
              {
                blnFirst = false;
              }
              else
              {
                strbSQL.Append(", ");
              }
              strbSQL.Append(dcColumn.ColumnName);
            }
          }
          strbSQL.Append(") values (");
          blnFirst = true;
          foreach (DataColumn dcColumn in dt.Columns)
          {
            if (Row[dcColumn.ColumnName, DataRowVersion.Current] != DBNull.Value)
            {
              if (blnFirst)
              {
                blnFirst = false;
              }
              else
              {
                strbSQL.Append(", ");
              }
              strbSQL.Append("@" + dcColumn.ColumnName);
            }
          }
          strbSQL.Append(")");

          if (_ConnectionType == ConnectionTypes.Server)
          {
            SqlConnection cnn;
            // The transaction supplies the connection, and the command must be enlisted in it, as
            // the next lines do.
            if (Transaction != null) { cnn = (SqlConnection)Transaction.Connection; }
            else { cnn = SqlConnection; }
            SqlCommand cmdInsert = new SqlCommand(
                strbSQL.ToString(),
                cnn);
            if (Transaction != null) { cmdInsert.Transaction = (SqlTransaction)Transaction; }

            foreach (DataColumn dc in Row.Table.Columns)
            {
              if (Row[dc.ColumnName, DataRowVersion.Current] != DBNull.Value)
              {
                cmdInsert.Parameters.AddWithValue("@" + dc.ColumnName,
                            Row[dc.ColumnName, DataRowVersion.Current]);
              }
            }
            DiagLog(cmdInsert);
            // Simulate builds and logs the statement without executing it, and the row keeps its
            // pending change.
            if (!Simulate)
            {
              cmdInsert.ExecuteNonQuery();
            }
            // Only a connection opened here is closed; a transaction's connection stays open for
            // the caller.
            if (Transaction == null)
            {
              cmdInsert.Dispose();
              cnn.Close();
              cnn.Dispose();
            }
          }
          else
          {
            SqlCeConnection cnn;
            if (Transaction != null) { cnn = (SqlCeConnection)Transaction.Connection; }
            else { cnn = SqlCeConnection; }
            SqlCeCommand cmdInsert = new SqlCeCommand(
                strbSQL.ToString(),
                cnn);
            if (Transaction != null) { cmdInsert.Transaction = (SqlCeTransaction)Transaction; }
            foreach (DataColumn dc in Row.Table.Columns)
            {
              if (Row[dc.ColumnName, DataRowVersion.Current] != DBNull.Value)
              {
                cmdInsert.Parameters.AddWithValue("@" + dc.ColumnName,
                            Row[dc.ColumnName, DataRowVersion.Current]);
              }
            }
            DiagLog(cmdInsert);
            if (!Simulate)
            {
              cmdInsert.ExecuteNonQuery();
            }
            if (Transaction == null)
            {
              cmdInsert.Dispose();
              cnn.Close();
              cnn.Dispose();
            }
          }
          // AcceptChanges marks the row Unchanged so that a second save does not insert it again.
          if (!Simulate) { Row.AcceptChanges(); }
        }
        else
        if (Row.RowState == DataRowState.Modified)
        {
          // Only columns whose value differs between Original and Current versions go into the SET
          // list.
          strbSQL = new StringBuilder("update " + dt.TableName + "\n set ");
          blnFirst = true;
          foreach (DataColumn dcColumn in dt.Columns)
          {
            if (ColumnValueChanged(Row, dcColumn.ColumnName))
            {
              if (blnFirst)
              {
                blnFirst = false;
              }
              else
              {
                strbSQL.Append(", ");
              }
              strbSQL.Append(dcColumn.ColumnName + "=@" + dcColumn.ColumnName);
            }
          }
          // No changed column means no statement and an early return, which skips the timing log
          // and the cache flush.
          if (blnFirst)
          {
            return;
          }
          // Without a primary key the row cannot be targeted; a message box shows and nothing is
          // saved.
          if (dt.PrimaryKey.Length == 0)
          {
            MessageBox.Show("No Primary key on " + dt.TableName);
            return;
          }
          strbSQL.Append("\n where ");
          blnFirst = true;
          foreach (DataColumn dcKey in dt.PrimaryKey)
          {
            if (blnFirst)
            {
              blnFirst = false;
            }
            else
            {
              strbSQL.Append(" and ");
            }
            // Key parameters use an "@_" prefix and the Original values, so a row whose key was
            // edited is still found. A Name change on Contacts gives "update Contacts set
            // Name=@Name where UUID=@_UUID".
            strbSQL.Append(dcKey.ColumnName + "=@_" + dcKey.ColumnName);
          }
          if (_ConnectionType == ConnectionTypes.Server)
          {
            SqlConnection cnn;
            if (Transaction != null) { cnn = (SqlConnection)Transaction.Connection; }
            else { cnn = SqlConnection; }
            SqlCommand cmdUpdate = new SqlCommand(
                strbSQL.ToString(),
                cnn);
            if (Transaction != null) { cmdUpdate.Transaction = (SqlTransaction)Transaction; }

            foreach (DataColumn dc in Row.Table.Columns)
            {
              if (ColumnValueChanged(Row, dc.ColumnName))
              {
                cmdUpdate.Parameters.AddWithValue("@" + dc.ColumnName,
                            Row[dc.ColumnName, DataRowVersion.Current]);
              }
            }
            // Original versions of the key columns fill the "@_" parameters that the WHERE clause
            // uses.
            foreach (DataColumn dc in dt.PrimaryKey)
            {
              cmdUpdate.Parameters.AddWithValue("@_" + dc.ColumnName,
                          Row[dc.ColumnName, DataRowVersion.Original]);
            }
            DiagLog(cmdUpdate);
            if (!Simulate)
            {
              cmdUpdate.ExecuteNonQuery();
            }
            if (Transaction == null)
            {
              cmdUpdate.Dispose();
              cnn.Close();
              cnn.Dispose();
            }
          }
          else
          {
            SqlCeConnection cnn;
            if (Transaction != null) { cnn = (SqlCeConnection)Transaction.Connection; }
            else { cnn = SqlCeConnection; }
            SqlCeCommand cmdUpdate = new SqlCeCommand(
                strbSQL.ToString(),
                cnn);
            if (Transaction != null) { cmdUpdate.Transaction = (SqlCeTransaction)Transaction; }

            foreach (DataColumn dc in Row.Table.Columns)
            {
              if (ColumnValueChanged(Row, dc.ColumnName))
              {
                cmdUpdate.Parameters.AddWithValue("@" + dc.ColumnName,
                            Row[dc.ColumnName, DataRowVersion.Current]);
              }
            }
            foreach (DataColumn dc in dt.PrimaryKey)
            {
              cmdUpdate.Parameters.AddWithValue("@_" + dc.ColumnName,
                          Row[dc.ColumnName, DataRowVersion.Original]);
            }
            DiagLog(cmdUpdate);
            if (!Simulate)
            {
              cmdUpdate.ExecuteNonQuery();
            }
            if (Transaction == null)
            {
              cmdUpdate.Dispose();
              cnn.Close();
              cnn.Dispose();
            }
          }
          if (!Simulate) { Row.AcceptChanges(); }
        }
        else
        if (Row.RowState == DataRowState.Deleted)
        {
          // A deleted row has only Original values, so the WHERE clause uses the same "@_"
          // Original key parameters as the update.
          strbSQL = new StringBuilder("delete from " + dt.TableName);
          strbSQL.Append("\n where ");
          blnFirst = true;
          foreach (DataColumn dcKey in dt.PrimaryKey)
          {
            if (blnFirst)
            {
              blnFirst = false;
            }
            else
            {
              strbSQL.Append(" and ");
            }
            strbSQL.Append(dcKey.ColumnName + "=@_" + dcKey.ColumnName);
          }
          if (_ConnectionType == ConnectionTypes.Server)
          {
            SqlConnection cnn;
            if (Transaction != null) { cnn = (SqlConnection)Transaction.Connection; }
            else { cnn = SqlConnection; }
            SqlCommand cmdDelete = new SqlCommand(
                strbSQL.ToString(),
                cnn);
            if (Transaction != null) { cmdDelete.Transaction = (SqlTransaction)Transaction; }
            // The key is bound from Original values, since reading Current from a deleted row
            // throws.
            foreach (DataColumn dc in dt.PrimaryKey)
            {
              cmdDelete.Parameters.AddWithValue("@_" + dc.ColumnName,
                          Row[dc.ColumnName, DataRowVersion.Original]);
            }
            DiagLog(cmdDelete);
            if (!Simulate)
            {
              cmdDelete.ExecuteNonQuery();
            }
            if (Transaction == null)
            {
              cmdDelete.Dispose();
              cnn.Close();
              cnn.Dispose();
            }
          }
          else
          {
            SqlCeConnection cnn;
            if (Transaction != null) { cnn = (SqlCeConnection)Transaction.Connection; }
            else { cnn = SqlCeConnection; }
            SqlCeCommand cmdDelete = new SqlCeCommand(
                strbSQL.ToString(),
                cnn);
            if (Transaction != null) { cmdDelete.Transaction = (SqlCeTransaction)Transaction; }
            foreach (DataColumn dc in dt.PrimaryKey)
            {
              cmdDelete.Parameters.AddWithValue("@_" + dc.ColumnName,
                          Row[dc.ColumnName, DataRowVersion.Original]);
            }
            DiagLog(cmdDelete);
            if (!Simulate)
            {
              cmdDelete.ExecuteNonQuery();
            }
            if (Transaction == null)
            {
              cmdDelete.Dispose();
              cnn.Close();
              cnn.Dispose();
            }
          }
        }
      }
      catch (Exception err)
      {
        // Logs the SQL text built so far and the error before rethrowing.
        DiagLog(strbSQL.ToString());
        DiagLogError(err);
        throw err;
      }

      DiagLogExecutionTime(DateTime.Now - StartTime);
      // Evicts cached QueryCache results that list this table, so the next QueryCache call reloads
      // them.
      QueryCacheFlushTable(dt.TableName);
    }

    /// <summary>
    /// True when any row in Rows is Added, Modified or Deleted; detached rows are not in Rows.
    /// </summary>
    public bool ChangedRows(DataTable dt)
    {
      foreach (DataRow dr in dt.Rows)
      {
        if (dr.RowState != DataRowState.Unchanged)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The out list is always new. It fills only for Modified rows, with the columns that
    /// ColumnValueChanged reports as different.
    /// </summary>
    public bool ChangedFields(DataRow Row, out List<string> ChangedFields)
    {
      ChangedFields = new List<string>();
      if (Row.RowState != DataRowState.Modified)
      {
        return false;
      }
      foreach (DataColumn dcColumn in Row.Table.Columns)
      {
        if (ColumnValueChanged(Row, dcColumn.ColumnName))
        {
          ChangedFields.Add(dcColumn.ColumnName);
        }
      }
      return ChangedFields.Count > 0;
    }

    public bool ColumnIsStringType(DataColumn column)
    {
      return column.DataType == typeof(string);
    }

    /// <summary>
    /// Needs an Original version, so it suits Modified rows only. Two nulls are equal, strings
    /// compare through SafeDataCaster.ToString, and other types compare by GetHashCode; ints hash
    /// to their own value, so 5 and 7 differ.
    /// </summary>
    private bool ColumnValueChanged(DataRow row, string ColumnName)
    {
      bool ColumnChanged = false;
      DataColumn c = row.Table.Columns[ColumnName];
      object orgobj = row[ColumnName, DataRowVersion.Original];
      object curobj = row[ColumnName, DataRowVersion.Current];

      if ((orgobj is System.DBNull) && (curobj is System.DBNull))
      {
        return false;
      }
      if (ColumnIsStringType(c))
      {
        ColumnChanged = (SafeDataCaster.ToString(orgobj) != SafeDataCaster.ToString(curobj));
      }
      else
      {
        ColumnChanged = (orgobj.GetHashCode() != curobj.GetHashCode());
      }
      return ColumnChanged;
    }

    /// <summary>
    /// Always issues an insert, whatever the row state, and marks the row Unchanged when it
    /// succeeds. With a transaction its connection is used and left open.
    /// </summary>
    public void InsertDataRow(DataRow Row, IDbTransaction Transaction)
    {
      string strSQL = "";

      try
      {
        strSQL = BuildInsertSQL(Row);
        if (_ConnectionType == ConnectionTypes.Server)
        {
          SqlConnection cnn;
          if (Transaction != null) { cnn = (SqlConnection)Transaction.Connection; }
          else { cnn = SqlConnection; }
          // The row is attached only after the SQL is built; BuildInsertSQL reads the Default
          // version, which a detached row has. A non-transactional connection is closed once the
          // statement is done, whether or not it failed.
          if (Row.RowState == DataRowState.Detached) { Row.Table.Rows.Add(Row); }
          SqlCommand cmdInsert = new SqlCommand(strSQL, cnn);
          if (Transaction != null) { cmdInsert.Transaction = (SqlTransaction)Transaction; }
          foreach (DataColumn dc in Row.Table.Columns)
          {
            if (Row[dc.ColumnName, DataRowVersion.Current] != DBNull.Value)
            {
              cmdInsert.Parameters.AddWithValue("@" + dc.ColumnName, Row[dc.ColumnName, DataRowVersion.Current]);
            }
          }
          DiagLog(cmdInsert);
          try
          {
            cmdInsert.ExecuteNonQuery();
          }
          finally
          {
            if (Transaction == null) { cnn.Close(); }
          }
        }
        else
        {
          SqlCeConnection cnn;
          if (Transaction != null) { cnn = (SqlCeConnection)Transaction.Connection; }
          else { cnn = SqlCeConnection; }
          if (Row.RowState == DataRowState.Detached) { Row.Table.Rows.Add(Row); }
          SqlCeCommand cmdInsert = new SqlCeCommand(strSQL, cnn);
          if (Transaction != null) { cmdInsert.Transaction = (SqlCeTransaction)Transaction; }
          foreach (DataColumn dc in Row.Table.Columns)
          {
            if (Row[dc.ColumnName, DataRowVersion.Current] != DBNull.Value)
            {
              cmdInsert.Parameters.AddWithValue("@" + dc.ColumnName, Row[dc.ColumnName, DataRowVersion.Current]);
            }
          }
          DiagLog(cmdInsert);
          try
          {
            cmdInsert.ExecuteNonQuery();
          }
          finally
          {
            if (Transaction == null) { cnn.Close(); }
          }
        }
      }
      catch (Exception err)
      {
        //Log the Failed SQL command
        DiagLog(strSQL);
        DiagLogError(err);
        throw err;
      }
      // Runs only after the insert succeeded, since every failure path above rethrows.
      Row.AcceptChanges();
    }

    private string BuildInsertSQL(DataRow Row)
    {
      bool IsFirst;
      DataTable dt = Row.Table;
      if (dt.TableName.Length == 0)
      {
        throw new Exception("Table name not specified.");
      }

      StringBuilder strbSQL = new StringBuilder("insert into " + dt.TableName + " (");
      IsFirst = true;
      foreach (DataColumn dcColumn in dt.Columns)
      {
        if (Row[dcColumn.ColumnName, DataRowVersion.Default] != DBNull.Value)
        {
          if (IsFirst) { IsFirst = false; }
          else { strbSQL.Append(", "); }
          strbSQL.Append(dcColumn.ColumnName);
        }
      }
      strbSQL.Append(") values (");
      IsFirst = true;
      foreach (DataColumn dcColumn in dt.Columns)
      {
        if (Row[dcColumn.ColumnName, DataRowVersion.Default] != DBNull.Value)
        {
          if (IsFirst) { IsFirst = false; }
          else { strbSQL.Append(", "); }
          strbSQL.Append("@" + dcColumn.ColumnName);
        }
      }
      strbSQL.Append(")");
      return strbSQL.ToString();
    }

    public SqlCommand BuildSqlCommand(string SQL, params object[] Values)
    {
      return BuildSqlCommand(null, SQL, Values);
    }

    public SqlCommand BuildSqlCommand(SqlTransaction Transaction, string SQL, params object[] Values)
    {
      SqlCommand cmd;
      if (Transaction != null)
      {
        cmd = new SqlCommand(SQL, Transaction.Connection);
        cmd.Transaction = Transaction;
      }
      else
      {
        cmd = new SqlCommand(SQL, SqlConnection);
      }


      // The pattern also matches quoted literals, and those matches do not start with "@", so "@x"
      // inside quotes is not treated as a parameter.
      MatchCollection mc = Regex.Matches(SQL, @"'[^']*'|@(\w+)");
      List<string> ParameterNames = new List<string>();
      foreach (Match m in mc)
      {
        if (m.ToString().StartsWith("@"))
        {
          if (!ParameterNames.Contains(m.ToString()))
          {
            ParameterNames.Add(m.ToString());
          }
        }
      }

      int ValueIndex = 0;
      for (int x = 0; x < ParameterNames.Count; x++)
      {
        if (!cmd.Parameters.Contains(ParameterNames[x]))
        {
          // Null becomes DBNull.Value. With fewer Values than distinct names, indexing past the
          // array throws.
          cmd.Parameters.AddWithValue(ParameterNames[x], Values[ValueIndex] == null ? DBNull.Value : Values[ValueIndex]);
          ValueIndex++;
        }
      }

      return cmd;
    }

    public SqlCeCommand BuildSqlCeCommand(string SQL, params object[] Values)
    {
      return BuildSqlCeCommand(null, SQL, Values);
    }

    /// <summary>
    /// The SqlServerCe twin of BuildSqlCommand, with the same name scan and positional binding.
    /// </summary>
    public SqlCeCommand BuildSqlCeCommand(SqlCeTransaction Transaction, string SQL, params object[] Values)
    {
      SqlCeCommand cmd;
      if (Transaction != null)
      {
        cmd = new SqlCeCommand(SQL, Transaction.Connection);
        cmd.Transaction = Transaction;
      }
      else
      {
        cmd = new SqlCeCommand(SQL, SqlCeConnection);
      }


      MatchCollection mc = Regex.Matches(SQL, @"'[^']*'|@(\w+)");
      List<string> ParameterNames = new List<string>();
      foreach (Match m in mc)
      {
        if (m.ToString().StartsWith("@"))
        {
          if (!ParameterNames.Contains(m.ToString()))
          {
            ParameterNames.Add(m.ToString());
          }
        }
      }

      int ValueIndex = 0;
      for (int x = 0; x < ParameterNames.Count; x++)
      {
        if (!cmd.Parameters.Contains(ParameterNames[x]))
        {
          // A null value becomes DBNull.Value, as in the SQL Server builder.
          cmd.Parameters.AddWithValue(ParameterNames[x], Values[ValueIndex] == null ? DBNull.Value : Values[ValueIndex]);
          ValueIndex++;
        }
      }

      return cmd;
    }

    /// <summary>
    /// Runs the SQL with positional values on a fresh connection, which is disposed after loading,
    /// and names the table from the first " from ".
    /// </summary>
    public DataTable OpenTable(string SQL, params object[] Values)
    {
      DebugSQL(SQL);

      DataTable dtSource = null;
      string TableName = ExtractTableName(SQL);
      if (_ConnectionType == ConnectionTypes.Server)
      {
        SqlCommand cmd = BuildSqlCommand(SQL, Values);
        using (cmd.Connection)
        {
          SqlDataReader dr = cmd.ExecuteReader();
          dtSource = new DataTable(TableName);
          dtSource.Load(dr);
        }
      }
      else
      {
        SqlCeCommand cmd = BuildSqlCeCommand(SQL, Values);
        using (cmd.Connection)
        {
          SqlCeDataReader dr = cmd.ExecuteReader();
          dtSource = new DataTable(TableName);
          dtSource.Load(dr);
        }
      }
      return dtSource;
    }

    /// <summary>
    /// Same as OpenTable but passes the reader behavior, such as KeyInfo, and logs the elapsed
    /// time.
    /// </summary>
    public DataTable OpenTable(CommandBehavior behavoir, string SQL, params object[] Values)
    {
      DateTime ExecutionStart = DateTime.Now;

      DebugSQL(SQL);

      DataTable dtSource = null;
      string TableName = ExtractTableName(SQL);
      if (_ConnectionType == ConnectionTypes.Server)
      {
        SqlCommand cmd = BuildSqlCommand(SQL, Values);
        using (cmd.Connection)
        {
          SqlDataReader dr = cmd.ExecuteReader(behavoir);
          dtSource = new DataTable(TableName);
          dtSource.Load(dr);
        }
      }
      else
      {
        SqlCeCommand cmd = BuildSqlCeCommand(SQL, Values);
        using (cmd.Connection)
        {
          SqlCeDataReader dr = cmd.ExecuteReader(behavoir);
          dtSource = new DataTable(TableName);
          dtSource.Load(dr);
        }
      }

      DiagLogExecutionTime(DateTime.Now - ExecutionStart);

      return dtSource;
    }

    [Obsolete("This this method is not compatible with SQL Lite.  Use ExecuteTableReader or ExecuteRowReader")]
    public SqlDataReader ExecuteSqlReader(string SQL, params object[] Values)
    {
      return ExecuteSqlReader(null, SQL, Values);
    }

    [Obsolete("This this method is not compatible with SQL Lite.  Use ExecuteTableReader or ExecuteRowReader")]
    public SqlDataReader ExecuteSqlReader(CommandBehavior behavoir, string SQL, params object[] Values)
    {
      return ExecuteSqlReader(behavoir, null, SQL, Values);
    }

    [Obsolete("This this method is not compatible with SQL Lite.  Use ExecuteTableReader or ExecuteRowReader")]
    public SqlDataReader ExecuteSqlReader(SqlTransaction Transaction, string SQL, params object[] Values)
    {
      // The caller must close the returned reader; without a transaction that also closes the
      // connection it runs on.
      DateTime ExecutionStart = DateTime.Now;
      SqlCommand cmd = BuildSqlCommand(Transaction, SQL, Values);
      DiagLog(cmd);
      try
      {
        // Without a transaction the reader closes the connection it was opened on.
        SqlDataReader dataReader = cmd.ExecuteReader(Transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default);
        DiagLogExecutionTime(DateTime.Now - ExecutionStart);
        return dataReader;
      }
      catch (System.Exception Err)
      {
        DiagLog(SQL);
        DiagLogError(Err);
        throw;
      }
    }

    [Obsolete("This this method is not compatible with SQL Lite.  Use ExecuteTableReader or ExecuteRowReader")]
    public SqlDataReader ExecuteSqlReader(CommandBehavior behavoir, SqlTransaction Transaction, string SQL, params object[] Values)
    {
      SqlCommand cmd = BuildSqlCommand(Transaction, SQL, Values);
      DiagLog(cmd);
      try
      {
        // Adds CloseConnection to the caller's behavior only when no transaction owns the
        // connection.
        return cmd.ExecuteReader(Transaction == null ? behavoir | CommandBehavior.CloseConnection : behavoir);
      }
      catch (System.Exception Err)
      {
        DiagLogError(Err);
        throw;
      }
    }

    /// <summary>
    /// Returns the affected row count. The fresh connection is disposed when the using block ends,
    /// even on failure.
    /// </summary>
    public int ExecuteNonQuery(string SQL, params object[] Values)
    {
      try
      {
        if (_ConnectionType == ConnectionTypes.Server)
        {
          SqlCommand cmd = BuildSqlCommand(SQL, Values);
          using (cmd.Connection)
          {
            DiagLog(cmd);
            return cmd.ExecuteNonQuery();
          }
        }
        else
        {
          SqlCeCommand cmd = BuildSqlCeCommand(SQL, Values);
          using (cmd.Connection)
          {
            DiagLog(cmd);
            return cmd.ExecuteNonQuery();
          }
        }
      }
      catch (System.Exception err)
      {
        DiagLogError(err);
        throw err;
      }
    }

    /// <summary>
    /// Dispatches to the typed overloads; a SqlTransaction goes to SQL Server and any other
    /// transaction to the SqlServerCe overload.
    /// </summary>
    public int ExecuteNonQuery(IDbTransaction Transaction, string SQL, params object[] Values)
    {
      // A null transaction goes to the overload of the connection type.
      if (Transaction is SqlTransaction || (Transaction == null && _ConnectionType == ConnectionTypes.Server))
      {
        return ExecuteNonQuery(Transaction as SqlTransaction, SQL, Values);
      }
      else
      {
        return ExecuteNonQuery(Transaction as SqlCeTransaction, SQL, Values);
      }
    }

    /// <summary>
    /// With a null transaction, BuildSqlCommand opens a fresh connection and the finally closes it.
    /// With a transaction, the connection is left open.
    /// </summary>
    public int ExecuteNonQuery(SqlTransaction Transaction, string SQL, params object[] Values)
    {
      DateTime ExecutionStart = DateTime.Now;

      try
      {
        SqlCommand cmd = BuildSqlCommand(Transaction, SQL, Values);
        DiagLog(cmd);
        try
        {
          int Result = cmd.ExecuteNonQuery();
          DiagLog(cmd);
          DiagLogExecutionTime(DateTime.Now - ExecutionStart);
          return Result;
        }
        catch (System.Exception Err)
        {
          DiagLogError(Err);
          throw;
        }
        finally
        {
          // Without a transaction the command's connection is its own.
          if (Transaction == null) { cmd.Connection.Close(); }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// SqlServerCe version: same connection rules, and the time is logged on success.
    /// </summary>
    public int ExecuteNonQuery(SqlCeTransaction Transaction, string SQL, params object[] Values)
    {
      DateTime ExecutionStart = DateTime.Now;

      try
      {
        SqlCeCommand cmd = BuildSqlCeCommand(Transaction, SQL, Values);
        DiagLog(cmd);
        try
        {
          int Result = cmd.ExecuteNonQuery();
          DiagLogExecutionTime(DateTime.Now - ExecutionStart);
          return Result;
        }
        catch (System.Exception Err)
        {
          DiagLogError(Err);
          throw;
        }
        finally
        {
          // Without a transaction the command's connection is its own.
          if (Transaction == null) { cmd.Connection.Close(); }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Loads with KeyInfo so the table can get key metadata from the source. The result can be
    /// empty but is never null.
    /// </summary>
    public DataTable ExecuteTableReader(string SQL, string TableName, params object[] Values)
    {
      DateTime StartTime = DateTime.Now;
      DataTable dt = new DataTable(TableName);
      try
      {
        if (_ConnectionType == ConnectionTypes.Server)
        {
          SqlCommand cmd = BuildSqlCommand(SQL, Values);
          using (cmd.Connection)
          {
            DiagLog(cmd);
            dt.Load(cmd.ExecuteReader(CommandBehavior.KeyInfo));
            DiagLogExecutionTime(DateTime.Now - StartTime);
            return dt;
          }
        }
        else
        {
          SqlCeCommand cmd = BuildSqlCeCommand(SQL, Values);
          using (cmd.Connection)
          {
            DiagLog(cmd);
            dt.Load(cmd.ExecuteReader(CommandBehavior.KeyInfo));
            DiagLogExecutionTime(DateTime.Now - StartTime);
            return dt;
          }
        }
      }
      catch (Exception err)
      {
        //Log the Failed SQL command
        DiagLog(SQL);
        DiagLogError(err);
        throw err;
      }
    }

    /// <summary>
    /// Uses KeyInfo and returns the first row or null.
    /// </summary>
    public DataRow ExecuteRowReader(string SQL, string TableName, params object[] Values)
    {
      return ExecuteRowReader(CommandBehavior.KeyInfo, SQL, TableName, Values);
    }

    public DataRow ExecuteRowReader(CommandBehavior behavoir, string SQL, string TableName, params object[] Values)
    {
      DateTime StartTime = DateTime.Now;
      DataTable dt = new DataTable(TableName);

      try
      {
        if (_ConnectionType == ConnectionTypes.Server)
        {
          SqlCommand cmd = BuildSqlCommand(SQL, Values);
          using (cmd.Connection)
          {
            DiagLog(cmd);
            dt.Load(cmd.ExecuteReader(behavoir));
          }
        }
        else
        {
          SqlCeCommand cmd = BuildSqlCeCommand(SQL, Values);
          using (cmd.Connection)
          {
            DiagLog(cmd);
            dt.Load(cmd.ExecuteReader(behavoir));
          }
        }
        DiagLogExecutionTime(DateTime.Now - StartTime);
        // Only the first row is returned; further rows stay in the detached table.
        return dt.Rows.Count == 0 ? null : dt.Rows[0];
      }
      catch (Exception err)
      {
        DiagLogError(err);
        throw;
      }
    }

    /// <summary>
    /// Sizes each column to the longer of its name and its longest value's string form, then builds
    /// a padded header, an "=" rule and one line per row.
    /// </summary>
    public static void DebugData(DataTable table)
    {

      int[] widths = new int[table.Columns.Count];
      for (int x = 0; x < table.Columns.Count; x++)
      {
        widths[x] = table.Columns[x].ColumnName.Length;
        foreach (DataRow row in table.Rows)
        {
          if (row[x].ToString().Length > widths[x])
          {
            widths[x] = row[x].ToString().Length;
          }
        }
      }

      StringBuilder sb = new StringBuilder();
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append(" | "); } sb.Append(table.Columns[x].ColumnName.PadRight(widths[x]));
      }

      sb = new StringBuilder();
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append("".PadRight(" | ".Length, '=')); }
        sb.Append("".PadRight(widths[x], '='));
      }

      foreach (DataRow row in table.Rows)
      {
        sb = new StringBuilder();
        for (int x = 0; x < table.Columns.Count; x++)
        {
          if (x > 0) { sb.Append(" | "); }
          sb.Append(row[x].ToString().PadRight(widths[x]));
        }
      }
    }

    /// <summary>
    /// Same layout as the table version, but widths come from all table rows while the row lines
    /// cover only the rows the view shows.
    /// </summary>
    public static void DebugData(DataView view)
    {
      DataTable table = view.Table;
      int[] widths = new int[table.Columns.Count];
      for (int x = 0; x < table.Columns.Count; x++)
      {
        widths[x] = table.Columns[x].ColumnName.Length;
        foreach (DataRow row in table.Rows)
        {
          if (row[x].ToString().Length > widths[x])
          {
            widths[x] = row[x].ToString().Length;
          }
        }
      }

      StringBuilder sb = new StringBuilder();
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append(" | "); } sb.Append(table.Columns[x].ColumnName.PadRight(widths[x]));
      }

      sb = new StringBuilder();
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append("".PadRight(" | ".Length, '=')); }
        sb.Append("".PadRight(widths[x], '='));
      }

      foreach (DataRowView row in view)
      {
        sb = new StringBuilder();
        for (int x = 0; x < table.Columns.Count; x++)
        {
          if (x > 0) { sb.Append(" | "); }
          sb.Append(row[x].ToString().PadRight(widths[x]));
        }
      }
    }

    /// <summary>
    /// Skips null and deleted rows, since a deleted row's values cannot be read this way. It then
    /// formats each available version, Proposed, Original and Current, with line breaks escaped so
    /// each version fits on one line.
    /// </summary>
    public static void DebugData(DataRow row)
    {
      if (row == null)
      {
        return;
      }

      DataTable table = row.Table;
      int[] widths = new int[table.Columns.Count];

      if (row.RowState == DataRowState.Deleted)
      {
        return;
      }

      for (int x = 0; x < table.Columns.Count; x++)
      {
        widths[x] = table.Columns[x].ColumnName.Length;
        if (row[x].ToString().Length > widths[x])
        {
          widths[x] = row[x].ToString().Length;
        }
      }

      StringBuilder sb = new StringBuilder("            ");
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append(" | "); } sb.Append(table.Columns[x].ColumnName.PadRight(widths[x]));
      }

      sb = new StringBuilder("            ");
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append("".PadRight(" | ".Length, '=')); }
        sb.Append("".PadRight(widths[x], '='));
      }

      try
      {
        // Each version is tried separately, so one unreadable version does not stop the others.
        if (row.HasVersion(DataRowVersion.Proposed))
        {
          sb = new StringBuilder("Proposed:   ");
          for (int x = 0; x < table.Columns.Count; x++)
          {
            if (x > 0) { sb.Append(" | "); }
            sb.Append(row[x, DataRowVersion.Proposed].ToString().Replace("\r", "\\r").Replace("\n", "\\n").PadRight(widths[x]));
          }
        }
      }
      catch { }

      try
      {
        if (row.HasVersion(DataRowVersion.Original))
        {
          sb = new StringBuilder("Original:   ");
          for (int x = 0; x < table.Columns.Count; x++)
          {
            if (x > 0) { sb.Append(" | "); }
            sb.Append(row[x, DataRowVersion.Original].ToString().Replace("\r", "\\r").Replace("\n", "\\n").PadRight(widths[x]));
          }
        }
      }
      catch { }
      try
      {
        if (row.HasVersion(DataRowVersion.Current))
        {
          sb = new StringBuilder("Current :   ");
          for (int x = 0; x < table.Columns.Count; x++)
          {
            if (x > 0) { sb.Append(" | "); }
            sb.Append(row[x, DataRowVersion.Current].ToString().Replace("\r", "\\r").Replace("\n", "\\n").PadRight(widths[x]));
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Widths come from the whole underlying table; the one line written holds the given row's
    /// values.
    /// </summary>
    public static void DebugData(DataRowView row)
    {
      if (row == null)
      {
        return;
      }

      DataTable table = row.DataView.Table;
      int[] widths = new int[table.Columns.Count];
      for (int x = 0; x < table.Columns.Count; x++)
      {
        widths[x] = table.Columns[x].ColumnName.Length;
        foreach (DataRow irow in table.Rows)
        {
          if (irow[x].ToString().Length > widths[x])
          {
            widths[x] = irow[x].ToString().Length;
          }
        }
      }

      StringBuilder sb = new StringBuilder();
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append(" | "); } sb.Append(table.Columns[x].ColumnName.PadRight(widths[x]));
      }

      sb = new StringBuilder();
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append("".PadRight(" | ".Length, '=')); }
        sb.Append("".PadRight(widths[x], '='));
      }

      sb = new StringBuilder();
      for (int x = 0; x < table.Columns.Count; x++)
      {
        if (x > 0) { sb.Append(" | "); }
        sb.Append(row[x].ToString().Replace("\r", "\\r").Replace("\n", "\\n").PadRight(widths[x]));
      }
    }

    /// <summary>
    /// Builds the command text followed by one indented "name = value" line per parameter.
    /// </summary>
    public static void DebugData(SqlCommand cmd)
    {
      StringBuilder sb = new StringBuilder(cmd.CommandText); sb.AppendLine();
      foreach (SqlParameter p in cmd.Parameters)
      {
        sb.AppendLine(string.Format("   {0} = {1}", p.ParameterName, p.Value));
      }
      sb.AppendLine("");
    }

    public void DebugSQL(string SQL)
    {
    }
    /// <summary>
    /// Logs the command text with one "name = value" line per parameter, for SQL Server commands.
    /// </summary>
    public void DiagLog(SqlCommand cmd)
    {
      StringBuilder sb = new StringBuilder(cmd.CommandText); sb.AppendLine();
      foreach (SqlParameter p in cmd.Parameters)
      {
        sb.AppendLine(string.Format("   {0} = {1}", p.ParameterName, p.Value));
      }
      DiagLog(sb.ToString());
    }

    /// <summary>
    /// The SqlServerCe version of the command log.
    /// </summary>
    public void DiagLog(SqlCeCommand cmd)
    {
      StringBuilder sb = new StringBuilder(cmd.CommandText); sb.AppendLine();
      foreach (SqlCeParameter p in cmd.Parameters)
      {
        sb.AppendLine(string.Format("   {0} = {1}", p.ParameterName, p.Value));
      }
      DiagLog(sb.ToString());
    }

    /// <summary>
    /// Formats with string.Format, so literal braces in Format must be doubled. A single-string
    /// call binds to DiagLog(string) instead, so SQL text with braces passes through unformatted.
    /// </summary>
    public void DiagLog(string Format, params object[] Args)
    {
      DiagLog(string.Format(Format, Args));
    }

    /// <summary>
    /// Prefixes two newlines so entries are apart in the log; with no subscriber nothing happens.
    /// </summary>
    public void DiagLog(string Text)
    {
      if (DiagLogEvent != null)
      {
        DiagLogEvent(string.Format("\n\n{0}", Text));
      }
    }

    /// <summary>
    /// Formats as whole minutes, seconds and four-digit milliseconds: 75.25 seconds gives
    /// "Execution Time: 01:15:0250".
    /// </summary>
    public void DiagLogExecutionTime(TimeSpan time)
    {

      string strMessage = string.Format("Execution Time: {0:00}:{1:00}:{2:0000}"
                                        , (int)time.TotalMinutes
                                        , time.Seconds
                                        , time.Milliseconds);
      if (DiagLogExecutionTimeEvent != null)
      {
        DiagLogExecutionTimeEvent(strMessage);
      }
    }

    /// <summary>
    /// Logs only the exception message, through DiagLogEvent.
    /// </summary>
    public void DiagLogError(System.Exception err)
    {
      DiagLog(string.Format("ERROR : {0}", err.Message));
    }

    /// <summary>
    /// Null when no handler is attached; with several handlers, the last handler's form is
    /// returned.
    /// </summary>
    public Form ParentForm
    {
      get
      {
        if (GetParentForm != null)
        {
          return GetParentForm();
        }
        return null;
      }
    }

    /// <summary>
    /// Base behavior drops only the cached role list; subclasses can refresh more.
    /// </summary>
    public virtual void RefreshCache()
    {
      if (_colRoles != null)
      {
        _colRoles = null;
      }
    }

    /// <summary>
    /// Passes the sender, message and arguments straight to ComponentMessage subscribers; args
    /// defaults to null.
    /// </summary>
    public void SendComponentMessage(object sender, string message, EventArgs args = null)
    {
      if (ComponentMessage != null)
      {
        ComponentMessage(sender, message, args);
      }
    }

    /// <summary>
    /// Formats Message with Args before raising StatusMessage, so literal braces in Message must be
    /// doubled.
    /// </summary>
    public void SendStatusMessage(string Message, params object[] Args)
    {
      SendStatusMessage(string.Format(Message, Args));
    }

    public void SendStatusMessage(string Message = "")
    {
      if (StatusMessage != null)
      {
        StatusMessage(Message);
      }
    }

    /// <summary>
    /// Raises ProgressMessage with the percentage it is given, with no range check.
    /// </summary>
    public void SendProgressMessage(int Percent)
    {
      if (ProgressMessage != null)
      {
        ProgressMessage(Percent);
      }
    }


  }
}
