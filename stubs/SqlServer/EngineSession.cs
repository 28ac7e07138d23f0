// Part of the stand-in for SQL Server, which can't be had here: one client connection's session. It
// runs the statements of a batch on the engine's shared SQLite connection, under the engine-wide lock
// (see Engine.cs for how sessions and transactions share it), and returns SQL Server's results.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
  public sealed partial class Session : IDisposable
  {
    readonly Engine _engine;
    /// <summary>The engine's shared connection; a session uses it only while its call holds the engine's lock.</summary>
    SqliteConnection _conn => _engine.Conn;
    int _tranCount;
    bool _fmtOnly, _browse;
    /// <summary>The open transaction changed the schema: commit or rollback makes the cached catalog stale.</summary>
    bool _ddlInTransaction;

    public string Login { get; }
    public string Database { get; }
    public bool InTransaction => _tranCount > 0;
    public bool BrowseMode => _browse;

    internal Session(Engine engine, string login, string database)
    {
      _engine = engine;
      Login = login;
      Database = database;
    }

    public void Dispose()
    {
      try { Reset(); } catch { }
    }

    public void Reset() => _engine.Serialized(this, () =>
    {
      if (_tranCount > 0) { _tranCount = 0; TryRun("ROLLBACK"); EndTransaction(); }
      _fmtOnly = false;
      _browse = false;
    });

    // ---- transactions --------------------------------------------------------------------------

    public void BeginTransaction() => _engine.Serialized(this, () =>
    {
      // Only one session at a time may have an open transaction here, so a second session's BEGIN
      // TRANSACTION waits until the first one ends. SQL Server lets the transactions of many
      // sessions run together and blocks only on conflicting locks.
      if (_tranCount == 0)
      {
        _engine.AcquireTransaction(this); // waits while another session's transaction is open
        try { RunSqlite("BEGIN IMMEDIATE"); }
        catch { _engine.ReleaseTransaction(this); throw; }
      }
      _tranCount++;
    });

    public void Commit() => _engine.Serialized(this, () =>
    {
      if (_tranCount == 0) throw new SqlErrorException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
      if (--_tranCount == 0)
      {
        try { RunSqlite("COMMIT"); }
        catch { TryRun("ROLLBACK"); throw; }
        finally { EndTransaction(); }
      }
    });

    public void Rollback() => _engine.Serialized(this, () =>
    {
      if (_tranCount == 0) throw new SqlErrorException(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
      _tranCount = 0;
      try { RunSqlite("ROLLBACK"); }
      finally { EndTransaction(); }
    });

    void EndTransaction()
    {
      if (_ddlInTransaction) { _engine.CatalogChanged(); _engine.SecurityChanged(); }
      _ddlInTransaction = false;
      _engine.ReleaseTransaction(this);
    }

    /// <summary>Called after a statement changed the schema or the security tables.</summary>
    internal void SchemaChanged()
    {
      _engine.CatalogChanged();
      // on the shared connection the change belongs to the open transaction, whoever made it
      var owner = _engine.TransactionOwner;
      if (owner != null) owner._ddlInTransaction = true;
    }

    void RunSqlite(string sql)
    {
      try { Engine.Run(_conn, sql); }
      catch (SqliteException ex) { throw Errors.Map(ex, null, null, null); }
    }

    void TryRun(string sql) { try { Engine.Run(_conn, sql); } catch (SqliteException) { } }

    /// <summary>Runs several SQLite steps as one statement: all or nothing.</summary>
    internal T Atomic<T>(Func<T> f)
    {
      Engine.Run(_conn, "SAVEPOINT __stmt");
      try
      {
        var r = f();
        Engine.Run(_conn, "RELEASE __stmt");
        return r;
      }
      catch
      {
        TryRun("ROLLBACK TO __stmt");
        TryRun("RELEASE __stmt");
        throw;
      }
    }

    /// <summary>After a failure SQLite may have ended the open transaction (whichever session owns it) itself.</summary>
    void SyncTransactionState()
    {
      var owner = _engine.TransactionOwner;
      if (owner != null && owner._tranCount > 0 && SQLitePCL.raw.sqlite3_get_autocommit(_conn.Handle) != 0) { owner._tranCount = 0; owner.EndTransaction(); }
    }

    // ---- batches -------------------------------------------------------------------------------

    public List<StatementResult> ExecuteBatch(string sql, IList<SqlParam> parameters) =>
      _engine.Serialized(this, () => RunBatch(sql, parameters));

    List<StatementResult> RunBatch(string sql, IList<SqlParam> parameters)
    {
      var ps = ParamDictionary(parameters);
      var results = new List<StatementResult>();
      var toks = Lexer.Lex(sql ?? "");
      foreach (var batch in Splitter.Batches(toks))
      {
        var stmts = Splitter.Statements(batch);
        for (int i = 0; i < stmts.Count; i++)
          results.AddRange(Execute(stmts[i], ps, 0, i == 0));
      }
      return results;
    }

    static Dictionary<string, object> ParamDictionary(IList<SqlParam> parameters)
    {
      var ps = new Dictionary<string, object>();
      if (parameters != null)
        foreach (var p in parameters)
          if (!string.IsNullOrWhiteSpace(p.Name))
          {
            string n = p.Name.Trim().ToLowerInvariant();
            if (!n.StartsWith("@")) n = "@" + n;
            ps[n] = p.Value ?? DBNull.Value;
          }
      return ps;
    }

    internal Catalog Cat => _engine.GetCatalog(_conn);

    /// <summary>Runs one statement. nest is the procedure nesting level (0 for the batch itself);
    /// first says it is the first statement of its batch (where a procedure may be called by name).</summary>
    List<StatementResult> Execute(List<Tok> st, Dictionary<string, object> ps, int nest, bool first)
    {
      try
      {
        return Dispatch(st, ps, nest, first);
      }
      catch (SqliteException ex)
      {
        SyncTransactionState();
        throw Errors.Map(ex, st, ps, this);
      }
      catch (SqlErrorException)
      {
        SyncTransactionState();
        throw;
      }
      catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException || ex is FormatException || ex is OverflowException || ex is InvalidCastException)
      {
        SyncTransactionState();
        // Any other .NET failure comes back as error 50000 carrying the .NET message, whereas SQL
        // Server raises an error number specific to the failure.
        throw new SqlErrorException(50000, ex.Message);
      }
    }

    static readonly List<StatementResult> Nothing = new List<StatementResult>();
    static List<StatementResult> Done() => new List<StatementResult> { new StatementResult() };

    List<StatementResult> Dispatch(List<Tok> st, Dictionary<string, object> ps, int nest, bool first)
    {
      var t0 = st[0];
      string w0 = t0.K == TK.Word ? t0.T.ToUpperInvariant() : "";
      string w1 = st.Count > 1 && st[1].K == TK.Word ? st[1].T.ToUpperInvariant() : "";
      switch (w0)
      {
        case "SET": return SetOption(st);
        case "SELECT": case "WITH": return Query(st, ps, nest);
        case "INSERT": case "UPDATE": case "DELETE": case "TRUNCATE": return Dml(st, ps, nest);
        case "CREATE": case "ALTER": case "DROP":
          if (_fmtOnly) return Nothing;
          return Ddl(st, w0, w1, nest);
        case "EXEC": case "EXECUTE":
          if (st.Count < 2) throw Syntax(t0);
          return CallProcedure(st, 1, ps, nest);
        case "BEGIN":
          if (w1 == "TRAN" || w1 == "TRANSACTION") { BeginTransaction(); return Done(); }
          return Nothing; // a BEGIN ... END block around statements
        case "END": return Nothing;
        case "COMMIT": Commit(); return Done();
        case "ROLLBACK": Rollback(); return Done();
        // PRINT sends no message here, and GRANT, DENY and REVOKE change no permissions; each only
        // reports a completed statement, while SQL Server carries them out.
        case "PRINT": case "GRANT": case "DENY": case "REVOKE": return Done();
        // USE never switches databases here: it succeeds only for the session's own database and
        // gives error 911 for any other name, whereas SQL Server changes the current database to
        // any existing one the login may use.
        case "USE":
          if (st.Count < 2 || !string.Equals(st[1].T, Database, StringComparison.OrdinalIgnoreCase))
            throw new SqlErrorException(911, "Database '" + (st.Count > 1 ? st[1].T : "") + "' does not exist. Make sure that the name is entered correctly.");
          return Done();
      }
      // A batch may start with a procedure's name and no EXEC, as in SQL Server.
      if (t0.IsName && first) return CallProcedure(st, 0, ps, nest);
      // SQL Server runs variables and control-of-flow statements; this server refuses them with
      // error 50000.
      if (w0 == "DECLARE" || w0 == "IF" || w0 == "WHILE" || w0 == "RETURN")
        throw new SqlErrorException(50000, w0 + " is not supported by this server.");
      throw Syntax(t0);
    }

    static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "FROM", "WHERE", "INSERT", "UPDATE", "DELETE", "AS", "ON", "SET", "VALUES", "TABLE", "VIEW", "IF", "WHILE", "DECLARE", "RETURN", "END", "BEGIN" };

    internal static SqlErrorException Syntax(Tok t) =>
      t.K == TK.Word && Reserved.Contains(t.T)
        ? new SqlErrorException(156, "Incorrect syntax near the keyword '" + t.T + "'.", 15)
        : new SqlErrorException(102, "Incorrect syntax near '" + t.Render() + "'.", 15);

    /// <summary>Reads a possibly qualified name (db.dbo.name, [dbo].[name]) at i; returns its last part.</summary>
    internal static string ObjectName(List<Tok> st, int i, out int next)
    {
      if (i >= st.Count || !st[i].IsName) throw i < st.Count ? Syntax(st[i]) : new SqlErrorException(102, "Incorrect syntax near the end of the statement.", 15);
      string name = st[i].T;
      next = i + 1;
      while (next + 1 < st.Count && st[next].K == TK.Dot)
      {
        if (st[next + 1].K == TK.Dot) { next++; continue; }
        if (!st[next + 1].IsName) break;
        name = st[next + 1].T;
        next += 2;
      }
      return name;
    }

    // ---- SET -----------------------------------------------------------------------------------

    List<StatementResult> SetOption(List<Tok> st)
    {
      if (st.Count < 2) throw new SqlErrorException(102, "Incorrect syntax near 'SET'.", 15);
      var opt = st[1];
      if (opt.K == TK.Param) throw new SqlErrorException(137, "Must declare the scalar variable \"" + opt.T + "\".", 15);
      if (opt.K != TK.Word || !Splitter.SetOptions.Contains(opt.T))
        throw new SqlErrorException(195, "'" + opt.T + "' is not a recognized SET option.", 15);
      bool on = st.Count > 2 && st[st.Count - 1].Is("ON");
      if (opt.Is("FMTONLY")) _fmtOnly = on;
      else if (opt.Is("NO_BROWSETABLE")) _browse = on;
      return Done();
    }

    // ---- SELECT --------------------------------------------------------------------------------

    List<StatementResult> Query(List<Tok> st, Dictionary<string, object> ps, int nest)
    {
      var cat = Cat;
      var tr = new Translator(cat, ps);
      string sql = tr.Translate(st);
      if (nest == 0) CheckRead(tr.Tables);
      bool isSelect = true;
      // a WITH ... INSERT/UPDATE/DELETE is a DML statement
      if (st[0].Is("WITH"))
      {
        int d = 0;
        foreach (var t in st)
        {
          if (t.K == TK.LParen) d++; else if (t.K == TK.RParen) d--;
          else if (d == 0 && t.Is("SELECT")) break;
          else if (d == 0 && t.IsAny("INSERT", "UPDATE", "DELETE")) { isSelect = false; break; }
        }
      }
      if (!isSelect) return RunDml(sql, tr, ps, nest, st);
      var items = Translator.SelectList(st);
      using (var cmd = Command(sql, tr, ps))
      using (var r = cmd.ExecuteReader())
      {
        if (r.FieldCount == 0) return new List<StatementResult> { new StatementResult { RowCount = r.RecordsAffected } };
        return new List<StatementResult> { ReadResult(r, cat, items, tr.Tables, _fmtOnly) };
      }
    }

    SqliteCommand Command(string sql, Translator tr, Dictionary<string, object> ps)
    {
      var cmd = _conn.CreateCommand();
      cmd.CommandText = sql;
      foreach (var name in tr.UsedParams)
        cmd.Parameters.Add(new SqliteParameter(name, ToSqlite(ps[name])));
      return cmd;
    }

    internal static object ToSqlite(object v)
    {
      switch (v)
      {
        case null: return DBNull.Value;
        case DBNull _: return DBNull.Value;
        case string s: return s;
        case bool b: return b ? 1L : 0L;
        case DateTime dt: return FormatDate(dt);
        case DateTimeOffset dto: return FormatDate(dto.DateTime);
        case Guid g: return g.ToString("D").ToUpperInvariant();
        // A decimal goes to SQLite as a double, so digits beyond double precision are lost, unlike
        // SQL Server's exact decimal type.
        case decimal m: return (double)m;
        case float f: return (double)f;
        case double d: return d;
        case byte[] bytes: return bytes;
        case char[] chars: return new string(chars);
        case TimeSpan ts: return ts.ToString();
        case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _:
          return Convert.ToInt64(v, CultureInfo.InvariantCulture);
        default: return Convert.ToString(v, CultureInfo.InvariantCulture);
      }
    }

    internal static string FormatDate(DateTime dt) => dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    sealed class ColumnPlan
    {
      public ResultColumn Column;
      public TypeInfo Type; // null: from the values
    }

    StatementResult ReadResult(SqliteDataReader r, Catalog cat, List<SelectItem> items, ICollection<string> tables, bool fmtOnly)
    {
      int n = r.FieldCount;
      var schema = r.GetSchemaTable();
      var plans = new ColumnPlan[n];
      int firstStar = items?.FindIndex(x => x.IsStar) ?? -1;
      int lastStar = items?.FindLastIndex(x => x.IsStar) ?? -1;
      for (int i = 0; i < n; i++)
      {
        var col = new ResultColumn { Name = r.GetName(i) };
        var plan = new ColumnPlan { Column = col };
        SelectItem item = null;
        if (items != null)
        {
          if (firstStar < 0) { if (i < items.Count) item = items[i]; }
          else if (i < firstStar) item = items[i];
          else if (n - i <= items.Count - 1 - lastStar) item = items[items.Count - (n - i)];
        }
        string bt = schema.Rows[i]["BaseTableName"] as string, bc = schema.Rows[i]["BaseColumnName"] as string;
        ColumnInfo ci = null;
        if (bt != null && bc != null && cat.Tables.TryGetValue(bt, out var ti)) ti.ByName.TryGetValue(bc, out ci);
        if (ci != null && (item == null || item.IsStar || item.IsPlainColumn || item.Hint == null))
        {
          plan.Type = ci.Type ?? TypeInfo.Of(ColumnType.NVarChar);
          col.Nullable = !ci.NotNull;
          col.IsIdentity = ci.Identity;
          if (!bt.StartsWith("__")) { col.BaseTable = bt; col.BaseColumn = bc; col.IsKey = ci.PkIndex > 0; }
        }
        else
        {
          if (item != null && !item.IsStar) plan.Type = item.Hint ?? Translator.InferType(item.Expr, cat, tables);
          if (plan.Type == null)
            foreach (var tn in tables)
              if (cat.Tables.TryGetValue(tn, out var vt) && vt.IsView && vt.ByName.TryGetValue(col.Name, out var vc) && vc.Type != null && vc.Decl == "")
              { plan.Type = vc.Type; break; }
          if (plan.Type == null)
          {
            string dtn = null;
            try { dtn = r.GetDataTypeName(i); } catch (Exception) { }
            if (dtn != null && !new[] { "INTEGER", "REAL", "TEXT", "BLOB", "" }.Contains(dtn.ToUpperInvariant())) plan.Type = TypeInfo.Parse(dtn);
          }
          if (item != null && !item.IsStar && item.Alias == null && !item.IsPlainColumn) col.Name = "";
        }
        plans[i] = plan;
      }
      var raw = new List<object[]>();
      while (r.Read())
      {
        var vals = new object[n];
        r.GetValues(vals);
        raw.Add(vals);
        if (fmtOnly) break;
      }
      for (int i = 0; i < n; i++)
      {
        var p = plans[i];
        if (p.Type == null) p.Type = InferType(raw, i);
        p.Column.Type = p.Type.Type;
        p.Column.MaxLength = p.Type.MaxLength;
        p.Column.Precision = p.Type.Precision;
        p.Column.Scale = p.Type.Scale;
      }
      var res = new StatementResult { Columns = plans.Select(p => p.Column).ToList(), Rows = new List<object[]>(), Browse = _browse };
      if (!fmtOnly)
      {
        foreach (var vals in raw)
        {
          for (int i = 0; i < n; i++) vals[i] = Values.Convert(vals[i], plans[i].Type, plans[i].Column.Name);
          res.Rows.Add(vals);
        }
      }
      res.RowCount = res.Rows.Count;
      return res;
    }

    static TypeInfo InferType(List<object[]> rows, int i)
    {
      TypeInfo t = null;
      foreach (var row in rows)
      {
        var v = row[i];
        if (v == null || v is DBNull) continue;
        if (v is long l)
        {
          if (t == null) t = TypeInfo.Of(ColumnType.Int);
          if (t.Type == ColumnType.Int && (l > int.MaxValue || l < int.MinValue)) t = TypeInfo.Of(ColumnType.BigInt);
        }
        else if (v is double) { if (t == null || t.Type == ColumnType.Int || t.Type == ColumnType.BigInt) t = TypeInfo.Of(ColumnType.Float); }
        else if (v is byte[]) return TypeInfo.Of(ColumnType.VarBinary);
        else return TypeInfo.Of(ColumnType.NVarChar);
      }
      return t ?? TypeInfo.Of(ColumnType.NVarChar);
    }

    // ---- INSERT, UPDATE, DELETE ----------------------------------------------------------------

    List<StatementResult> Dml(List<Tok> st, Dictionary<string, object> ps, int nest)
    {
      if (_fmtOnly) return Nothing;
      var s = st;
      // TRUNCATE TABLE runs as a DELETE of every row, so its result carries the number of rows
      // deleted, whereas SQL Server's TRUNCATE TABLE reports no row count.
      if (st[0].Is("TRUNCATE"))
      {
        if (st.Count < 3 || !st[1].Is("TABLE")) throw Syntax(st[0]);
        s = new List<Tok> { new Tok(TK.Word, "DELETE"), new Tok(TK.Word, "FROM") };
        s.AddRange(st.Skip(2));
      }
      else if (st[0].Is("DELETE") && st.Count > 1 && !st[1].Is("FROM"))
      {
        s = new List<Tok>(st);
        s.Insert(1, new Tok(TK.Word, "FROM"));
      }
      else if (st[0].Is("INSERT") && st.Count > 1 && !st[1].Is("INTO"))
      {
        s = new List<Tok>(st);
        s.Insert(1, new Tok(TK.Word, "INTO"));
      }
      var tr = new Translator(Cat, ps);
      string sql = tr.Translate(s);
      return RunDml(sql, tr, ps, nest, s);
    }

    List<StatementResult> RunDml(string sql, Translator tr, Dictionary<string, object> ps, int nest, List<Tok> st)
    {
      if (_fmtOnly) return Nothing;
      if (nest == 0) CheckWrite(st, tr.Tables);
      using (var cmd = Command(sql, tr, ps))
      {
        int n = cmd.ExecuteNonQuery();
        return new List<StatementResult> { new StatementResult { RowCount = n } };
      }
    }

    // ---- procedures ----------------------------------------------------------------------------

    public List<StatementResult> ExecuteProcedure(string name, IList<SqlParam> parameters) =>
      _engine.Serialized(this, () => RunProcedureCall(name, parameters));

    List<StatementResult> RunProcedureCall(string name, IList<SqlParam> parameters)
    {
      var toks = Lexer.Lex(name ?? "");
      string n = ObjectName(toks, 0, out _);
      try { return RunProcedure(n, parameters ?? new List<SqlParam>(), 0); }
      catch (SqliteException ex) { SyncTransactionState(); throw Errors.Map(ex, null, null, this); }
      catch (SqlErrorException) { SyncTransactionState(); throw; }
      catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException || ex is FormatException || ex is OverflowException || ex is InvalidCastException)
      { SyncTransactionState(); throw new SqlErrorException(50000, ex.Message); }
    }

    /// <summary>EXEC name args, or a batch that starts with a procedure's name.</summary>
    List<StatementResult> CallProcedure(List<Tok> st, int at, Dictionary<string, object> ps, int nest)
    {
      // SQL Server runs EXEC of a procedure named by a variable and EXEC of a string as dynamic
      // SQL; this server refuses both.
      if (st[at].K == TK.Param) throw new SqlErrorException(50000, "EXEC @variable is not supported by this server.");
      if (st[at].K == TK.LParen) throw new SqlErrorException(50000, "EXEC (string) is not supported by this server.");
      string name = ObjectName(st, at, out int i);
      var args = new List<SqlParam>();
      foreach (var a in Translator.SplitTopLevel(st, i, st.Count))
      {
        if (a.Count == 0) continue;
        var p = new SqlParam();
        var v = a;
        if (a.Count >= 3 && a[0].K == TK.Param && a[1].IsOp("=")) { p.Name = a[0].T; v = a.GetRange(2, a.Count - 2); }
        if (v.Count > 0 && v[v.Count - 1].IsAny("OUTPUT", "OUT")) { p.IsOutput = true; v = v.GetRange(0, v.Count - 1); }
        if (v.Count == 1 && v[0].Is("DEFAULT")) continue;
        p.Value = LiteralValue(v, ps);
        args.Add(p);
      }
      return RunProcedure(name, args, nest);
    }

    /// <summary>The value of a literal (or of a parameter of the calling batch).</summary>
    internal static object LiteralValue(List<Tok> v, Dictionary<string, object> ps)
    {
      if (v.Count == 1)
      {
        var t = v[0];
        switch (t.K)
        {
          case TK.Str: return t.T;
          case TK.Num: return ParseNumber(t.T);
          case TK.Bin: return HexBytes(t.T);
          case TK.Param:
            if (ps != null && ps.TryGetValue(t.T.ToLowerInvariant(), out var pv)) return pv;
            throw new SqlErrorException(137, "Must declare the scalar variable \"" + t.T + "\".", 15);
          case TK.Word:
            if (t.Is("NULL")) return DBNull.Value;
            return t.T; // EXEC p abc passes the word as a string, as SQL Server does
          case TK.Ident: return t.T;
        }
      }
      if (v.Count == 2 && v[0].IsOp("-") && v[1].K == TK.Num)
      {
        var num = ParseNumber(v[1].T);
        return num is long l ? (object)(-l) : -(decimal)num;
      }
      throw new SqlErrorException(102, "Incorrect syntax near '" + (v.Count > 0 ? v[0].T : "") + "'.", 15);
    }

    static object ParseNumber(string s)
    {
      if (long.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out var l)) return l;
      if (s.IndexOfAny(new[] { 'e', 'E' }) >= 0) return double.Parse(s, CultureInfo.InvariantCulture);
      return decimal.Parse(s, CultureInfo.InvariantCulture);
    }

    static byte[] HexBytes(string hex)
    {
      if (hex.Length % 2 == 1) hex = "0" + hex;
      var b = new byte[hex.Length / 2];
      for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
      return b;
    }

    List<StatementResult> RunProcedure(string name, IList<SqlParam> args, int nest)
    {
      if (nest >= 32) throw new SqlErrorException(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
      if (IsSystemProcedure(name)) return SystemProcedure(name, args, nest);
      if (!Cat.Modules.TryGetValue(name, out var mod) || mod.Type != "P")
        throw new SqlErrorException(2812, "Could not find stored procedure '" + name + "'.");
      if (_fmtOnly) return Nothing;
      var def = Lexer.Lex(mod.Definition);
      var declared = Translator.ModuleParams(def, out int asAt);
      var values = new Dictionary<string, object>();
      var given = new HashSet<string>();
      int pos = 0;
      foreach (var a in args)
      {
        Translator.ModuleParam p;
        if (string.IsNullOrWhiteSpace(a.Name))
        {
          if (pos >= declared.Count) throw new SqlErrorException(8144, "Procedure or function " + mod.Name + " has too many arguments specified.");
          p = declared[pos++];
        }
        else
        {
          string an = a.Name.Trim();
          if (!an.StartsWith("@")) an = "@" + an;
          p = declared.FirstOrDefault(x => string.Equals(x.Name, an, StringComparison.OrdinalIgnoreCase));
          if (p == null) throw new SqlErrorException(8145, an + " is not a parameter for procedure " + mod.Name + ".");
        }
        values[p.Name.ToLowerInvariant()] = a.Value ?? DBNull.Value;
        given.Add(p.Name.ToLowerInvariant());
      }
      foreach (var p in declared)
      {
        string key = p.Name.ToLowerInvariant();
        if (given.Contains(key)) continue;
        if (p.Default == null) throw new SqlErrorException(201, "Procedure or function '" + mod.Name + "' expects parameter '" + p.Name + "', which was not supplied.");
        values[key] = LiteralValue(p.Default, null);
      }
      var body = def.GetRange(asAt + 1, def.Count - asAt - 1);
      while (body.Count > 0 && body[body.Count - 1].K == TK.Semi) body.RemoveAt(body.Count - 1);
      if (body.Count > 0 && body[0].Is("BEGIN") && Splitter.BlockEnd(body, 0) == body.Count)
        body = body.GetRange(1, body.Count - 2);
      var results = new List<StatementResult>();
      foreach (var s in Splitter.Statements(body))
        results.AddRange(Execute(s, values, nest + 1, false));
      return results;
    }

    // ---- functions that SQLite lacks -------------------------------------------------------------

    /// <summary>Registers them on the engine's shared connection; those that depend on the session
    /// read the session whose call is running (Engine.Current).</summary>
    internal static void RegisterFunctions(Engine engine, SqliteConnection _conn)
    {
      _conn.CreateFunction("getdate", () => FormatDate(DateTime.Now));
      _conn.CreateFunction("sysdatetime", () => FormatDate(DateTime.Now));
      _conn.CreateFunction("getutcdate", () => FormatDate(DateTime.UtcNow));
      _conn.CreateFunction("sysutcdatetime", () => FormatDate(DateTime.UtcNow));
      _conn.CreateFunction("newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant());
      _conn.CreateFunction("suser_sname", () => engine.Current?.Login);
      _conn.CreateFunction("suser_name", () => engine.Current?.Login);
      _conn.CreateFunction("user_name", () => engine.Current?.UserName ?? "guest");
      _conn.CreateFunction("db_name", () => engine.Current?.Database ?? Engine.DefaultDatabase);
      _conn.CreateFunction("len", (object s) => IsNull(s) ? null : (object)(long)Text(s).TrimEnd(' ').Length);
      _conn.CreateFunction("left", (object s, object n) => IsNull(s) || IsNull(n) ? null : (object)Left(Text(s), System.Convert.ToInt32(n)));
      _conn.CreateFunction("right", (object s, object n) => IsNull(s) || IsNull(n) ? null : (object)Right(Text(s), System.Convert.ToInt32(n)));
      _conn.CreateFunction("charindex", (object f, object s) => IsNull(f) || IsNull(s) ? null : (object)(long)(Text(s).IndexOf(Text(f), StringComparison.OrdinalIgnoreCase) + 1));
      _conn.CreateFunction("charindex", (object f, object s, object start) =>
      {
        if (IsNull(f) || IsNull(s)) return null;
        int st = IsNull(start) ? 0 : Math.Max(0, System.Convert.ToInt32(start) - 1);
        string str = Text(s);
        return st > str.Length ? 0L : (object)(long)(str.IndexOf(Text(f), st, StringComparison.OrdinalIgnoreCase) + 1);
      });
    }

    static bool IsNull(object o) => o == null || o is DBNull;
    static string Text(object o) => o is string s ? s : System.Convert.ToString(o, CultureInfo.InvariantCulture);
    static string Left(string s, int n) => n <= 0 ? "" : n >= s.Length ? s : s.Substring(0, n);
    static string Right(string s, int n) => n <= 0 ? "" : n >= s.Length ? s : s.Substring(s.Length - n);
  }

  /// <summary>Turns SQLite's stored values into the .NET values of the declared SQL Server types.</summary>
  static class Values
  {
    public static object Convert(object v, TypeInfo t, string column)
    {
      if (v == null || v is DBNull) return DBNull.Value;
      try
      {
        switch (t.Type)
        {
          case ColumnType.NVarChar:
            if (v is string) return v;
            if (v is double d) return d.ToString("R", CultureInfo.InvariantCulture);
            if (v is byte[] b) return Encoding.UTF8.GetString(b);
            return System.Convert.ToString(v, CultureInfo.InvariantCulture);
          case ColumnType.Int: return System.Convert.ToInt32(Number(v));
          case ColumnType.BigInt: return System.Convert.ToInt64(Number(v));
          case ColumnType.SmallInt: return System.Convert.ToInt16(Number(v));
          case ColumnType.TinyInt: return System.Convert.ToByte(Number(v));
          case ColumnType.Bit:
            if (v is string s)
            {
              if (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase)) return true;
              if (s == "0" || string.Equals(s, "false", StringComparison.OrdinalIgnoreCase)) return false;
              throw new FormatException();
            }
            return System.Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
          case ColumnType.DateTime:
            if (v is string ds) return ParseDate(ds);
            return new DateTime(1900, 1, 1).AddDays(System.Convert.ToDouble(v, CultureInfo.InvariantCulture));
          case ColumnType.Float:
            if (v is string fs) return double.Parse(fs, NumberStyles.Float, CultureInfo.InvariantCulture);
            return System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
          case ColumnType.Decimal:
            decimal m = v is string ms ? decimal.Parse(ms, NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            return Math.Round(m, t.Scale, MidpointRounding.AwayFromZero);
          case ColumnType.VarBinary:
            if (v is byte[]) return v;
            if (v is string bs) return Encoding.UTF8.GetBytes(bs);
            return BitConverter.GetBytes(System.Convert.ToInt64(v));
          case ColumnType.UniqueIdentifier:
            if (v is byte[] g && g.Length == 16) return new Guid(g);
            return Guid.Parse(System.Convert.ToString(v, CultureInfo.InvariantCulture));
        }
      }
      catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
      {
        if (t.Type == ColumnType.DateTime)
          throw new SqlErrorException(241, "Conversion failed when converting date and/or time from character string.");
        throw new SqlErrorException(245, "Conversion failed when converting the value '" + System.Convert.ToString(v, CultureInfo.InvariantCulture) +
                                         "' of column '" + column + "' to data type " + t.Type.ToString().ToLowerInvariant() + ".");
      }
      return v;
    }

    static object Number(object v)
    {
      if (v is string s)
      {
        if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
        return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
      }
      if (v is double d) return Math.Truncate(d);
      return v;
    }

    static readonly string[] DateFormats =
    {
      "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss.FFFFFFF",
      "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss.FFFFFFFK"
    };

    public static DateTime ParseDate(string s)
    {
      s = s.Trim();
      if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)) return dt;
      return DateTime.Parse(s, CultureInfo.InvariantCulture);
    }
  }
}
