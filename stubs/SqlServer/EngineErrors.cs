// Part of the stand-in for SQL Server, which can't be had here: turns SQLite's errors into the
// numbers and messages SQL Server gives for the same failures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
  static class Errors
  {
    static readonly Regex Inner = new Regex(@"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);

    public static SqlErrorException Map(SqliteException ex, List<Tok> st, Dictionary<string, object> ps, Session s)
    {
      var m = Inner.Match(ex.Message);
      string msg = m.Success ? m.Groups[1].Value : ex.Message;
      string verb = st?.FirstOrDefault(x => x.IsAny("INSERT", "UPDATE", "DELETE", "DROP", "SELECT", "ALTER", "CREATE"))?.T.ToUpperInvariant() ?? "";
      string db = s?.Database ?? Engine.DefaultDatabase;
      Match g;
      if (ex.SqliteErrorCode == 5 || ex.SqliteErrorCode == 6 || msg.Contains("database is locked"))
        return new SqlErrorException(1222, "Lock request time out period exceeded.");
      if ((g = Regex.Match(msg, @"^error in (?:view|trigger) \S+?:? (.*)$")).Success) msg = g.Groups[1].Value;
      if ((g = Regex.Match(msg, @"^error in view \S+ after drop column: (.*)$")).Success)
        return new SqlErrorException(5074, "The column is used by a view, so it cannot be dropped here: " + g.Groups[1].Value + ".");
      if ((g = Regex.Match(msg, @"^no such table: (?:main\.)?(.+)$")).Success)
        return new SqlErrorException(208, "Invalid object name '" + Unmap(g.Groups[1].Value) + "'.");
      if ((g = Regex.Match(msg, @"^no such column: (.+)$")).Success)
      {
        string c = g.Groups[1].Value;
        return c.Contains('.')
          ? new SqlErrorException(4104, "The multi-part identifier \"" + c + "\" could not be bound.")
          : new SqlErrorException(207, "Invalid column name '" + c + "'.");
      }
      if ((g = Regex.Match(msg, @"^(?:table|view) (?:""?)(.+?)(?:""?) already exists$")).Success)
        return new SqlErrorException(2714, "There is already an object named '" + g.Groups[1].Value + "' in the database.");
      if ((g = Regex.Match(msg, @"^index (.+) already exists$")).Success)
        return new SqlErrorException(1913, "The operation failed because an index or statistics with name '" + g.Groups[1].Value + "' already exists.");
      if ((g = Regex.Match(msg, @"^UNIQUE constraint failed: (.+)$")).Success)
        return Unique(g.Groups[1].Value, st, ps, s);
      if ((g = Regex.Match(msg, @"^NOT NULL constraint failed: (?:(.+)\.)?(.+)$")).Success)
        return new SqlErrorException(515, "Cannot insert the value NULL into column '" + g.Groups[2].Value + "', table '" + db + ".dbo." + g.Groups[1].Value +
                                          "'; column does not allow nulls. " + (verb == "UPDATE" ? "UPDATE" : "INSERT") + " fails.");
      if ((g = Regex.Match(msg, @"^CHECK constraint failed: (.+)$")).Success)
      {
        if (g.Groups[1].Value.StartsWith("__len_"))
          return new SqlErrorException(8152, "String or binary data would be truncated.");
        // SQL Server's message also names the table and column, but this one stops at the
        // database.
        return new SqlErrorException(547, "The " + verb + " statement conflicted with the CHECK constraint \"" + g.Groups[1].Value + "\". The conflict occurred in database \"" + db + "\".");
      }
      if (msg.StartsWith("FOREIGN KEY constraint failed"))
      {
        if (verb == "DROP") return new SqlErrorException(3726, "Could not drop object because it is referenced by a FOREIGN KEY constraint.");
        // The constraint, table and column that SQL Server names in this message are left out
        // here.
        return new SqlErrorException(547, "The " + verb + " statement conflicted with the FOREIGN KEY constraint. The conflict occurred in database \"" + db + "\".");
      }
      if ((g = Regex.Match(msg, @"^near ""(.+)"": syntax error$")).Success)
        return new SqlErrorException(102, "Incorrect syntax near '" + g.Groups[1].Value + "'.", 15);
      if (msg.StartsWith("incomplete input") || msg.Contains("syntax error"))
        return new SqlErrorException(102, "Incorrect syntax near '" + (st != null && st.Count > 0 ? st[st.Count - 1].T : "") + "'.", 15);
      if ((g = Regex.Match(msg, @"^no such function: (.+)$")).Success)
        return new SqlErrorException(195, "'" + g.Groups[1].Value + "' is not a recognized built-in function name.", 15);
      if ((g = Regex.Match(msg, @"^wrong number of arguments to function (.+)\(\)$")).Success)
        return new SqlErrorException(174, "The " + g.Groups[1].Value + " function requires a different number of arguments.", 15);
      if ((g = Regex.Match(msg, @"^ambiguous column name: (.+)$")).Success)
        return new SqlErrorException(209, "Ambiguous column name '" + g.Groups[1].Value + "'.");
      if (Regex.IsMatch(msg, @"has \d+ columns but \d+ values were supplied|\d+ values for \d+ columns"))
        return new SqlErrorException(213, "Column name or number of supplied values does not match table definition.");
      if (Regex.IsMatch(msg, @"sub-select returns \d+ columns - expected 1"))
        return new SqlErrorException(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
      if ((g = Regex.Match(msg, @"ORDER BY term out of range - should be between 1 and (\d+)")).Success)
        return new SqlErrorException(108, "The ORDER BY position number is out of range of the number of items in the select list.");
      if (msg.StartsWith("datatype mismatch"))
        return new SqlErrorException(245, "Conversion failed because of a data type mismatch.");
      if ((g = Regex.Match(msg, @"^no such (?:index|view|trigger): (.+)$")).Success)
        return new SqlErrorException(3701, "Cannot drop '" + g.Groups[1].Value + "', because it does not exist or you do not have permission.");
      return new SqlErrorException(50000, msg);
    }

    static string Unmap(string name)
    {
      foreach (var kv in Engine.SystemViews) if (string.Equals(kv.Value, name, StringComparison.OrdinalIgnoreCase)) return kv.Key;
      return name;
    }

    /// <summary>Violation of a PRIMARY KEY (2627) or of a UNIQUE constraint (2627) or index (2601).</summary>
    static SqlErrorException Unique(string what, List<Tok> st, Dictionary<string, object> ps, Session s)
    {
      // "T.a, T.b"
      var parts = what.Split(',').Select(x => x.Trim()).ToList();
      string table = parts[0].Contains('.') ? parts[0].Substring(0, parts[0].IndexOf('.')) : "";
      var cols = parts.Select(x => x.Contains('.') ? x.Substring(x.IndexOf('.') + 1) : x).ToList();
      string db = s?.Database ?? Engine.DefaultDatabase;
      TableInfo ti = null;
      try { s?.Cat.Tables.TryGetValue(table, out ti); } catch (Exception) { }
      string value = KeyValue(cols, st, ps);
      string tail = value != null ? " The duplicate key value is (" + value + ")." : "";
      if (ti != null)
      {
        var pk = ti.Columns.Where(c => c.PkIndex > 0).Select(c => c.Name).ToList();
        if (pk.Count == cols.Count && pk.All(p => cols.Contains(p, StringComparer.OrdinalIgnoreCase)))
          return new SqlErrorException(2627, "Violation of PRIMARY KEY constraint '" + ti.PkName + "'. Cannot insert duplicate key in object 'dbo." + table + "'." + tail, 14);
      }
      // A UNIQUE constraint breach gets 2601 here with a made-up name UQ_<table>_<columns>, where
      // SQL Server gives 2627 and the constraint's own name.
      return new SqlErrorException(2601, "Cannot insert duplicate key row in object 'dbo." + table + "' with unique index 'UQ_" + table + "_" + string.Join("_", cols) + "'." + tail, 14);
    }

    /// <summary>The values given to the key columns by a one-row INSERT ... VALUES or an UPDATE ... SET.</summary>
    static string KeyValue(List<string> cols, List<Tok> st, Dictionary<string, object> ps)
    {
      if (st == null) return null;
      var given = new Dictionary<string, List<Tok>>(StringComparer.OrdinalIgnoreCase);
      try
      {
        if (st[0].Is("INSERT"))
        {
          int open = st.FindIndex(x => x.K == TK.LParen);
          int vals = st.FindIndex(x => x.Is("VALUES"));
          if (open < 0 || vals < open) return null;
          var names = Translator.SplitTopLevel(st, open + 1, Lexer.MatchParen(st, open));
          int vopen = vals + 1;
          int vclose = Lexer.MatchParen(st, vopen);
          var values = Translator.SplitTopLevel(st, vopen + 1, vclose);
          if (names.Count != values.Count) return null;
          for (int i = 0; i < names.Count; i++) if (names[i].Count == 1) given[names[i][0].T] = values[i];
        }
        else if (st[0].Is("UPDATE"))
        {
          int set = st.FindIndex(x => x.Is("SET"));
          int end = st.FindIndex(set, x => x.IsAny("WHERE", "FROM"));
          if (end < 0) end = st.Count;
          foreach (var a in Translator.SplitTopLevel(st, set + 1, end))
            if (a.Count >= 3 && a[a.Count > 3 && a[1].K == TK.Dot ? 3 : 1].IsOp("=")) given[a[a.Count > 3 && a[1].K == TK.Dot ? 2 : 0].T] = a.GetRange(a.Count > 3 && a[1].K == TK.Dot ? 4 : 2, a.Count - (a.Count > 3 && a[1].K == TK.Dot ? 4 : 2));
        }
        var list = new List<string>();
        foreach (var c in cols)
        {
          if (!given.TryGetValue(c, out var v)) return null;
          object o = Session.LiteralValue(v, ps);
          list.Add(o is DBNull ? "<NULL>" : Convert.ToString(o is DateTime dt ? Session.FormatDate(dt) : o, CultureInfo.InvariantCulture));
        }
        return string.Join(", ", list);
      }
      catch (Exception) { return null; }
    }
  }
}
