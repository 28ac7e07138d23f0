// Part of the stand-in for SQL Server, which can't be had here: turns the T-SQL of one statement into
// SQLite's dialect (names, literals, TOP, functions, string '+', inline table-valued functions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
  /// <summary>One item of a SELECT list, as far as result column names and types need it.</summary>
  sealed class SelectItem
  {
    public bool IsStar, IsPlainColumn;
    public string Alias;
    public TypeInfo Hint;
    public List<Tok> Expr;
  }

  sealed class Translator
  {
    readonly Catalog _cat;
    readonly IDictionary<string, object> _params;
    /// <summary>Parameters the statement uses, by lower-case name with '@'.</summary>
    public readonly HashSet<string> UsedParams = new HashSet<string>();
    /// <summary>Tables and views of the catalog the statement names (after functions are expanded).</summary>
    public readonly HashSet<string> Tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public Translator(Catalog cat, IDictionary<string, object> ps) { _cat = cat; _params = ps; }

    static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "AND", "OR", "NOT", "WHEN", "THEN", "ELSE", "END", "CASE", "AS", "FROM", "WHERE", "SELECT", "ON", "JOIN",
      "LIKE", "IN", "IS", "BETWEEN", "ORDER", "BY", "GROUP", "HAVING", "SET", "VALUES", "UNION", "ALL", "DISTINCT",
      "TOP", "ESCAPE", "INTO", "UPDATE", "DELETE", "INSERT", "LIMIT", "EXISTS", "ASC", "DESC", "RETURN", "WITH",
      "INNER", "OUTER", "CROSS", "FULL", "LEFT", "RIGHT", "COLLATE", "DEFAULT", "EXCEPT", "INTERSECT", "NULL",
      "OFFSET", "OPTION", "FOR", "USING"
    };

    static bool IsKeyword(Tok t) => t.K == TK.Word && Keywords.Contains(t.T);

    public string Translate(List<Tok> toks) => Lexer.Render(TranslateTokens(toks));

    public List<Tok> TranslateTokens(List<Tok> toks)
    {
      var t = ExpandFunctions(toks, 0);
      t = MapNames(t);
      t = MapFunctions(t);
      t = TopToLimit(t);
      Concat(t, 0, t.Count);
      foreach (var x in t)
        if (x.K == TK.Param && !x.T.StartsWith("@@"))
        {
          string key = x.T.ToLowerInvariant();
          if (!_params.ContainsKey(key))
            throw new SqlErrorException(137, "Must declare the scalar variable \"" + x.T + "\".", 15);
          UsedParams.Add(key);
          x.T = key;
        }
      return t;
    }

    // ---- names ---------------------------------------------------------------------------------

    List<Tok> MapNames(List<Tok> toks)
    {
      var res = new List<Tok>(toks.Count);
      for (int i = 0; i < toks.Count; i++)
      {
        var t = toks[i];
        if (t.IsName && (i == 0 || toks[i - 1].K != TK.Dot))
        {
          // db.schema.object, db..object, schema.object
          int j = i; var parts = new List<string> { t.T };
          while (j + 2 < toks.Count && toks[j + 1].K == TK.Dot && (toks[j + 2].IsName || (toks[j + 2].K == TK.Dot)))
          {
            if (toks[j + 2].K == TK.Dot) { parts.Add(""); j += 1; continue; }
            parts.Add(toks[j + 2].T); j += 2;
          }
          if (parts.Count >= 2)
          {
            string two = parts[parts.Count - 2] + "." + parts[parts.Count - 1];
            string schema = parts[parts.Count - 2];
            bool objectName = parts.Count >= 3 || string.Equals(schema, "dbo", StringComparison.OrdinalIgnoreCase) || string.Equals(schema, "sys", StringComparison.OrdinalIgnoreCase);
            if (objectName && Engine.SystemViews.TryGetValue(two, out var view))
            { res.Add(new Tok(TK.Word, view, t.Sp)); i = j; continue; }
            if (objectName && (schema == "" || string.Equals(schema, "dbo", StringComparison.OrdinalIgnoreCase)))
            {
              var obj = toks[j];
              res.Add(new Tok(obj.K, obj.T, t.Sp));
              if (_cat.Tables.ContainsKey(obj.T)) Tables.Add(obj.T);
              i = j; continue;
            }
          }
          else if (Engine.SystemViews.TryGetValue(t.T, out var view) && (i + 1 >= toks.Count || toks[i + 1].K != TK.LParen))
          { res.Add(new Tok(TK.Word, view, t.Sp)); continue; }
          if (_cat.Tables.ContainsKey(t.T)) Tables.Add(t.T);
        }
        res.Add(t);
      }
      return res;
    }

    // ---- inline table-valued functions -------------------------------------------------------

    static readonly HashSet<string> NotAlias = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "WHERE", "ORDER", "GROUP", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "ON", "UNION", "HAVING",
      "OUTER", "EXCEPT", "INTERSECT", "LIMIT", "WITH", "SET", "OPTION", "FOR", "AS"
    };

    List<Tok> ExpandFunctions(List<Tok> toks, int depth)
    {
      if (depth > 32) throw new SqlErrorException(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
      List<Tok> res = null;
      for (int i = 0; i < toks.Count; i++)
      {
        var t = toks[i];
        int nameAt = i;
        if (t.IsName && i + 2 < toks.Count && toks[i + 1].K == TK.Dot && toks[i + 2].IsName &&
            string.Equals(t.T, "dbo", StringComparison.OrdinalIgnoreCase)) nameAt = i + 2;
        var nt = toks[nameAt];
        if (nt.IsName && nameAt + 1 < toks.Count && toks[nameAt + 1].K == TK.LParen && (i == 0 || toks[i - 1].K != TK.Dot) &&
            _cat.Modules.TryGetValue(nt.T, out var mod) && mod.Type == "IF")
        {
          if (res == null) res = toks.GetRange(0, i);
          int close = Lexer.MatchParen(toks, nameAt + 1);
          var args = SplitTopLevel(toks, nameAt + 2, close);
          var body = FunctionBody(mod, args);
          body = ExpandFunctions(body, depth + 1);
          res.Add(new Tok(TK.LParen, "(", t.Sp));
          res.AddRange(body);
          res.Add(new Tok(TK.RParen, ")", false));
          var next = close + 1 < toks.Count ? toks[close + 1] : null;
          if (next == null || !(next.K == TK.Ident || (next.K == TK.Word && !NotAlias.Contains(next.T) && !IsKeyword(next)) || next.Is("AS")))
          {
            res.Add(new Tok(TK.Word, "AS"));
            res.Add(new Tok(TK.Ident, mod.Name));
          }
          i = close;
          continue;
        }
        res?.Add(t);
      }
      return res ?? toks;
    }

    /// <summary>Splits [start, end) at the commas outside parentheses.</summary>
    public static List<List<Tok>> SplitTopLevel(List<Tok> toks, int start, int end)
    {
      var res = new List<List<Tok>>();
      if (start >= end) return res;
      int d = 0, s = start;
      for (int i = start; i < end; i++)
      {
        if (toks[i].K == TK.LParen) d++;
        else if (toks[i].K == TK.RParen) d--;
        else if (toks[i].K == TK.Comma && d == 0) { res.Add(toks.GetRange(s, i - s)); s = i + 1; }
      }
      res.Add(toks.GetRange(s, end - s));
      return res;
    }

    /// <summary>The SELECT of an inline function with its parameters replaced by the arguments.</summary>
    static List<Tok> FunctionBody(ModuleInfo mod, List<List<Tok>> args)
    {
      var def = Lexer.Lex(mod.Definition);
      var ps = ModuleParams(def, out int asAt);
      int r = asAt + 1;
      if (r < def.Count && def[r].Is("BEGIN"))
        throw new SqlErrorException(50000, "Only inline table-valued functions are supported (" + mod.Name + ").");
      if (r < def.Count && def[r].Is("RETURN")) r++;
      int end = def.Count;
      while (end > r && def[end - 1].K == TK.Semi) end--;
      if (r < end && def[r].K == TK.LParen && Lexer.MatchParen(def, r) == end - 1) { r++; end--; }
      if (args.Count > ps.Count)
        throw new SqlErrorException(8144, "Procedure or function " + mod.Name + " has too many arguments specified.");
      var map = new Dictionary<string, List<Tok>>(StringComparer.OrdinalIgnoreCase);
      for (int k = 0; k < ps.Count; k++)
      {
        if (k < args.Count && !(args[k].Count == 1 && args[k][0].Is("DEFAULT"))) map[ps[k].Name] = args[k];
        else if (ps[k].Default != null) map[ps[k].Name] = ps[k].Default;
        else throw new SqlErrorException(313, "An insufficient number of arguments were supplied for the procedure or function " + mod.Name + ".");
      }
      var body = new List<Tok>();
      for (int k = r; k < end; k++)
      {
        var t = def[k];
        if (t.K == TK.Param && map.TryGetValue(t.T, out var arg))
        {
          body.Add(new Tok(TK.LParen, "(", t.Sp));
          body.AddRange(arg);
          body.Add(new Tok(TK.RParen, ")", false));
        }
        else body.Add(t);
      }
      return body;
    }

    internal sealed class ModuleParam { public string Name; public List<Tok> Default; }

    /// <summary>Reads the parameter list of CREATE PROCEDURE/FUNCTION name ... AS; asAt is the index of AS.</summary>
    internal static List<ModuleParam> ModuleParams(List<Tok> def, out int asAt)
    {
      int i = 2;
      if (def.Count > 2 && def[1].Is("OR")) i = 4; // CREATE OR ALTER
      while (i + 1 < def.Count && def[i + 1].K == TK.Dot) i += 2;
      i++; // past the name
      int stop = -1, d = 0;
      asAt = -1;
      for (int k = i; k < def.Count; k++)
      {
        if (def[k].K == TK.LParen) d++;
        else if (def[k].K == TK.RParen) d--;
        else if (d == 0 && def[k].IsAny("AS", "RETURNS", "WITH") && stop < 0) stop = k;
        if (d == 0 && def[k].Is("AS")) { asAt = k; break; }
      }
      if (asAt < 0) throw new SqlErrorException(156, "Incorrect syntax near the keyword 'AS'.", 15);
      int end = stop;
      if (i < end && def[i].K == TK.LParen && Lexer.MatchParen(def, i) == end - 1) { i++; end--; }
      var res = new List<ModuleParam>();
      foreach (var piece in SplitTopLevel(def, i, end))
      {
        if (piece.Count == 0 || piece[0].K != TK.Param) continue;
        var p = new ModuleParam { Name = piece[0].T };
        int eq = piece.FindIndex(x => x.IsOp("="));
        if (eq > 0)
        {
          p.Default = piece.GetRange(eq + 1, piece.Count - eq - 1);
          p.Default.RemoveAll(x => x.IsAny("OUTPUT", "OUT", "READONLY"));
        }
        res.Add(p);
      }
      return res;
    }

    // ---- functions, literals -----------------------------------------------------------------

    List<Tok> MapFunctions(List<Tok> toks)
    {
      var res = new List<Tok>(toks.Count);
      for (int i = 0; i < toks.Count; i++)
      {
        var t = toks[i];
        bool call = i + 1 < toks.Count && toks[i + 1].K == TK.LParen && t.K == TK.Word;
        if (call && t.Is("ISNULL")) { res.Add(t.With("ifnull")); continue; }
        if (t.Is("CURRENT_TIMESTAMP") && !call)
        {
          res.Add(t.With("getdate")); res.Add(new Tok(TK.LParen, "(", false)); res.Add(new Tok(TK.RParen, ")", false));
          continue;
        }
        // TRY_CONVERT and TRY_CAST become the same plain CAST as CONVERT and CAST. SQL Server
        // gives NULL when the conversion fails, but SQLite's CAST does not fail: for example,
        // CAST('abc' AS INTEGER) gives 0.
        if (call && (t.Is("CONVERT") || t.Is("TRY_CONVERT")))
        {
          int close = Lexer.MatchParen(toks, i + 1);
          var args = SplitTopLevel(toks, i + 2, close);
          if (args.Count < 2) throw new SqlErrorException(102, "Incorrect syntax near ')'.", 15);
          // Only the type and the value are used, and a third CONVERT argument (the style) is
          // dropped. SQL Server uses the style to choose the text format of dates and numbers.
          res.AddRange(Cast(t, MapFunctions(args[1]), args[0]));
          i = close;
          continue;
        }
        if (call && (t.Is("CAST") || t.Is("TRY_CAST")))
        {
          int close = Lexer.MatchParen(toks, i + 1);
          int asAt = -1, d = 0;
          for (int k = i + 2; k < close; k++)
          {
            if (toks[k].K == TK.LParen) d++;
            else if (toks[k].K == TK.RParen) d--;
            else if (d == 0 && toks[k].Is("AS")) asAt = k;
          }
          if (asAt < 0) throw new SqlErrorException(156, "Incorrect syntax near the keyword 'CAST'.", 15);
          res.AddRange(Cast(t, MapFunctions(toks.GetRange(i + 2, asAt - i - 2)), toks.GetRange(asAt + 1, close - asAt - 1)));
          i = close;
          continue;
        }
        res.Add(t);
      }
      return res;
    }

    /// <summary>The T-SQL type written in tokens, as text such as "nvarchar(50)".</summary>
    public static string TypeText(List<Tok> type)
    {
      var sb = new System.Text.StringBuilder();
      foreach (var t in type)
      {
        if (t.K == TK.Word && sb.Length > 0 && char.IsLetter(sb[sb.Length - 1])) sb.Append(' ');
        sb.Append(t.K == TK.Ident ? t.T : t.Render());
      }
      return sb.ToString().ToLowerInvariant();
    }

    /// <summary>The target type of CAST or CONVERT: a character type written without a length holds 30.</summary>
    static TypeInfo CastType(List<Tok> type)
    {
      var ti = TypeInfo.Parse(TypeText(type));
      if (ti != null && ti.IsString && type.Count == 1 && ti.MaxLength == 1) ti.MaxLength = 30;
      return ti;
    }

    /// <summary>CAST(expr AS type) in SQLite's terms; a cast to a character type of length n keeps n characters.</summary>
    static List<Tok> Cast(Tok at, List<Tok> expr, List<Tok> type)
    {
      var ti = CastType(type);
      if (ti == null) throw new SqlErrorException(243, "Type " + TypeText(type) + " is not a defined system type.");
      var res = new List<Tok>();
      bool cut = ti.IsString && ti.MaxLength > 0;
      if (cut) { res.Add(new Tok(TK.Word, "substr", at.Sp)); res.Add(new Tok(TK.LParen, "(", false)); }
      res.Add(new Tok(TK.Word, "CAST", !cut && at.Sp)); res.Add(new Tok(TK.LParen, "(", false));
      res.AddRange(expr);
      res.Add(new Tok(TK.Word, "AS"));
      res.Add(new Tok(TK.Word, SqliteType(ti)));
      res.Add(new Tok(TK.RParen, ")", false));
      if (cut)
      {
        res.Add(new Tok(TK.Comma, ",", false)); res.Add(new Tok(TK.Num, "1"));
        res.Add(new Tok(TK.Comma, ",", false)); res.Add(new Tok(TK.Num, ti.MaxLength.ToString()));
        res.Add(new Tok(TK.RParen, ")", false));
      }
      return res;
    }

    static string SqliteType(TypeInfo ti)
    {
      switch (ti.Type)
      {
        case ColumnType.Int: case ColumnType.BigInt: case ColumnType.SmallInt: case ColumnType.TinyInt: case ColumnType.Bit: return "INTEGER";
        case ColumnType.Float: return "REAL";
        // Decimal casts map to NUMERIC, so the precision and scale are not applied. SQL Server
        // rounds CAST(1.239 AS decimal(10,2)) to 1.24, while SQLite keeps 1.239.
        case ColumnType.Decimal: return "NUMERIC";
        case ColumnType.VarBinary: return "BLOB";
        default: return "TEXT";
      }
    }

    // ---- TOP n -> LIMIT n ----------------------------------------------------------------------

    static List<Tok> TopToLimit(List<Tok> toks)
    {
      if (!toks.Any(x => x.Is("TOP"))) return toks;
      var res = new List<Tok>(toks.Count + 4);
      var pending = new List<(int depth, List<Tok> limit)>();
      int d = 0;
      for (int i = 0; i < toks.Count; i++)
      {
        var t = toks[i];
        if (t.K == TK.RParen)
        {
          for (int k = pending.Count - 1; k >= 0; k--)
            if (pending[k].depth == d) { res.AddRange(pending[k].limit); pending.RemoveAt(k); }
          d--;
        }
        else if (t.K == TK.LParen) d++;
        // Only TOP right after SELECT, DISTINCT or ALL becomes LIMIT. TOP in UPDATE, DELETE or
        // INSERT is passed on unchanged, though SQL Server accepts it there.
        if (t.Is("TOP") && i > 0 && (toks[i - 1].Is("SELECT") || toks[i - 1].Is("DISTINCT") || toks[i - 1].Is("ALL")) && i + 1 < toks.Count)
        {
          var limit = new List<Tok> { new Tok(TK.Word, "LIMIT") };
          int j;
          if (toks[i + 1].K == TK.LParen)
          {
            j = Lexer.MatchParen(toks, i + 1);
            limit.AddRange(toks.GetRange(i + 1, j - i));
          }
          else { j = i + 1; limit.Add(toks[j]); }
          if (j + 1 < toks.Count && toks[j + 1].Is("PERCENT"))
            throw new SqlErrorException(50000, "TOP ... PERCENT is not supported by this server.");
          pending.Add((d, limit));
          i = j;
          continue;
        }
        res.Add(t);
      }
      foreach (var p in pending) res.AddRange(p.limit);
      return res;
    }

    // ---- '+' between strings -> '||' ----------------------------------------------------------

    static bool IsComparison(Tok t) => t.K == TK.Op && (t.T == "=" || t.T == "<" || t.T == ">" || t.T == "<=" || t.T == ">=" || t.T == "<>" || t.T == "!=" || t.T == "!<" || t.T == "!>");

    bool IsDelimiter(List<Tok> t, int i)
    {
      var x = t[i];
      if (x.K == TK.Comma || x.K == TK.Semi || IsComparison(x)) return true;
      return IsKeyword(x) && !x.Is("NULL") && !x.Is("CASE") && !(i + 1 < t.Count && t[i + 1].K == TK.LParen && (x.Is("LEFT") || x.Is("RIGHT")));
    }

    static int CaseEnd(List<Tok> t, int at, int end)
    {
      int depth = 0, d = 0;
      for (int i = at; i < end; i++)
      {
        if (t[i].K == TK.LParen) d++;
        else if (t[i].K == TK.RParen) d--;
        else if (d == 0 && t[i].Is("CASE")) depth++;
        else if (d == 0 && t[i].Is("END")) { depth--; if (depth == 0) return i; }
      }
      return end - 1;
    }

    void Concat(List<Tok> t, int a, int b)
    {
      int seg = a;
      for (int i = a; i <= b; i++)
      {
        if (i == b) { Segment(t, seg, b); break; }
        if (t[i].K == TK.LParen) { int j = Lexer.MatchParen(t, i); Concat(t, i + 1, j); i = j; continue; }
        if (t[i].Is("CASE")) { int j = CaseEnd(t, i, b); Concat(t, i + 1, j); i = j; continue; }
        if (IsDelimiter(t, i)) { Segment(t, seg, i); seg = i + 1; }
      }
    }

    static bool OperandEnd(Tok x) => x.K == TK.Str || x.K == TK.Num || x.K == TK.Param || x.K == TK.RParen || x.K == TK.Ident ||
                                     (x.K == TK.Word && (!IsKeyword(x) || x.Is("END") || x.Is("NULL")));

    void Segment(List<Tok> t, int a, int b)
    {
      var plus = new List<int>();
      int d = 0;
      for (int i = a; i < b; i++)
      {
        if (t[i].K == TK.LParen) d++;
        else if (t[i].K == TK.RParen) d--;
        else if (d == 0 && t[i].Is("CASE")) { i = CaseEnd(t, i, b); }
        else if (d == 0 && t[i].IsOp("+") && i > a && OperandEnd(t[i - 1])) plus.Add(i);
      }
      if (plus.Count == 0) return;
      bool str = false;
      int s = a;
      foreach (int p in plus.Concat(new[] { b }))
      {
        // The whole segment becomes concatenation once any operand looks like a string. SQL Server
        // instead goes by data type precedence: '1' + 2 converts '1' to int and gives 3, where
        // this gives '12'. A '+' with no operand recognised as a string stays addition.
        if (Stringish(t, s, p)) { str = true; break; }
        s = p + 1;
      }
      if (str) foreach (int p in plus) t[p] = t[p].With("||");
    }

    static readonly HashSet<string> StringFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "lower", "upper", "ltrim", "rtrim", "trim", "substring", "substr", "left", "right", "replace", "char", "nchar",
      "space", "replicate", "suser_sname", "suser_name", "user_name", "db_name", "newid", "reverse", "stuff", "str", "concat"
    };

    bool Stringish(List<Tok> t, int a, int b)
    {
      if (a >= b) return false;
      var f = t[a];
      if (b - a == 1)
      {
        if (f.K == TK.Str) return true;
        if (f.K == TK.Param) return _params.TryGetValue(f.T.ToLowerInvariant(), out var v) && v is string;
        if (f.IsName) return StringColumn(f.T);
        return false;
      }
      // a.b.c
      bool dotted = true;
      for (int i = a; i < b; i++)
        if (((i - a) % 2 == 0) ? !t[i].IsName : t[i].K != TK.Dot) { dotted = false; break; }
      if (dotted && (b - a) % 2 == 1) return StringColumn(t[b - 1].T);
      if (f.K == TK.LParen && t[b - 1].K == TK.RParen && Lexer.MatchParen(t, a) == b - 1)
      {
        for (int i = a + 1, d = 0; i < b - 1; i++)
        {
          if (t[i].K == TK.LParen) d++; else if (t[i].K == TK.RParen) d--;
          else if (d == 0 && t[i].IsOp("||")) return true;
        }
        return Stringish(t, a + 1, b - 1);
      }
      if (f.K == TK.Word && t[a + 1].K == TK.LParen && Lexer.MatchParen(t, a + 1) == b - 1)
      {
        if (StringFunctions.Contains(f.T)) return true;
        if (f.Is("CAST")) return t[b - 2].Is("TEXT");
        if (f.Is("ifnull") || f.Is("coalesce") || f.Is("nullif"))
        {
          var args = SplitTopLevel(t, a + 2, b - 1);
          if (args.Count > 0) { var l = args[0]; return Stringish(l, 0, l.Count); }
        }
        return false;
      }
      if (f.Is("CASE"))
      {
        for (int i = a + 1; i < b; i++)
          if (t[i].IsAny("THEN", "ELSE"))
          {
            int e = i + 1;
            while (e < b && !t[e].IsAny("WHEN", "ELSE", "END")) { if (t[e].K == TK.LParen) e = Lexer.MatchParen(t, e); e++; }
            if (Stringish(t, i + 1, e)) return true;
          }
      }
      return false;
    }

    bool StringColumn(string name)
    {
      foreach (var tn in Tables)
        if (_cat.Tables.TryGetValue(tn, out var ti) && ti.ByName.TryGetValue(name, out var c) && c.Type != null && c.Type.IsString)
          return true;
      return false;
    }

    // ---- the outer SELECT list -----------------------------------------------------------------

    /// <summary>The items of the outermost SELECT list of a statement in T-SQL, or null.</summary>
    public static List<SelectItem> SelectList(List<Tok> toks)
    {
      int i = -1, d = 0;
      for (int k = 0; k < toks.Count; k++)
      {
        if (toks[k].K == TK.LParen) d++;
        else if (toks[k].K == TK.RParen) d--;
        else if (d == 0 && toks[k].Is("SELECT")) { i = k + 1; break; }
      }
      if (i < 0) return null;
      if (i < toks.Count && toks[i].IsAny("ALL", "DISTINCT")) i++;
      if (i < toks.Count && toks[i].Is("TOP"))
      {
        i++;
        if (i < toks.Count && toks[i].K == TK.LParen) i = Lexer.MatchParen(toks, i);
        i++;
        if (i < toks.Count && toks[i].Is("PERCENT")) i++;
        if (i + 1 < toks.Count && toks[i].Is("WITH") && toks[i + 1].Is("TIES")) i += 2;
      }
      int end = i; d = 0;
      for (; end < toks.Count; end++)
      {
        if (toks[end].K == TK.LParen) d++;
        else if (toks[end].K == TK.RParen) d--;
        else if (d == 0 && (toks[end].IsAny("FROM", "INTO", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "FOR", "OPTION") || toks[end].K == TK.Semi)) break;
      }
      var items = new List<SelectItem>();
      foreach (var it in SplitTopLevel(toks, i, end))
      {
        var s = new SelectItem();
        int n = it.Count;
        if (n == 0) continue;
        if (it[n - 1].IsOp("*") && (n == 1 || it[n - 2].K == TK.Dot)) { s.IsStar = true; items.Add(s); continue; }
        var expr = it;
        if (n >= 3 && it[n - 2].Is("AS") && (it[n - 1].IsName || it[n - 1].K == TK.Str)) { s.Alias = it[n - 1].T; expr = it.GetRange(0, n - 2); }
        else if (n >= 3 && it[0].IsName && it[1].IsOp("=")) { s.Alias = it[0].T; expr = it.GetRange(2, n - 2); }
        else if (n >= 2 && (it[n - 1].K == TK.Ident || (it[n - 1].K == TK.Word && !IsKeyword(it[n - 1]))) && it[n - 2].K != TK.Dot && OperandEnd(it[n - 2]))
        { s.Alias = it[n - 1].T; expr = it.GetRange(0, n - 1); }
        bool plain = expr.Count % 2 == 1;
        for (int k = 0; k < expr.Count && plain; k++)
          plain = k % 2 == 0 ? expr[k].IsName && !IsKeyword(expr[k]) : expr[k].K == TK.Dot;
        s.IsPlainColumn = plain;
        s.Expr = expr;
        s.Hint = HintOf(expr);
        items.Add(s);
      }
      return items;
    }

    static TypeInfo HintOf(List<Tok> e)
    {
      if (e.Count < 3 || e[0].K != TK.Word || e[1].K != TK.LParen || Lexer.MatchParen(e, 1) != e.Count - 1) return null;
      if (e[0].IsAny("CAST", "TRY_CAST"))
      {
        int d = 0;
        for (int k = e.Count - 2; k > 1; k--)
        {
          if (e[k].K == TK.RParen) d++; else if (e[k].K == TK.LParen) d--;
          else if (d == 0 && e[k].Is("AS")) return CastType(e.GetRange(k + 1, e.Count - 2 - k));
        }
        return null;
      }
      if (e[0].IsAny("CONVERT", "TRY_CONVERT"))
      {
        var args = SplitTopLevel(e, 2, e.Count - 1);
        return args.Count > 0 ? CastType(args[0]) : null;
      }
      // SYSDATETIME and SYSUTCDATETIME get DateTime here too, though SQL Server types them as
      // datetime2(7).
      if (e[0].IsAny("GETDATE", "SYSDATETIME", "GETUTCDATE", "SYSUTCDATETIME")) return TypeInfo.Of(ColumnType.DateTime);
      return null;
    }

    // ---- the type of an expression, as far as it can be told without running it ---------------

    static readonly HashSet<string> FirstArgType = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    { "SUM", "MIN", "MAX", "AVG", "ISNULL", "IFNULL", "COALESCE", "ABS", "ROUND", "FLOOR", "CEILING", "NULLIF" };
    static readonly HashSet<string> IntFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    { "COUNT", "LEN", "CHARINDEX", "DATALENGTH", "DATEDIFF", "YEAR", "MONTH", "DAY" };

    /// <summary>The type of a T-SQL expression over the given tables, or null when it can't be told.</summary>
    public static TypeInfo InferType(List<Tok> e, Catalog cat, IEnumerable<string> tables)
    {
      if (e == null || e.Count == 0) return null;
      if (e[0].K == TK.LParen && Lexer.MatchParen(e, 0) == e.Count - 1)
      {
        var inner = e.GetRange(1, e.Count - 2);
        if (inner.Count > 0 && inner[0].Is("SELECT"))
        {
          var items = SelectList(inner);
          if (items == null || items.Count != 1 || items[0].IsStar) return null;
          var innerTables = inner.Where(x => x.IsName && cat.Tables.ContainsKey(x.T)).Select(x => x.T).Concat(tables).ToList();
          return items[0].Hint ?? InferType(items[0].Expr, cat, innerTables);
        }
        return InferType(inner, cat, tables);
      }
      var hint = HintOf(e);
      if (hint != null) return hint;
      if (e.Count == 1)
      {
        var t = e[0];
        // Every string literal is typed NVarChar. In SQL Server, 'abc' is varchar and only N'abc'
        // is nvarchar.
        if (t.K == TK.Str) return TypeInfo.Of(ColumnType.NVarChar);
        // A number with a point always gets precision 18 and a scale equal to its count of digits
        // after the point. SQL Server gives it its own precision instead, so 1.5 is decimal(2,1).
        // A whole number is always Int here, even past the int range, where SQL Server types it as
        // decimal.
        if (t.K == TK.Num) return t.T.Contains('.') ? new TypeInfo { Type = ColumnType.Decimal, MaxLength = 0, Precision = 18, Scale = (byte)(t.T.Length - t.T.IndexOf('.') - 1) } : TypeInfo.Of(ColumnType.Int);
        if (t.IsName) return ColumnType_(t.T, cat, tables);
        return null;
      }
      bool dotted = e.Count % 2 == 1;
      for (int k = 0; k < e.Count && dotted; k++) dotted = k % 2 == 0 ? e[k].IsName : e[k].K == TK.Dot;
      if (dotted) return ColumnType_(e[e.Count - 1].T, cat, tables);
      if (e[0].K == TK.Word && e[1].K == TK.LParen && Lexer.MatchParen(e, 1) == e.Count - 1)
      {
        if (IntFunctions.Contains(e[0].T)) return TypeInfo.Of(ColumnType.Int);
        if (e[0].Is("COUNT_BIG")) return TypeInfo.Of(ColumnType.BigInt);
        if (e[0].Is("NEWID")) return TypeInfo.Of(ColumnType.UniqueIdentifier);
        if (StringFunctions.Contains(e[0].T)) return TypeInfo.Of(ColumnType.NVarChar);
        if (FirstArgType.Contains(e[0].T))
        {
          var args = SplitTopLevel(e, 2, e.Count - 1);
          return args.Count > 0 ? InferType(args[0], cat, tables) : null;
        }
        return null;
      }
      if (e[0].Is("CASE"))
      {
        for (int k = 1; k < e.Count; k++)
          if (e[k].IsAny("THEN", "ELSE"))
          {
            int end = k + 1;
            while (end < e.Count && !e[end].IsAny("WHEN", "ELSE", "END")) { if (e[end].K == TK.LParen) end = Lexer.MatchParen(e, end); end++; }
            var r = InferType(e.GetRange(k + 1, end - k - 1), cat, tables);
            if (r != null) return r;
          }
        return null;
      }
      // an operator expression: a string if a string literal or || takes part, else the first operand's type
      int d = 0, split = -1;
      for (int k = 0; k < e.Count; k++)
      {
        if (e[k].K == TK.LParen) d++; else if (e[k].K == TK.RParen) d--;
        else if (d == 0 && (e[k].K == TK.Str || e[k].IsOp("||"))) return TypeInfo.Of(ColumnType.NVarChar);
        else if (d == 0 && split < 0 && k > 0 && e[k].K == TK.Op && "+-*/%".Contains(e[k].T)) split = k;
      }
      return split > 0 ? InferType(e.GetRange(0, split), cat, tables) : null;
    }

    static TypeInfo ColumnType_(string name, Catalog cat, IEnumerable<string> tables)
    {
      foreach (var tn in tables)
        if (cat.Tables.TryGetValue(tn, out var ti) && ti.ByName.TryGetValue(name, out var c) && c.Type != null) return c.Type;
      return null;
    }
  }
}
