// Part of the stand-in for SQL Server, which can't be had here: CREATE, ALTER and DROP of tables,
// views, indexes, procedures and functions, kept in the SQLite file with their T-SQL types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
  public sealed partial class Session
  {
    List<StatementResult> Ddl(List<Tok> st, string verb, string what, int nest)
    {
      int at = 1;
      if (verb == "CREATE" && what == "OR" && st.Count > 3 && st[2].Is("ALTER")) { what = st[3].T.ToUpperInvariant(); at = 3; verb = "CREATE OR ALTER"; }
      if (verb == "CREATE" && (what == "UNIQUE" || what == "CLUSTERED" || what == "NONCLUSTERED")) what = "INDEX";
      switch (what)
      {
        case "LOGIN": return SecurityDdl(st, verb, what);
        case "USER": case "ROLE": return SecurityDdl(st, verb, what);
      }
      if (nest == 0) CheckDdl(verb + " " + what);
      List<StatementResult> r;
      switch (verb + " " + what)
      {
        case "CREATE TABLE": r = Atomic(() => CreateTable(st)); break;
        case "CREATE VIEW": r = CreateView(st, false); break;
        case "ALTER VIEW": case "CREATE OR ALTER VIEW": r = Atomic(() => CreateView(st, true)); break;
        case "CREATE INDEX": r = CreateIndex(st); break;
        case "CREATE PROCEDURE": case "CREATE PROC": case "CREATE FUNCTION":
          r = CreateModule(st, at, what, false); break;
        case "ALTER PROCEDURE": case "ALTER PROC": case "ALTER FUNCTION":
        case "CREATE OR ALTER PROCEDURE": case "CREATE OR ALTER PROC": case "CREATE OR ALTER FUNCTION":
          r = CreateModule(st, at, what, true); break;
        case "ALTER TABLE": r = Atomic(() => AlterTable(st)); break;
        case "DROP TABLE": case "DROP VIEW": case "DROP PROCEDURE": case "DROP PROC": case "DROP FUNCTION": case "DROP INDEX":
          r = Atomic(() => Drop(st, what)); break;
        default: throw Syntax(st.Count > 1 ? st[1] : st[0]);
      }
      SchemaChanged();
      return r;
    }

    // ---- CREATE TABLE --------------------------------------------------------------------------

    sealed class ColumnDef
    {
      public string Name, Decl;
      public TypeInfo Type;
      public bool NotNull, Identity, Pk, Unique;
      public long Seed = 1, Increment = 1;
      public string PkName, UniqueName;
      public List<string> Extra = new List<string>(); // DEFAULT, REFERENCES, CHECK in SQLite's form
    }

    static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    List<StatementResult> CreateTable(List<Tok> st)
    {
      string table = ObjectName(st, 2, out int i);
      // SQL Server creates # temporary tables, but this stub refuses them with error 50000.
      if (table.StartsWith("#")) throw new SqlErrorException(50000, "Temporary tables are not supported by this server.");
      if (Cat.ObjectExists(table)) throw new SqlErrorException(2714, "There is already an object named '" + table + "' in the database.");
      if (i >= st.Count || st[i].K != TK.LParen) throw Syntax(i < st.Count ? st[i] : st[st.Count - 1]);
      int close = Lexer.MatchParen(st, i);
      var cols = new List<ColumnDef>();
      var constraints = new List<string>();
      List<string> pkCols = null; string pkName = null;
      foreach (var def in Translator.SplitTopLevel(st, i + 1, close))
      {
        if (def.Count == 0) throw Syntax(st[close]);
        if (def[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK"))
        {
          string name = null; int k = 0;
          if (def[0].Is("CONSTRAINT")) { name = def[1].T; k = 2; }
          if (def[k].Is("PRIMARY"))
          {
            if (pkCols != null) throw new SqlErrorException(8110, "Cannot add multiple PRIMARY KEY constraints to table '" + table + "'.");
            pkCols = ColumnList(def, k + 2, out _); pkName = name;
          }
          else constraints.Add(TableConstraint(def, k, name));
          continue;
        }
        var c = ColumnDefinition(def, table);
        if (c.Pk)
        {
          if (pkCols != null) throw new SqlErrorException(8110, "Cannot add multiple PRIMARY KEY constraints to table '" + table + "'.");
          pkCols = new List<string> { c.Name }; pkName = c.PkName;
        }
        cols.Add(c);
      }
      var sb = new StringBuilder("CREATE TABLE " + Q(table) + " (");
      var triggers = new List<string>();
      bool first = true;
      foreach (var c in cols)
      {
        if (!first) sb.Append(", ");
        first = false;
        bool pk = pkCols != null && pkCols.Any(x => string.Equals(x, c.Name, StringComparison.OrdinalIgnoreCase));
        bool rowidKey = c.Identity && pk && pkCols.Count == 1;
        sb.Append(ColumnSql(c, table, pk, rowidKey));
        if (rowidKey) pkCols = null;
        else if (c.Identity) triggers.Add(IdentityTrigger(table, c));
      }
      if (pkCols != null)
        sb.Append(", CONSTRAINT " + Q(pkName ?? "PK__" + table) + " PRIMARY KEY (" + string.Join(", ", pkCols.Select(Q)) + ")");
      foreach (var c in constraints) sb.Append(", ").Append(c);
      sb.Append(')');
      Engine.Run(_conn, sb.ToString());
      foreach (var t in triggers) Engine.Run(_conn, t);
      return Done();
    }

    /// <summary>The SQLite text of a column, keeping the T-SQL type as its declared type.</summary>
    static string ColumnSql(ColumnDef c, string table, bool pk, bool rowidKey)
    {
      var sb = new StringBuilder(Q(c.Name));
      // Under AUTOINCREMENT, a one-column IDENTITY key starts at 1 and steps by 1 whatever seed
      // and increment were given, unlike SQL Server, which honours IDENTITY(seed, increment).
      if (rowidKey) sb.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
      else
      {
        sb.Append(' ').Append(c.Decl);
        if ((c.NotNull || pk) && !c.Identity) sb.Append(" NOT NULL");
      }
      // String and uniqueidentifier columns always compare case-insensitively here, and a column's
      // own COLLATE clause is skipped, whereas SQL Server uses the named collation or the
      // database's.
      if (c.Type.IsString || c.Type.Type == ColumnType.UniqueIdentifier) sb.Append(" COLLATE NOCASE");
      if (c.Type.IsString && c.Type.MaxLength > 0)
        sb.Append(" CONSTRAINT " + Q("__len_" + c.Name) + " CHECK (length(" + Q(c.Name) + ") <= " + c.Type.MaxLength + ")");
      if (c.Unique) sb.Append(c.UniqueName != null ? " CONSTRAINT " + Q(c.UniqueName) + " UNIQUE" : " UNIQUE");
      foreach (var e in c.Extra) sb.Append(' ').Append(e);
      return sb.ToString();
    }

    /// <summary>
    /// Each new value is the current maximum plus the increment, so deleting the highest rows lets
    /// their values come back; SQL Server's identity keeps advancing instead.
    /// </summary>
    static string IdentityTrigger(string table, ColumnDef c) =>
      "CREATE TRIGGER " + Q("__identity_" + table + "_" + c.Name) + " AFTER INSERT ON " + Q(table) + " FOR EACH ROW WHEN NEW." + Q(c.Name) +
      " IS NULL BEGIN UPDATE " + Q(table) + " SET " + Q(c.Name) + " = (SELECT ifnull(max(" + Q(c.Name) + "), " + (c.Seed - c.Increment) + ") + " + c.Increment +
      " FROM " + Q(table) + ") WHERE rowid = NEW.rowid; END";

    static List<string> ColumnList(List<Tok> def, int open, out int after)
    {
      int k = open;
      while (k < def.Count && def[k].IsAny("CLUSTERED", "NONCLUSTERED")) k++;
      if (k >= def.Count || def[k].K != TK.LParen) throw Syntax(k < def.Count ? def[k] : def[def.Count - 1]);
      int close = Lexer.MatchParen(def, k);
      after = close + 1;
      return Translator.SplitTopLevel(def, k + 1, close).Select(x =>
      {
        if (x.Count == 0 || !x[0].IsName) throw Syntax(def[k]);
        return x[0].T;
      }).ToList();
    }

    string TableConstraint(List<Tok> def, int k, string name)
    {
      string prefix = name != null ? "CONSTRAINT " + Q(name) + " " : "";
      if (def[k].Is("UNIQUE")) return prefix + "UNIQUE (" + string.Join(", ", ColumnList(def, k + 1, out _).Select(Q)) + ")";
      if (def[k].Is("FOREIGN"))
      {
        var cols = ColumnList(def, k + 2, out int after);
        return prefix + "FOREIGN KEY (" + string.Join(", ", cols.Select(Q)) + ") " + References(def, after, out _);
      }
      if (def[k].Is("CHECK"))
      {
        int close = Lexer.MatchParen(def, k + 1);
        return prefix + "CHECK " + Expression(def.GetRange(k + 1, close - k));
      }
      throw Syntax(def[k]);
    }

    /// <summary>REFERENCES t [(c)] [ON DELETE ...] [ON UPDATE ...] in SQLite's form.</summary>
    string References(List<Tok> def, int k, out int after)
    {
      if (k >= def.Count || !def[k].Is("REFERENCES")) throw Syntax(k < def.Count ? def[k] : def[def.Count - 1]);
      string table = ObjectName(def, k + 1, out int j);
      var sb = new StringBuilder("REFERENCES " + Q(table));
      if (j < def.Count && def[j].K == TK.LParen) { sb.Append(" (" + string.Join(", ", ColumnList(def, j, out j).Select(Q)) + ")"); }
      while (j + 2 < def.Count && def[j].Is("ON") && def[j + 1].IsAny("DELETE", "UPDATE"))
      {
        sb.Append(" ON " + def[j + 1].T.ToUpperInvariant());
        j += 2;
        if (def[j].Is("CASCADE")) { sb.Append(" CASCADE"); j++; }
        else if (def[j].Is("NO") && j + 1 < def.Count && def[j + 1].Is("ACTION")) { sb.Append(" NO ACTION"); j += 2; }
        else if (def[j].Is("SET") && j + 1 < def.Count && def[j + 1].IsAny("NULL", "DEFAULT")) { sb.Append(" SET " + def[j + 1].T.ToUpperInvariant()); j += 2; }
        else throw Syntax(def[j]);
      }
      if (j + 2 < def.Count && def[j].Is("NOT") && def[j + 1].Is("FOR") && def[j + 2].Is("REPLICATION")) j += 3;
      after = j;
      return sb.ToString();
    }

    /// <summary>An expression of a DEFAULT or CHECK, in SQLite's form.</summary>
    string Expression(List<Tok> e)
    {
      var tr = new Translator(Cat, new Dictionary<string, object>());
      return tr.Translate(e);
    }

    ColumnDef ColumnDefinition(List<Tok> def, string table)
    {
      var c = new ColumnDef();
      if (!def[0].IsName) throw Syntax(def[0]);
      c.Name = def[0].T;
      int k = 1;
      if (k >= def.Count || !def[k].IsName) throw Syntax(k < def.Count ? def[k] : def[0]);
      // SQL Server allows computed columns (name AS expression), but this stub rejects them.
      if (def[k].Is("AS")) throw new SqlErrorException(50000, "Computed columns are not supported by this server.");
      int typeStart = k;
      k++;
      if (k < def.Count && def[k].K == TK.Dot) { typeStart = k + 1; k += 2; } // sys.nvarchar
      if (k < def.Count && def[k].K == TK.LParen) k = Lexer.MatchParen(def, k) + 1;
      string typeText = Translator.TypeText(def.GetRange(typeStart, k - typeStart));
      c.Type = TypeInfo.Parse(typeText);
      if (c.Type == null) throw new SqlErrorException(2715, "Column, parameter, or variable #" + 1 + ": Cannot find data type " + def[typeStart].T + ".");
      c.Decl = typeText.Replace("(max)", "(-1)");
      string pendingName = null;
      while (k < def.Count)
      {
        var t = def[k];
        if (t.Is("IDENTITY"))
        {
          c.Identity = true; k++;
          if (k < def.Count && def[k].K == TK.LParen)
          {
            int close = Lexer.MatchParen(def, k);
            var a = Translator.SplitTopLevel(def, k + 1, close);
            if (a.Count == 2) { c.Seed = Convert.ToInt64(LiteralValue(a[0], null)); c.Increment = Convert.ToInt64(LiteralValue(a[1], null)); }
            k = close + 1;
          }
          c.Decl += " identity(" + c.Seed + "," + c.Increment + ")";
        }
        else if (t.Is("NOT") && k + 1 < def.Count && def[k + 1].Is("NULL")) { c.NotNull = true; k += 2; }
        else if (t.Is("NOT") && k + 2 < def.Count && def[k + 1].Is("FOR") && def[k + 2].Is("REPLICATION")) k += 3;
        else if (t.Is("NULL")) k++;
        else if (t.Is("CONSTRAINT") && k + 1 < def.Count) { pendingName = def[k + 1].T; k += 2; }
        else if (t.Is("PRIMARY") && k + 1 < def.Count && def[k + 1].Is("KEY"))
        {
          c.Pk = true; c.PkName = pendingName; pendingName = null; k += 2;
          while (k < def.Count && def[k].IsAny("CLUSTERED", "NONCLUSTERED", "ASC", "DESC")) k++;
        }
        else if (t.Is("UNIQUE"))
        {
          c.Unique = true; c.UniqueName = pendingName; pendingName = null; k++;
          while (k < def.Count && def[k].IsAny("CLUSTERED", "NONCLUSTERED")) k++;
        }
        else if (t.Is("DEFAULT"))
        {
          int e = DefaultEnd(def, k + 1);
          c.Extra.Add("DEFAULT (" + Expression(def.GetRange(k + 1, e - k - 1)) + ")");
          pendingName = null; k = e;
        }
        else if (t.Is("REFERENCES") || (t.Is("FOREIGN") && k + 2 < def.Count && def[k + 1].Is("KEY")))
        {
          if (t.Is("FOREIGN")) k += 2;
          c.Extra.Add((pendingName != null ? "CONSTRAINT " + Q(pendingName) + " " : "") + References(def, k, out k));
          pendingName = null;
        }
        else if (t.Is("CHECK") && k + 1 < def.Count && def[k + 1].K == TK.LParen)
        {
          int close = Lexer.MatchParen(def, k + 1);
          c.Extra.Add((pendingName != null ? "CONSTRAINT " + Q(pendingName) + " " : "") + "CHECK " + Expression(def.GetRange(k + 1, close - k)));
          pendingName = null; k = close + 1;
        }
        else if (t.Is("COLLATE") && k + 1 < def.Count) k += 2;
        else if (t.IsAny("ROWGUIDCOL", "SPARSE")) k++;
        else throw Syntax(t);
      }
      return c;
    }

    /// <summary>The end of a DEFAULT value: a parenthesised expression, a literal, a signed number,
    /// NULL or a function call.</summary>
    static int DefaultEnd(List<Tok> def, int k)
    {
      if (k >= def.Count) throw Syntax(def[def.Count - 1]);
      var t = def[k];
      if (t.K == TK.LParen) return Lexer.MatchParen(def, k) + 1;
      if ((t.IsOp("-") || t.IsOp("+")) && k + 1 < def.Count) return k + 2;
      if (t.K == TK.Word && k + 1 < def.Count && def[k + 1].K == TK.LParen) return Lexer.MatchParen(def, k + 1) + 1;
      return k + 1;
    }

    // ---- CREATE VIEW, INDEX, PROCEDURE, FUNCTION -------------------------------------------------

    List<StatementResult> CreateView(List<Tok> st, bool replace)
    {
      int at = st[1].Is("OR") ? 4 : 2;
      string view = ObjectName(st, at, out int i);
      string cols = "";
      if (i < st.Count && st[i].K == TK.LParen)
      {
        cols = " (" + string.Join(", ", ColumnList(st, i, out i).Select(Q)) + ")";
      }
      while (i < st.Count && !st[i].Is("AS")) i++; // WITH SCHEMABINDING and the like
      if (i + 1 >= st.Count) throw Syntax(st[st.Count - 1]);
      var body = st.GetRange(i + 1, st.Count - i - 1);
      var cat = Cat;
      if (cat.Tables.TryGetValue(view, out var existing))
      {
        if (!replace || !existing.IsView) throw new SqlErrorException(2714, "There is already an object named '" + view + "' in the database.");
        Engine.Run(_conn, "DROP VIEW " + Q(view));
      }
      else if (replace && st[0].Is("ALTER")) throw new SqlErrorException(208, "Invalid object name '" + view + "'.");
      else if (cat.Modules.ContainsKey(view)) throw new SqlErrorException(2714, "There is already an object named '" + view + "' in the database.");
      var tr = new Translator(cat, new Dictionary<string, object>());
      string sql = tr.Translate(body);
      Engine.Run(_conn, "CREATE VIEW " + Q(view) + cols + " AS " + sql);
      // a view that does not compile fails here, as CREATE VIEW does in SQL Server
      try { Engine.Run(_conn, "SELECT * FROM " + Q(view) + " LIMIT 0"); }
      catch (SqliteException) { TryRun("DROP VIEW " + Q(view)); throw; }
      return Done();
    }

    List<StatementResult> CreateIndex(List<Tok> st)
    {
      int k = 1;
      bool unique = false;
      while (k < st.Count && !st[k].Is("INDEX")) { if (st[k].Is("UNIQUE")) unique = true; k++; }
      if (k + 3 >= st.Count) throw Syntax(st[st.Count - 1]);
      string name = st[k + 1].T;
      if (!st[k + 2].Is("ON")) throw Syntax(st[k + 2]);
      string table = ObjectName(st, k + 3, out int i);
      if (i >= st.Count || st[i].K != TK.LParen) throw Syntax(st[Math.Min(i, st.Count - 1)]);
      int close = Lexer.MatchParen(st, i);
      // Only each key column's name and DESC are kept; CLUSTERED, INCLUDE, a filtering WHERE and
      // WITH options have no effect, unlike in SQL Server.
      var cols = Translator.SplitTopLevel(st, i + 1, close).Select(x => Q(x[0].T) + (x.Count > 1 && x[1].Is("DESC") ? " DESC" : ""));
      if (!Cat.Tables.ContainsKey(table)) throw new SqlErrorException(1088, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
      Engine.Run(_conn, "CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + Q(name) + " ON " + Q(table) + " (" + string.Join(", ", cols) + ")");
      return Done();
    }

    List<StatementResult> CreateModule(List<Tok> st, int at, string what, bool replace)
    {
      string name = ObjectName(st, at + 1, out _);
      string type = what == "FUNCTION" ? "IF" : "P";
      var cat = Cat;
      bool exists = cat.Modules.TryGetValue(name, out var old);
      if (exists && (!replace || old.Type != type) || (!exists && cat.Tables.ContainsKey(name)))
        throw new SqlErrorException(2714, "There is already an object named '" + name + "' in the database.");
      if (!exists && st[0].Is("ALTER"))
        throw new SqlErrorException(208, "Invalid object name '" + name + "'.");
      var def = new List<Tok>(st);
      if (at != 1) def.RemoveRange(1, at - 1); // CREATE OR ALTER -> CREATE
      def[0] = new Tok(TK.Word, "CREATE", false);
      Translator.ModuleParams(def, out int asAt); // checks the header
      if (type == "IF")
      {
        int r = asAt + 1;
        bool inline = false;
        for (int k = 0; k < asAt; k++) if (def[k].Is("RETURNS") && k + 1 < def.Count && def[k + 1].Is("TABLE")) inline = true;
        if (!inline || (r < def.Count && def[r].Is("BEGIN")))
          throw new SqlErrorException(50000, "Only inline table-valued functions (RETURNS TABLE AS RETURN select) are supported by this server.");
      }
      string text = Lexer.Render(def);
      if (exists) Engine.Run(_conn, "UPDATE __modules SET definition = $d WHERE name = $n", ("$n", name), ("$d", text));
      else Engine.Run(_conn, "INSERT INTO __modules (name, type, definition) VALUES ($n, $t, $d)", ("$n", name), ("$t", type), ("$d", text));
      return Done();
    }

    // ---- ALTER TABLE ---------------------------------------------------------------------------

    List<StatementResult> AlterTable(List<Tok> st)
    {
      string table = ObjectName(st, 2, out int i);
      var cat = Cat;
      if (!cat.Tables.TryGetValue(table, out var ti) || ti.IsView)
        throw new SqlErrorException(4902, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
      if (i >= st.Count) throw Syntax(st[st.Count - 1]);
      if (st[i].Is("ADD"))
      {
        foreach (var def in Translator.SplitTopLevel(st, i + 1, st.Count))
        {
          if (def.Count == 0) throw Syntax(st[st.Count - 1]);
          if (def[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "DEFAULT"))
            throw new SqlErrorException(50000, "ALTER TABLE ADD CONSTRAINT is not supported by this server.");
          var c = ColumnDefinition(def, table);
          if (ti.ByName.ContainsKey(c.Name))
            throw new SqlErrorException(2705, "Column names in each table must be unique. Column name '" + c.Name + "' in table '" + table + "' is specified more than once.");
          if (c.Pk || c.Unique || c.Identity)
            throw new SqlErrorException(50000, "ALTER TABLE ADD of a key, unique or identity column is not supported by this server.");
          AddColumn(table, c);
        }
        return Done();
      }
      if (st[i].Is("DROP"))
      {
        i++;
        if (i < st.Count && st[i].Is("CONSTRAINT")) throw new SqlErrorException(50000, "ALTER TABLE DROP CONSTRAINT is not supported by this server.");
        if (i < st.Count && st[i].Is("COLUMN")) i++;
        foreach (var part in Translator.SplitTopLevel(st, i, st.Count))
        {
          if (part.Count == 0 || !part[0].IsName) throw Syntax(st[st.Count - 1]);
          int k = 0;
          if (part[0].Is("COLUMN")) k = 1;
          string col = part[k].T;
          if (!ti.ByName.TryGetValue(col, out var ci))
            throw new SqlErrorException(4924, "ALTER TABLE DROP COLUMN failed because column '" + col + "' does not exist in table '" + table + "'.");
          if (ci.PkIndex > 0)
            throw new SqlErrorException(5074, "The object '" + ti.PkName + "' is dependent on column '" + col + "'.");
          if (ci.Identity) TryRun("DROP TRIGGER IF EXISTS " + Q("__identity_" + table + "_" + ci.Name));
          // Views that name the column stay and fail when used, as in SQL Server (SQLite's legacy
          // mode skips its check of the views).
          Engine.Run(_conn, "PRAGMA legacy_alter_table = ON");
          try { Engine.Run(_conn, "ALTER TABLE " + Q(table) + " DROP COLUMN " + Q(ci.Name)); }
          finally { Engine.Run(_conn, "PRAGMA legacy_alter_table = OFF"); }
        }
        return Done();
      }
      throw new SqlErrorException(50000, "Only ALTER TABLE ... ADD and ALTER TABLE ... DROP COLUMN are supported by this server.");
    }

    void AddColumn(string table, ColumnDef c)
    {
      string def = c.Extra.FirstOrDefault(x => x.StartsWith("DEFAULT ("));
      string literal = def == null ? null : ConstantDefault(def.Substring(8));
      if (def == null || literal != null)
      {
        if (literal != null) c.Extra[c.Extra.IndexOf(def)] = "DEFAULT " + literal;
        if (c.NotNull && literal == null)
        {
          // SQL Server fails too unless the table is empty
          if (Convert.ToInt64(Engine.Scalar(_conn, "SELECT count(*) FROM " + Q(table))) > 0)
            throw new SqlErrorException(4901, "ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '" + c.Name + "' cannot be added to non-empty table '" + table + "' because it does not satisfy these conditions.");
          c.NotNull = false; // SQLite cannot add it; the rows are none
        }
        Engine.Run(_conn, "ALTER TABLE " + Q(table) + " ADD COLUMN " + ColumnSql(c, table, false, false));
        return;
      }
      // A default SQLite cannot take in ALTER TABLE (a function call): add the column plainly, give
      // the rows their values, then write the DEFAULT into the stored definition.
      bool notNull = c.NotNull;
      c.NotNull = false;
      c.Extra.Remove(def);
      string plain = ColumnSql(c, table, false, false);
      Engine.Run(_conn, "ALTER TABLE " + Q(table) + " ADD COLUMN " + plain);
      if (notNull) Engine.Run(_conn, "UPDATE " + Q(table) + " SET " + Q(c.Name) + " = " + def.Substring(8));
      c.NotNull = notNull;
      c.Extra.Add(def);
      string full = ColumnSql(c, table, false, false);
      string sql = (string)Engine.Scalar(_conn, "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = $n", ("$n", table));
      int at = sql.LastIndexOf(plain, StringComparison.Ordinal);
      if (at < 0) throw new SqlErrorException(50000, "ALTER TABLE ADD could not record the default of column '" + c.Name + "'.");
      sql = sql.Substring(0, at) + full + sql.Substring(at + plain.Length);
      long version = Convert.ToInt64(Engine.Scalar(_conn, "PRAGMA schema_version"));
      Engine.Run(_conn, "PRAGMA writable_schema = ON");
      try
      {
        Engine.Run(_conn, "UPDATE sqlite_master SET sql = $s WHERE type = 'table' AND name = $n", ("$s", sql), ("$n", table));
        Engine.Run(_conn, "PRAGMA schema_version = " + (version + 1));
      }
      finally { Engine.Run(_conn, "PRAGMA writable_schema = OFF"); }
    }

    /// <summary>The literal inside a default such as "((0))" or "('x')", or null if it is not one.</summary>
    static string ConstantDefault(string expr)
    {
      var t = Lexer.Lex(expr);
      int a = 0, b = t.Count;
      while (b - a >= 2 && t[a].K == TK.LParen && Lexer.MatchParen(t, a) == b - 1) { a++; b--; }
      if (b - a == 1 && (t[a].K == TK.Str || t[a].K == TK.Num || t[a].Is("NULL"))) return t[a].Render();
      if (b - a == 2 && t[a].IsOp("-") && t[a + 1].K == TK.Num) return "-" + t[a + 1].T;
      return null;
    }

    // ---- DROP ----------------------------------------------------------------------------------

    List<StatementResult> Drop(List<Tok> st, string what)
    {
      int i = 2;
      bool ifExists = false;
      if (i + 1 < st.Count && st[i].Is("IF") && st[i + 1].Is("EXISTS")) { ifExists = true; i += 2; }
      var cat = Cat;
      foreach (var part in Translator.SplitTopLevel(st, i, st.Count))
      {
        string name = ObjectName(part, 0, out int next);
        string kind = what == "PROC" ? "PROCEDURE" : what;
        if (what == "INDEX")
        {
          // DROP INDEX name ON table, or DROP INDEX table.name
          if (next < part.Count && part[next].Is("ON")) { }
          // The index is found by its name alone across the whole database and the ON table is not
          // checked, while SQL Server index names need only be unique within their table.
          bool found = Convert.ToInt64(Engine.Scalar(_conn, "SELECT count(*) FROM sqlite_master WHERE type = 'index' AND name = $n", ("$n", name))) > 0;
          if (!found) { if (ifExists) continue; throw new SqlErrorException(3701, "Cannot drop the index '" + name + "', because it does not exist or you do not have permission."); }
          Engine.Run(_conn, "DROP INDEX " + Q(name));
          continue;
        }
        bool ok;
        if (what == "TABLE" || what == "VIEW")
          ok = cat.Tables.TryGetValue(name, out var ti) && ti.IsView == (what == "VIEW") && !name.StartsWith("__");
        else
          ok = cat.Modules.TryGetValue(name, out var m) && m.Type == (what == "FUNCTION" ? "IF" : "P");
        if (!ok)
        {
          if (ifExists) continue;
          throw new SqlErrorException(3701, "Cannot drop the " + kind.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.");
        }
        if (what == "TABLE") Engine.Run(_conn, "DROP TABLE " + Q(name));
        else if (what == "VIEW") Engine.Run(_conn, "DROP VIEW " + Q(name));
        else Engine.Run(_conn, "DELETE FROM __modules WHERE name = $n", ("$n", name));
      }
      return Done();
    }
  }
}
