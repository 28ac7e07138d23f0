// Part of the stand-in for SQL Server, which can't be had here: the engine that keeps one database in
// a SQLite file (Microsoft.Data.Sqlite), checks logins and opens sessions.
//
// All sessions share ONE SQLite connection, and every call of a session runs under one engine-wide
// lock, so the statements of different sessions are serialized; Current is the session that runs.
// Only one session at a time may have an open transaction: another session's BEGIN TRANSACTION waits
// until it ends (BusySeconds, then error 1222). Known difference from SQL Server: statements of
// other sessions that run while a transaction is open run inside that SQLite transaction. They see
// its uncommitted changes (as READ UNCOMMITTED would), their own changes are committed with it, and
// a ROLLBACK of that transaction undoes them too. SQL Server would lock rows instead, and a
// session's autocommit statements would not depend on another session's transaction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
  public sealed partial class Engine
  {
    internal readonly string File;
    internal const string DefaultDatabase = "SYTAREX";
    /// <summary>Seconds BEGIN TRANSACTION waits for another session's transaction to end.</summary>
    internal const int BusySeconds = 15;

    /// <summary>The engine-wide lock: every call of a session, and the shared connection, run under it.</summary>
    readonly object _lock = new object();
    /// <summary>The one SQLite connection of all sessions (use it only under _lock).</summary>
    internal readonly SqliteConnection Conn;
    /// <summary>The session whose call is running (the registered functions read its login and database).</summary>
    internal Session Current;
    /// <summary>The session whose transaction is open, or null.</summary>
    internal Session TransactionOwner { get; private set; }
    Catalog _catalog;
    int _catalogVersion = 1;

    public Engine(string sqliteFile, string firstLogin, string firstPassword)
    {
      File = sqliteFile;
      Conn = OpenConnection();
      Run(Conn, "PRAGMA journal_mode=WAL");
      Session.RegisterFunctions(this, Conn);
      InitSecurity(Conn, firstLogin, firstPassword);
      InitSystemViews(Conn);
    }

    public Session OpenSession(string login, string database)
    {
      var db = string.IsNullOrEmpty(database) ? DefaultDatabase : database;
      return new Session(this, login, db);
    }

    /// <summary>Runs a call of session s under the engine-wide lock, with s as the current session.</summary>
    internal T Serialized<T>(Session s, Func<T> f)
    {
      lock (_lock)
      {
        var prev = Current;
        Current = s;
        try { return f(); }
        finally { Current = prev; }
      }
    }

    internal void Serialized(Session s, Action f) => Serialized(s, () => { f(); return 0; });

    /// <summary>Makes s the owner of the one open transaction; waits (releasing the lock) while another
    /// session owns it, then throws 1222. Called under the lock, before s runs BEGIN.</summary>
    internal void AcquireTransaction(Session s)
    {
      long deadline = Environment.TickCount64 + BusySeconds * 1000L;
      while (TransactionOwner != null && TransactionOwner != s)
      {
        long left = deadline - Environment.TickCount64;
        if (left <= 0) throw new SqlErrorException(1222, "Lock request time out period exceeded.");
        Monitor.Wait(_lock, (int)left);
        Current = s; // others ran while the lock was released
      }
      // No session owns a transaction, so one left open by a failure is rolled back first.
      if (TransactionOwner == null && SQLitePCL.raw.sqlite3_get_autocommit(Conn.Handle) == 0)
        try { Run(Conn, "ROLLBACK"); } catch (SqliteException) { }
      TransactionOwner = s;
    }

    /// <summary>The transaction of s ended: wakes the sessions waiting in AcquireTransaction.</summary>
    internal void ReleaseTransaction(Session s)
    {
      lock (_lock)
      {
        if (TransactionOwner != s) return;
        TransactionOwner = null;
        Monitor.PulseAll(_lock);
      }
    }

    internal SqliteConnection OpenConnection()
    {
      var csb = new SqliteConnectionStringBuilder
      {
        DataSource = File,
        Pooling = false,
        DefaultTimeout = BusySeconds,
        Mode = SqliteOpenMode.ReadWriteCreate,
      };
      var c = new SqliteConnection(csb.ToString());
      c.Open();
      Run(c, "PRAGMA busy_timeout=" + (BusySeconds * 1000) + "; PRAGMA foreign_keys=ON;");
      return c;
    }

    internal static void Run(SqliteConnection c, string sql, params (string, object)[] ps)
    {
      using (var cmd = c.CreateCommand())
      {
        cmd.CommandText = sql;
        foreach (var p in ps) cmd.Parameters.AddWithValue(p.Item1, p.Item2 ?? DBNull.Value);
        cmd.ExecuteNonQuery();
      }
    }

    internal static object Scalar(SqliteConnection c, string sql, params (string, object)[] ps)
    {
      using (var cmd = c.CreateCommand())
      {
        cmd.CommandText = sql;
        foreach (var p in ps) cmd.Parameters.AddWithValue(p.Item1, p.Item2 ?? DBNull.Value);
        return cmd.ExecuteScalar();
      }
    }

    // ---- catalog -----------------------------------------------------------------------------

    /// <summary>Marks the cached catalog stale (after DDL, or a commit or rollback that may hold DDL).</summary>
    internal void CatalogChanged() { lock (_lock) { _catalogVersion++; _catalog = null; } }

    internal Catalog GetCatalog(SqliteConnection c)
    {
      int version;
      lock (_lock)
      {
        if (_catalog != null) return _catalog;
        version = _catalogVersion;
      }
      var cat = Catalog.Load(c);
      lock (_lock)
      {
        if (version == _catalogVersion) _catalog = cat;
      }
      return cat;
    }

    void InitSystemViews(SqliteConnection c)
    {
      Run(c, "CREATE TABLE IF NOT EXISTS __modules (name TEXT COLLATE NOCASE PRIMARY KEY, type TEXT NOT NULL, definition TEXT NOT NULL)");
      var views = new Dictionary<string, string>
      {
        ["__sys_objects"] =
          "SELECT name COLLATE NOCASE AS name, type, type_desc, 1 AS schema_id FROM (" +
          " SELECT name, 'U ' AS type, 'USER_TABLE' AS type_desc FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND name NOT LIKE '\\_\\_%' ESCAPE '\\'" +
          " UNION ALL SELECT name, 'V ', 'VIEW' FROM sqlite_master WHERE type = 'view' AND name NOT LIKE '\\_\\_%' ESCAPE '\\'" +
          " UNION ALL SELECT name, CASE type WHEN 'P' THEN 'P ' ELSE 'IF' END, CASE type WHEN 'P' THEN 'SQL_STORED_PROCEDURE' ELSE 'SQL_INLINE_TABLE_VALUED_FUNCTION' END FROM __modules)",
        ["__sys_server_principals"] =
          "SELECT name, principal_id, 'S' AS type, 'SQL_LOGIN' AS type_desc, 0 AS is_disabled, '" + DefaultDatabase + "' AS default_database_name FROM __logins",
        ["__sys_database_principals"] =
          "SELECT name, principal_id, type, CASE type WHEN 'R' THEN 'DATABASE_ROLE' ELSE 'SQL_USER' END AS type_desc," +
          " is_fixed_role, CASE type WHEN 'S' THEN 'dbo' END AS default_schema_name FROM __principals",
        ["__sys_database_role_members"] =
          "SELECT r.principal_id AS role_principal_id, u.principal_id AS member_principal_id" +
          " FROM __role_members m JOIN __principals r ON r.name = m.role JOIN __principals u ON u.name = m.member",
        ["__sysusers"] =
          "SELECT principal_id AS uid, name, CASE type WHEN 'S' THEN 1 ELSE 0 END AS islogin, 0 AS isntname, 0 AS isntgroup," +
          " 0 AS isntuser, CASE type WHEN 'S' THEN 1 ELSE 0 END AS issqluser, CASE type WHEN 'R' THEN 1 ELSE 0 END AS issqlrole," +
          " CASE WHEN type = 'S' AND name NOT IN ('guest', 'sys', 'INFORMATION_SCHEMA') THEN 1 ELSE 0 END AS hasdbaccess FROM __principals",
      };
      foreach (var kv in views)
        Run(c, "DROP VIEW IF EXISTS " + kv.Key + "; CREATE VIEW " + kv.Key + " AS " + kv.Value);
    }

    /// <summary>The stand-in views that the system objects of SQL Server are read from.</summary>
    internal static readonly Dictionary<string, string> SystemViews = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
      ["sys.all_objects"] = "__sys_objects",
      ["sys.objects"] = "__sys_objects",
      ["sys.server_principals"] = "__sys_server_principals",
      ["sys.database_principals"] = "__sys_database_principals",
      ["sys.database_role_members"] = "__sys_database_role_members",
      ["sys.sysusers"] = "__sysusers",
      ["dbo.sysusers"] = "__sysusers",
      ["sysusers"] = "__sysusers",
    };
  }

  sealed class ColumnInfo
  {
    public string Name, Decl;
    public bool NotNull, Identity;
    public int PkIndex; // 1-based place in the primary key, 0 if not part of it
    public TypeInfo Type;
  }

  sealed class TableInfo
  {
    public string Name;
    public bool IsView;
    public string Sql;
    public string PkName;
    public readonly List<ColumnInfo> Columns = new List<ColumnInfo>();
    public readonly Dictionary<string, ColumnInfo> ByName = new Dictionary<string, ColumnInfo>(StringComparer.OrdinalIgnoreCase);
  }

  sealed class ModuleInfo
  {
    public string Name, Type, Definition; // Type: P (procedure) or IF (inline table-valued function)
  }

  /// <summary>What the database holds: tables and views (from SQLite's own schema, whose declared
  /// types are the T-SQL ones), procedures and functions (from __modules).</summary>
  sealed class Catalog
  {
    public readonly Dictionary<string, TableInfo> Tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, ModuleInfo> Modules = new Dictionary<string, ModuleInfo>(StringComparer.OrdinalIgnoreCase);

    static readonly Regex PkName = new Regex("CONSTRAINT\\s+\"((?:[^\"]|\"\")+)\"\\s+PRIMARY\\s+KEY", RegexOptions.IgnoreCase);

    public static Catalog Load(SqliteConnection c)
    {
      var cat = new Catalog();
      using (var cmd = c.CreateCommand())
      {
        cmd.CommandText = "SELECT name, type, sql FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\'";
        using (var r = cmd.ExecuteReader())
          while (r.Read())
          {
            var t = new TableInfo { Name = r.GetString(0), IsView = r.GetString(1) == "view", Sql = r.IsDBNull(2) ? "" : r.GetString(2) };
            var m = PkName.Match(t.Sql);
            t.PkName = m.Success ? m.Groups[1].Value.Replace("\"\"", "\"") : "PK__" + t.Name;
            cat.Tables[t.Name] = t;
          }
      }
      foreach (var t in cat.Tables.Values)
      {
        using (var cmd = c.CreateCommand())
        {
          cmd.CommandText = "SELECT name, type, \"notnull\", pk FROM pragma_table_info($t) ORDER BY cid";
          cmd.Parameters.AddWithValue("$t", t.Name);
          try
          {
            using (var r = cmd.ExecuteReader())
              while (r.Read())
              {
                var col = new ColumnInfo { Name = r.GetString(0), Decl = r.IsDBNull(1) ? "" : r.GetString(1), NotNull = r.GetInt64(2) != 0, PkIndex = (int)r.GetInt64(3) };
                col.Identity = col.Decl.IndexOf("identity", StringComparison.OrdinalIgnoreCase) >= 0 ||
                               (col.PkIndex == 1 && string.Equals(col.Decl, "INTEGER", StringComparison.OrdinalIgnoreCase) &&
                                t.Sql.IndexOf("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase) >= 0);
                col.Type = TypeInfo.Parse(col.Decl);
                t.Columns.Add(col);
                t.ByName[col.Name] = col;
              }
          }
          catch (SqliteException) when (t.IsView) { } // a view that no longer compiles fails only when used
        }
      }
      // view columns that are expressions: their type from the view's SELECT list
      foreach (var t in cat.Tables.Values)
      {
        if (!t.IsView || t.Columns.All(x => x.Type != null)) continue;
        try
        {
          var toks = Lexer.Lex(t.Sql);
          var items = Translator.SelectList(toks);
          if (items == null || items.Any(x => x.IsStar) || items.Count != t.Columns.Count) continue;
          var tables = toks.Where(x => x.IsName && cat.Tables.ContainsKey(x.T) && x.T != t.Name).Select(x => x.T).Distinct().ToList();
          for (int i = 0; i < items.Count; i++)
            if (t.Columns[i].Type == null) t.Columns[i].Type = items[i].Hint ?? Translator.InferType(items[i].Expr, cat, tables);
        }
        catch (SqlErrorException) { }
      }
      using (var cmd = c.CreateCommand())
      {
        cmd.CommandText = "SELECT name, type, definition FROM __modules";
        using (var r = cmd.ExecuteReader())
          while (r.Read())
            cat.Modules[r.GetString(0)] = new ModuleInfo { Name = r.GetString(0), Type = r.GetString(1), Definition = r.GetString(2) };
      }
      return cat;
    }

    public bool ObjectExists(string name) => Tables.ContainsKey(name) || Modules.ContainsKey(name);
  }

  /// <summary>A T-SQL type as the result columns carry it.</summary>
  sealed class TypeInfo
  {
    public ColumnType Type = ColumnType.NVarChar;
    public int MaxLength = -1;
    public byte Precision = 18, Scale = 0;

    public bool IsString => Type == ColumnType.NVarChar;

    static readonly Regex Shape = new Regex(@"^\s*([A-Za-z_]+(?:\s+[A-Za-z_]+)*)\s*(?:\(\s*(-?\d+|max)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.IgnoreCase);

    /// <summary>Parses a declared type such as "nvarchar(50)", "nvarchar(-1)" (max), "decimal(18,2)",
    /// "int identity(1,1)". Null for an empty or unknown name.</summary>
    public static TypeInfo Parse(string decl)
    {
      if (string.IsNullOrWhiteSpace(decl)) return null;
      var m = Shape.Match(decl);
      if (!m.Success) return null;
      string name = m.Groups[1].Value.Trim().ToLowerInvariant();
      int sp = name.IndexOf(' ');
      if (sp > 0) name = name.Substring(0, sp);
      int? a = null, b = null;
      if (m.Groups[2].Success) a = string.Equals(m.Groups[2].Value, "max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(m.Groups[2].Value);
      if (m.Groups[3].Success) b = int.Parse(m.Groups[3].Value);
      var t = new TypeInfo();
      switch (name)
      {
        case "nvarchar": case "varchar": case "nchar": case "char": case "character":
          t.MaxLength = a ?? 1; break;
        case "ntext": case "text": case "xml": case "time": case "sql_variant": case "clob":
          t.MaxLength = -1; break;
        case "sysname": t.MaxLength = 128; break;
        case "int": case "integer": t.Type = ColumnType.Int; break;
        case "bigint": t.Type = ColumnType.BigInt; break;
        case "smallint": t.Type = ColumnType.SmallInt; break;
        case "tinyint": t.Type = ColumnType.TinyInt; break;
        case "bit": case "boolean": t.Type = ColumnType.Bit; break;
        case "datetime": case "datetime2": case "date": case "smalldatetime": case "datetimeoffset":
          t.Type = ColumnType.DateTime; break;
        case "float": case "real": case "double":
          t.Type = ColumnType.Float; break;
        case "decimal": case "numeric":
          t.Type = ColumnType.Decimal; t.Precision = (byte)(a ?? 18); t.Scale = (byte)(b ?? 0); break;
        case "money": t.Type = ColumnType.Decimal; t.Precision = 19; t.Scale = 4; break;
        case "smallmoney": t.Type = ColumnType.Decimal; t.Precision = 10; t.Scale = 4; break;
        case "varbinary": case "binary": t.Type = ColumnType.VarBinary; t.MaxLength = a ?? 1; break;
        case "image": case "blob": case "timestamp": case "rowversion": t.Type = ColumnType.VarBinary; t.MaxLength = -1; break;
        case "uniqueidentifier": t.Type = ColumnType.UniqueIdentifier; t.MaxLength = 16; break;
        default: return null;
      }
      if (t.Type != ColumnType.NVarChar && t.Type != ColumnType.VarBinary && t.Type != ColumnType.UniqueIdentifier) t.MaxLength = 0;
      return t;
    }

    public static TypeInfo Of(ColumnType type) => new TypeInfo { Type = type, MaxLength = type == ColumnType.NVarChar || type == ColumnType.VarBinary ? -1 : 0 };
  }
}
