// Part of the stand-in for SQL Server, which can't be had here: logins, database users and roles,
// kept in tables of the SQLite file (__logins, __principals, __role_members), the procedures that
// manage them and the permission checks of the fixed database roles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
  public sealed partial class Engine
  {
    int _securityVersion = 1;
    internal int SecurityVersion { get { lock (_lock) return _securityVersion; } }
    internal void SecurityChanged() { lock (_lock) _securityVersion++; }

    void InitSecurity(SqliteConnection c, string firstLogin, string firstPassword)
    {
      Run(c, "CREATE TABLE IF NOT EXISTS __logins (principal_id INTEGER PRIMARY KEY, name TEXT COLLATE NOCASE NOT NULL UNIQUE, salt TEXT NOT NULL, hash TEXT NOT NULL, is_sysadmin INTEGER NOT NULL DEFAULT 0);" +
             "CREATE TABLE IF NOT EXISTS __principals (principal_id INTEGER PRIMARY KEY, name TEXT COLLATE NOCASE NOT NULL UNIQUE, type TEXT NOT NULL, login TEXT COLLATE NOCASE, is_fixed_role INTEGER NOT NULL DEFAULT 0);" +
             "CREATE TABLE IF NOT EXISTS __role_members (role TEXT COLLATE NOCASE NOT NULL, member TEXT COLLATE NOCASE NOT NULL, PRIMARY KEY (role, member));" +
             "INSERT OR IGNORE INTO __principals (principal_id, name, type, is_fixed_role) VALUES" +
             " (0, 'public', 'R', 0), (1, 'dbo', 'S', 0), (2, 'guest', 'S', 0), (3, 'INFORMATION_SCHEMA', 'S', 0), (4, 'sys', 'S', 0)," +
             " (16384, 'db_owner', 'R', 1), (16385, 'db_accessadmin', 'R', 1), (16386, 'db_securityadmin', 'R', 1), (16387, 'db_ddladmin', 'R', 1)," +
             " (16389, 'db_backupoperator', 'R', 1), (16390, 'db_datareader', 'R', 1), (16391, 'db_datawriter', 'R', 1)," +
             " (16392, 'db_denydatareader', 'R', 1), (16393, 'db_denydatawriter', 'R', 1);");
      // The first login is the server's administrator; its password is the one it was started with.
      string salt = NewSalt();
      Run(c, "INSERT INTO __logins (name, salt, hash, is_sysadmin) VALUES ($n, $s, $h, 1)" +
             " ON CONFLICT (name) DO UPDATE SET salt = excluded.salt, hash = excluded.hash, is_sysadmin = 1",
          ("$n", firstLogin), ("$s", salt), ("$h", Hash(salt, firstPassword)));
      if (Scalar(c, "SELECT name FROM __principals WHERE type = 'S' AND login = $n", ("$n", firstLogin)) == null &&
          Scalar(c, "SELECT name FROM __principals WHERE name = $n", ("$n", firstLogin)) == null)
        Run(c, "INSERT INTO __principals (principal_id, name, type, login) VALUES ((SELECT max(principal_id) + 1 FROM __principals WHERE principal_id < 16384), $n, 'S', $n)", ("$n", firstLogin));
      Run(c, "INSERT OR IGNORE INTO __role_members (role, member) SELECT 'db_owner', name FROM __principals WHERE type = 'S' AND login = $n", ("$n", firstLogin));
    }

    public bool CheckLogin(string login, string password)
    {
      lock (_lock)
      using (var cmd = Conn.CreateCommand())
      {
        cmd.CommandText = "SELECT salt, hash FROM __logins WHERE name = $n";
        cmd.Parameters.AddWithValue("$n", login ?? "");
        using (var r = cmd.ExecuteReader())
          return r.Read() && r.GetString(1) == Hash(r.GetString(0), password ?? "");
      }
    }

    internal static string NewSalt() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

    internal static string Hash(string salt, string password) =>
      Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + "\n" + password)));
  }

  public sealed partial class Session
  {
    int _securityVersion = -1;
    string _user;
    bool _sysadmin;
    HashSet<string> _roles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    void LoadSecurity()
    {
      int v = _engine.SecurityVersion;
      if (v == _securityVersion) return;
      _sysadmin = Convert.ToInt64(Engine.Scalar(_conn, "SELECT count(*) FROM __logins WHERE name = $n AND is_sysadmin = 1", ("$n", Login))) > 0;
      _user = Engine.Scalar(_conn, "SELECT name FROM __principals WHERE type = 'S' AND login = $n", ("$n", Login)) as string;
      if (_user == null && _sysadmin) _user = "dbo";
      _roles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      if (_user != null)
        using (var cmd = _conn.CreateCommand())
        {
          cmd.CommandText = "SELECT role FROM __role_members WHERE member = $u";
          cmd.Parameters.AddWithValue("$u", _user);
          using (var r = cmd.ExecuteReader()) while (r.Read()) _roles.Add(r.GetString(0));
        }
      _securityVersion = v;
    }

    internal string UserName { get { LoadSecurity(); return _user; } }

    bool Has(params string[] roles)
    {
      LoadSecurity();
      // Neither this nor the checks built on it consult db_denydatareader or db_denydatawriter, so
      // membership in them blocks nothing here; in SQL Server they deny reads or writes even when
      // another role such as db_datareader grants them.
      return _sysadmin || _roles.Contains("db_owner") || roles.Any(_roles.Contains);
    }

    void CheckRead(IEnumerable<string> tables)
    {
      if (Has("db_datareader")) return;
      var t = tables.FirstOrDefault(x => !x.StartsWith("__"));
      if (t != null) throw Denied("SELECT", t);
    }

    void CheckWrite(List<Tok> st, IEnumerable<string> tables)
    {
      if (Has("db_datawriter")) return;
      string verb = st.FirstOrDefault(x => x.IsAny("INSERT", "UPDATE", "DELETE"))?.T.ToUpperInvariant() ?? "UPDATE";
      var t = tables.FirstOrDefault(x => !x.StartsWith("__"));
      throw Denied(verb, t ?? "");
    }

    /// <summary>
    /// The schema in the message is always dbo here, where SQL Server names the object's own
    /// schema.
    /// </summary>
    SqlErrorException Denied(string verb, string obj) =>
      new SqlErrorException(229, "The " + verb + " permission was denied on the object '" + obj + "', database '" + Database + "', schema 'dbo'.", 14);

    void CheckDdl(string what)
    {
      if (!Has("db_ddladmin"))
        throw new SqlErrorException(262, what + " permission denied in database '" + Database + "'.", 14);
    }

    static SqlErrorException NoPermission() => new SqlErrorException(15247, "User does not have permission to perform this action.", 16);

    string PrincipalType(string name) => Engine.Scalar(_conn, "SELECT type FROM __principals WHERE name = $n", ("$n", name)) as string;

    long NewPrincipalId() => Convert.ToInt64(Engine.Scalar(_conn, "SELECT max(principal_id) + 1 FROM __principals WHERE principal_id < 16384"));

    /// <summary>The string after KEYWORD = in a WITH list (PASSWORD = '...').</summary>
    static string Option(List<Tok> st, string keyword)
    {
      for (int k = 0; k + 2 < st.Count; k++)
        if (st[k].Is(keyword) && st[k + 1].IsOp("="))
        {
          if (st[k + 2].K != TK.Str) throw Syntax(st[k + 2]);
          return st[k + 2].T;
        }
      return null;
    }

    List<StatementResult> SecurityDdl(List<Tok> st, string verb, string what)
    {
      if (_fmtOnly) return Nothing;
      if (st.Count < 3 || !st[2].IsName) throw Syntax(st[Math.Min(2, st.Count - 1)]);
      string name = st[2].T;
      LoadSecurity();
      var r = Atomic(() =>
      {
        switch (verb + " " + what)
        {
          case "CREATE LOGIN":
          {
            // Only a sysadmin may create a login here (DROP LOGIN below works the same way); SQL
            // Server also lets holders of ALTER ANY LOGIN, such as members of securityadmin, do
            // it.
            if (!_sysadmin) throw NoPermission();
            if (Engine.Scalar(_conn, "SELECT 1 FROM __logins WHERE name = $n", ("$n", name)) != null)
              throw new SqlErrorException(15025, "The server principal '" + name + "' already exists.");
            string pw = Option(st, "PASSWORD");
            // CREATE LOGIN ... FROM WINDOWS, which SQL Server accepts without a password, is
            // refused here with error 102.
            if (pw == null) throw new SqlErrorException(102, "Incorrect syntax near '" + name + "'.", 15);
            string salt = Engine.NewSalt();
            Engine.Run(_conn, "INSERT INTO __logins (name, salt, hash) VALUES ($n, $s, $h)", ("$n", name), ("$s", salt), ("$h", Engine.Hash(salt, pw)));
            break;
          }
          case "ALTER LOGIN":
          {
            bool exists = Engine.Scalar(_conn, "SELECT 1 FROM __logins WHERE name = $n", ("$n", name)) != null;
            string pw = Option(st, "PASSWORD"), old = Option(st, "OLD_PASSWORD");
            bool self = string.Equals(name, Login, StringComparison.OrdinalIgnoreCase);
            if (!exists || !(_sysadmin || (self && old != null)))
              throw new SqlErrorException(15151, "Cannot alter the login '" + name + "', because it does not exist or you do not have permission.");
            if (self && !_sysadmin && !_engine.CheckLogin(name, old))
              throw new SqlErrorException(15151, "Cannot alter the login '" + name + "', because it does not exist or you do not have permission.");
            // Only PASSWORD is acted on; other clauses such as DISABLE or NAME = are accepted and
            // have no effect, while SQL Server applies them.
            if (pw != null)
            {
              string salt = Engine.NewSalt();
              Engine.Run(_conn, "UPDATE __logins SET salt = $s, hash = $h WHERE name = $n", ("$n", name), ("$s", salt), ("$h", Engine.Hash(salt, pw)));
            }
            break;
          }
          case "DROP LOGIN":
          {
            if (!_sysadmin) throw NoPermission();
            if (Engine.Scalar(_conn, "SELECT 1 FROM __logins WHERE name = $n", ("$n", name)) == null)
              throw new SqlErrorException(15151, "Cannot drop the login '" + name + "', because it does not exist or you do not have permission.");
            // Only this session's own login is protected; SQL Server raises this error when any
            // session is logged in with the login, but other sessions are not looked at here.
            if (string.Equals(name, Login, StringComparison.OrdinalIgnoreCase))
              throw new SqlErrorException(15434, "Could not drop login '" + name + "' as the user is currently logged in.");
            Engine.Run(_conn, "DELETE FROM __logins WHERE name = $n", ("$n", name));
            break;
          }
          case "CREATE USER":
          {
            if (!Has("db_accessadmin")) throw NoPermission();
            if (PrincipalType(name) != null)
              throw new SqlErrorException(15023, "User, group, or role '" + name + "' already exists in the current database.");
            string login = name;
            int k = st.FindIndex(x => x.Is("LOGIN"));
            if (k > 0 && k + 1 < st.Count) login = st[k + 1].T;
            if (st.Any(x => x.Is("WITHOUT"))) login = null;
            if (login != null)
            {
              if (Engine.Scalar(_conn, "SELECT 1 FROM __logins WHERE name = $n", ("$n", login)) == null)
                throw new SqlErrorException(15007, "'" + login + "' is not a valid login or you do not have permission.");
              if (Engine.Scalar(_conn, "SELECT 1 FROM __principals WHERE type = 'S' AND login = $n", ("$n", login)) != null)
                throw new SqlErrorException(15063, "The login already has an account under a different user name.");
            }
            Engine.Run(_conn, "INSERT INTO __principals (principal_id, name, type, login) VALUES ($id, $n, 'S', $l)",
                       ("$id", NewPrincipalId()), ("$n", name), ("$l", login));
            break;
          }
          case "DROP USER":
          {
            if (!Has("db_accessadmin")) throw NoPermission();
            var id = Engine.Scalar(_conn, "SELECT principal_id FROM __principals WHERE name = $n AND type = 'S'", ("$n", name));
            if (id == null || Convert.ToInt64(id) < 5)
              throw new SqlErrorException(15151, "Cannot drop the user '" + name + "', because it does not exist or you do not have permission.");
            Engine.Run(_conn, "DELETE FROM __role_members WHERE member = $n; DELETE FROM __principals WHERE name = $n", ("$n", name));
            break;
          }
          case "CREATE ROLE":
          {
            if (!Has("db_securityadmin")) throw NoPermission();
            if (PrincipalType(name) != null)
              throw new SqlErrorException(15023, "User, group, or role '" + name + "' already exists in the current database.");
            Engine.Run(_conn, "INSERT INTO __principals (principal_id, name, type) VALUES ($id, $n, 'R')", ("$id", NewPrincipalId()), ("$n", name));
            break;
          }
          case "DROP ROLE":
          {
            if (!Has("db_securityadmin")) throw NoPermission();
            var id = Engine.Scalar(_conn, "SELECT principal_id FROM __principals WHERE name = $n AND type = 'R' AND is_fixed_role = 0", ("$n", name));
            if (id == null || Convert.ToInt64(id) == 0)
              throw new SqlErrorException(15151, "Cannot drop the role '" + name + "', because it does not exist or you do not have permission.");
            if (Engine.Scalar(_conn, "SELECT 1 FROM __role_members WHERE role = $n", ("$n", name)) != null)
              throw new SqlErrorException(15144, "The role has members. It must be empty before it can be dropped.");
            Engine.Run(_conn, "DELETE FROM __role_members WHERE member = $n; DELETE FROM __principals WHERE name = $n", ("$n", name));
            break;
          }
          case "ALTER ROLE":
          {
            // ALTER ROLE r ADD MEMBER u / DROP MEMBER u
            if (st.Count < 6 || !st[4].Is("MEMBER") || !st[3].IsAny("ADD", "DROP")) throw Syntax(st[Math.Min(3, st.Count - 1)]);
            RoleMember(name, st[5].T, st[3].Is("ADD"));
            break;
          }
          default: throw Syntax(st[1]);
        }
        return Done();
      });
      _engine.SecurityChanged();
      if (_tranCount > 0) _ddlInTransaction = true;
      return r;
    }

    void RoleMember(string role, string member, bool add)
    {
      if (!Has("db_securityadmin")) throw NoPermission();
      if (PrincipalType(role) != "R" || string.Equals(role, "public", StringComparison.OrdinalIgnoreCase))
        throw new SqlErrorException(15151, "Cannot alter the role '" + role + "', because it does not exist or you do not have permission.");
      if (PrincipalType(member) == null)
        throw new SqlErrorException(15151, "Cannot " + (add ? "add" : "drop") + " the principal '" + member + "', because it does not exist or you do not have permission.");
      if (add) Engine.Run(_conn, "INSERT OR IGNORE INTO __role_members (role, member) VALUES ($r, $m)", ("$r", role), ("$m", member));
      else Engine.Run(_conn, "DELETE FROM __role_members WHERE role = $r AND member = $m", ("$r", role), ("$m", member));
      _engine.SecurityChanged();
      if (_tranCount > 0) _ddlInTransaction = true;
    }

    // ---- system procedures ----------------------------------------------------------------------

    static readonly string[] SystemProcedures = { "sp_helpuser", "sp_addrolemember", "sp_droprolemember", "sp_executesql" };

    static bool IsSystemProcedure(string name) => SystemProcedures.Contains(name, StringComparer.OrdinalIgnoreCase);

    /// <summary>The argument named name (with '@'), or else the one at position pos.</summary>
    static object Arg(IList<SqlParam> args, string name, int pos)
    {
      foreach (var a in args)
        if (a.Name != null && string.Equals(a.Name.Trim(), name, StringComparison.OrdinalIgnoreCase)) return a.Value;
      int k = 0;
      foreach (var a in args)
        if (string.IsNullOrWhiteSpace(a.Name)) { if (k == pos) return a.Value; k++; }
      return null;
    }

    static string ArgText(IList<SqlParam> args, string name, int pos)
    {
      var v = Arg(args, name, pos);
      return v == null || v is DBNull ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
    }

    List<StatementResult> SystemProcedure(string name, IList<SqlParam> args, int nest)
    {
      switch (name.ToLowerInvariant())
      {
        case "sp_executesql":
        {
          // Only named arguments other than @stmt and @params are passed on, and the @params
          // definitions are never read, so their types and OUTPUT markers have no effect; SQL
          // Server declares the parameters from that list and rejects arguments it does not name.
          string stmt = ArgText(args, "@stmt", 0);
          if (stmt == null) throw new SqlErrorException(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
          var rest = args.Where(a => !string.IsNullOrWhiteSpace(a.Name) && !a.Name.Trim().Equals("@stmt", StringComparison.OrdinalIgnoreCase) &&
                                     !a.Name.Trim().Equals("@params", StringComparison.OrdinalIgnoreCase)).ToList();
          return ExecuteBatch(stmt, rest);
        }
        case "sp_addrolemember":
        case "sp_droprolemember":
        {
          if (_fmtOnly) return Nothing;
          string role = ArgText(args, "@rolename", 0), member = ArgText(args, "@membername", 1);
          if (role == null || member == null)
            throw new SqlErrorException(201, "Procedure or function '" + name + "' expects parameter '" + (role == null ? "@rolename" : "@membername") + "', which was not supplied.");
          Atomic(() => { RoleMember(role, member, name.Equals("sp_addrolemember", StringComparison.OrdinalIgnoreCase)); return 0; });
          return Done();
        }
        case "sp_helpuser":
          return HelpUser(ArgText(args, "@name_in_db", 0));
      }
      throw new SqlErrorException(2812, "Could not find stored procedure '" + name + "'.");
    }

    static ResultColumn Col(string name, ColumnType type, int len = -1) =>
      new ResultColumn { Name = name, Type = type, MaxLength = type == ColumnType.NVarChar || type == ColumnType.VarBinary ? len : 0 };

    List<StatementResult> HelpUser(string name)
    {
      var principals = new List<(string name, string type, string login, long id)>();
      using (var cmd = _conn.CreateCommand())
      {
        cmd.CommandText = "SELECT name, type, login, principal_id FROM __principals WHERE ($n IS NULL AND type = 'S') OR name = $n ORDER BY name";
        cmd.Parameters.AddWithValue("$n", (object)name ?? DBNull.Value);
        using (var r = cmd.ExecuteReader())
          while (r.Read()) principals.Add((r.GetString(0), r.GetString(1), r.IsDBNull(2) ? null : r.GetString(2), r.GetInt64(3)));
      }
      if (principals.Count == 0)
        throw new SqlErrorException(15198, "The name supplied (" + name + ") is not a user, role, or aliased login.");
      var res = new StatementResult { Rows = new List<object[]>() };
      if (name != null && principals[0].type == "R")
      {
        res.Columns = new List<ResultColumn> { Col("Role_name", ColumnType.NVarChar, 128), Col("Role_id", ColumnType.Int), Col("Users_in_role", ColumnType.NVarChar, 128), Col("Userid", ColumnType.Int) };
        var members = Strings("SELECT m.member FROM __role_members m WHERE m.role = $n ORDER BY m.member", principals[0].name);
        if (members.Count == 0) res.Rows.Add(new object[] { principals[0].name, (int)principals[0].id, DBNull.Value, DBNull.Value });
        foreach (var m in members)
        {
          var mid = Engine.Scalar(_conn, "SELECT principal_id FROM __principals WHERE name = $n", ("$n", m));
          res.Rows.Add(new object[] { principals[0].name, (int)principals[0].id, m, mid == null ? (object)DBNull.Value : (int)Convert.ToInt64(mid) });
        }
      }
      else
      {
        res.Columns = new List<ResultColumn>
        {
          Col("UserName", ColumnType.NVarChar, 128), Col("RoleName", ColumnType.NVarChar, 128), Col("LoginName", ColumnType.NVarChar, 128),
          Col("DefDBName", ColumnType.NVarChar, 128), Col("DefSchemaName", ColumnType.NVarChar, 128), Col("UserID", ColumnType.Int), Col("SID", ColumnType.VarBinary, 85)
        };
        foreach (var p in principals)
        {
          bool admin = p.login != null && Convert.ToInt64(Engine.Scalar(_conn, "SELECT count(*) FROM __logins WHERE name = $n AND is_sysadmin = 1", ("$n", p.login))) > 0;
          // The server's administrator holds every role of the database.
          var roles = admin
            ? Strings("SELECT name FROM __principals WHERE type = 'R' AND (is_fixed_role = 0 OR name = 'db_owner') AND name <> 'public' ORDER BY name", null)
            : Strings("SELECT role FROM __role_members WHERE member = $n ORDER BY role", p.name);
          if (roles.Count == 0) roles.Add("public");
          foreach (var role in roles)
            res.Rows.Add(new object[] { p.name, role, (object)p.login ?? DBNull.Value, Database, "dbo", (int)p.id, BitConverter.GetBytes(p.id) });
        }
      }
      res.RowCount = res.Rows.Count;
      return new List<StatementResult> { res };
    }

    List<string> Strings(string sql, string n)
    {
      var list = new List<string>();
      using (var cmd = _conn.CreateCommand())
      {
        cmd.CommandText = sql;
        if (n != null) cmd.Parameters.AddWithValue("$n", n);
        using (var r = cmd.ExecuteReader()) while (r.Read()) list.Add(r.GetString(0));
      }
      return list;
    }
  }
}
