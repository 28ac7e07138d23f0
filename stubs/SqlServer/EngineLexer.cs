// Part of the stand-in for SQL Server, which can't be had here: splits T-SQL text into tokens and
// the tokens into statements, the way SQL Server reads a batch.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
  enum TK { Word, Ident, Str, Num, Bin, Param, Op, LParen, RParen, Comma, Dot, Semi, Go }

  /// <summary>One token. Word: a bare word; Ident: a [bracketed] or "quoted" name (T holds the name);
  /// Str: a string literal (T holds its content); Bin: 0x literal (T holds the hex digits).</summary>
  sealed class Tok
  {
    public TK K;
    public string T;
    /// <summary>Whitespace or a comment stood before it.</summary>
    public bool Sp;

    public Tok(TK k, string t, bool sp = true) { K = k; T = t; Sp = sp; }

    public bool Is(string word) => K == TK.Word && string.Equals(T, word, StringComparison.OrdinalIgnoreCase);
    public bool IsAny(params string[] words) { foreach (var w in words) if (Is(w)) return true; return false; }
    /// <summary>A name: a bare word or a quoted identifier.</summary>
    public bool IsName => K == TK.Word || K == TK.Ident;
    public bool IsOp(string op) => K == TK.Op && T == op;
    public Tok With(string t) => new Tok(K, t, Sp);

    public string Render()
    {
      switch (K)
      {
        case TK.Ident: return "\"" + T.Replace("\"", "\"\"") + "\"";
        case TK.Str: return "'" + T.Replace("'", "''") + "'";
        // Renders in SQLite's form rather than T-SQL's: a 0x literal comes out as X'...', with a
        // leading zero added to an odd digit count because SQLite rejects an odd one, and a
        // [bracketed] name comes out in double quotes.
        case TK.Bin: return "X'" + (T.Length % 2 == 1 ? "0" + T : T) + "'";
        case TK.LParen: return "(";
        case TK.RParen: return ")";
        case TK.Comma: return ",";
        case TK.Dot: return ".";
        case TK.Semi: return ";";
        default: return T;
      }
    }

    public override string ToString() => Render();
  }

  static class Lexer
  {
    public static List<Tok> Lex(string sql)
    {
      var list = new List<Tok>();
      int i = 0, n = sql.Length;
      bool sp = false, lineStart = true;
      while (i < n)
      {
        char c = sql[i];
        if (c == '\n') { sp = true; lineStart = true; i++; continue; }
        if (char.IsWhiteSpace(c)) { sp = true; i++; continue; }
        if (c == '-' && i + 1 < n && sql[i + 1] == '-')
        {
          while (i < n && sql[i] != '\n') i++;
          sp = true; continue;
        }
        if (c == '/' && i + 1 < n && sql[i + 1] == '*')
        {
          int depth = 0;
          while (i < n)
          {
            if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
            else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
            else i++;
          }
          if (depth > 0) throw new SqlErrorException(113, "Missing end comment mark '*/'.", 15);
          sp = true; continue;
        }
        bool atLineStart = lineStart;
        lineStart = false;
        Tok t;
        if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
        {
          // The N prefix is skipped, so N'abc' and 'abc' give the same Str token, while SQL Server
          // types the first as nvarchar and the second as varchar.
          if (c != '\'') i++;
          t = new Tok(TK.Str, ReadQuoted(sql, ref i, '\'', '\''));
        }
        else if (c == '[')
          t = new Tok(TK.Ident, ReadQuoted(sql, ref i, '[', ']'));
        else if (c == '"')
          t = new Tok(TK.Ident, ReadQuoted(sql, ref i, '"', '"'));
        else if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
        {
          int s = i + 2; i = s;
          while (i < n && Uri.IsHexDigit(sql[i])) i++;
          t = new Tok(TK.Bin, sql.Substring(s, i - s));
        }
        else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
        {
          int s = i;
          while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
          if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || ((sql[i + 1] == '-' || sql[i + 1] == '+') && i + 2 < n && char.IsDigit(sql[i + 2]))))
          {
            i += 2;
            while (i < n && char.IsDigit(sql[i])) i++;
          }
          t = new Tok(TK.Num, sql.Substring(s, i - s));
        }
        else if (c == '@')
        {
          int s = i; i++;
          while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
          t = new Tok(TK.Param, sql.Substring(s, i - s));
        }
        else if (char.IsLetter(c) || c == '_' || c == '#')
        {
          int s = i;
          while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$' || sql[i] == '@')) i++;
          t = new Tok(TK.Word, sql.Substring(s, i - s));
          // GO counts as a separator only at the start of a line with nothing but blanks or digits
          // after it. The digits are skipped, whereas sqlcmd and SSMS run the batch that many
          // times. The SQL Server engine itself does not know GO and reports a syntax error for
          // it.
          if (atLineStart && t.Is("GO") && RestOfLineIsBlankOrNumber(sql, i))
          {
            while (i < n && sql[i] != '\n') i++;
            t = new Tok(TK.Go, "GO");
          }
        }
        else
        {
          switch (c)
          {
            case '(': t = new Tok(TK.LParen, "("); i++; break;
            case ')': t = new Tok(TK.RParen, ")"); i++; break;
            case ',': t = new Tok(TK.Comma, ","); i++; break;
            case '.': t = new Tok(TK.Dot, "."); i++; break;
            case ';': t = new Tok(TK.Semi, ";"); i++; break;
            default:
              string two = i + 1 < n ? sql.Substring(i, 2) : "";
              if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "||")
              { t = new Tok(TK.Op, two); i += 2; }
              else if ("+-*/%=<>&|^~".IndexOf(c) >= 0) { t = new Tok(TK.Op, c.ToString()); i++; }
              else throw new SqlErrorException(102, "Incorrect syntax near '" + c + "'.", 15);
              break;
          }
        }
        t.Sp = sp;
        sp = false;
        list.Add(t);
      }
      return list;
    }

    static bool RestOfLineIsBlankOrNumber(string sql, int i)
    {
      while (i < sql.Length && sql[i] != '\n')
      {
        if (!char.IsWhiteSpace(sql[i]) && !char.IsDigit(sql[i])) return false;
        i++;
      }
      return true;
    }

    static string ReadQuoted(string sql, ref int i, char open, char close)
    {
      var sb = new StringBuilder();
      i++; // opening quote
      while (true)
      {
        if (i >= sql.Length)
          throw new SqlErrorException(105, "Unclosed quotation mark after the character string '" + sb + "'.", 15);
        char c = sql[i];
        if (c == close)
        {
          if (i + 1 < sql.Length && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
          i++;
          return sb.ToString();
        }
        sb.Append(c); i++;
      }
    }

    public static string Render(IList<Tok> toks, int start = 0, int end = -1)
    {
      if (end < 0) end = toks.Count;
      var sb = new StringBuilder();
      for (int i = start; i < end; i++)
      {
        var t = toks[i];
        if (sb.Length > 0 && (t.Sp || NeedsSpace(toks[i - 1], t))) sb.Append(' ');
        sb.Append(t.Render());
      }
      return sb.ToString();
    }

    static bool NeedsSpace(Tok a, Tok b)
    {
      bool wa = a.K == TK.Word || a.K == TK.Num || a.K == TK.Param || a.K == TK.Ident || a.K == TK.Str;
      bool wb = b.K == TK.Word || b.K == TK.Num || b.K == TK.Param || b.K == TK.Ident || b.K == TK.Str;
      return (wa && wb) || (a.K == TK.Op && b.K == TK.Op);
    }

    /// <summary>Index of the parenthesis that closes the one at <paramref name="open"/>.</summary>
    public static int MatchParen(IList<Tok> toks, int open)
    {
      int depth = 0;
      for (int i = open; i < toks.Count; i++)
      {
        if (toks[i].K == TK.LParen) depth++;
        else if (toks[i].K == TK.RParen) { depth--; if (depth == 0) return i; }
      }
      throw new SqlErrorException(102, "Incorrect syntax near '" + (toks.Count > 0 ? toks[toks.Count - 1].Render() : "(") + "'.", 15);
    }
  }

  /// <summary>Splits the tokens of a batch into statements: at ';', at GO, and where a new statement
  /// begins without a separator, as SQL Server allows.</summary>
  static class Splitter
  {
    static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE",
      "DECLARE", "PRINT", "COMMIT", "ROLLBACK", "USE", "GRANT", "DENY", "REVOKE", "TRUNCATE", "IF",
      "WHILE", "RETURN", "BEGIN", "END", "SAVE"
    };

    /// <summary>Session options a SET statement can name (a SET before one of these always starts a
    /// new statement, even inside an UPDATE).</summary>
    public static readonly HashSet<string> SetOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "FMTONLY", "NO_BROWSETABLE", "ANSI_NULLS", "ANSI_WARNINGS", "ANSI_PADDING", "ANSI_NULL_DFLT_ON",
      "ANSI_NULL_DFLT_OFF", "ANSI_DEFAULTS", "CONCAT_NULL_YIELDS_NULL", "QUOTED_IDENTIFIER", "ARITHABORT",
      "ARITHIGNORE", "NUMERIC_ROUNDABORT", "TEXTSIZE", "DATEFORMAT", "DATEFIRST", "LANGUAGE", "LOCK_TIMEOUT",
      "IMPLICIT_TRANSACTIONS", "CURSOR_CLOSE_ON_COMMIT", "XACT_ABORT", "NOCOUNT", "TRANSACTION",
      "DEADLOCK_PRIORITY", "ROWCOUNT", "STATISTICS", "SHOWPLAN_ALL", "SHOWPLAN_TEXT", "SHOWPLAN_XML",
      "CONTEXT_INFO", "QUERY_GOVERNOR_COST_LIMIT", "FORCEPLAN", "PARSEONLY", "NOEXEC", "IDENTITY_INSERT",
      "FIPS_FLAGGER", "OFFSETS", "REMOTE_PROC_TRANSACTIONS"
    };

    /// <summary>Batches between GO lines.</summary>
    public static List<List<Tok>> Batches(List<Tok> toks)
    {
      var res = new List<List<Tok>>();
      var cur = new List<Tok>();
      foreach (var t in toks)
      {
        if (t.K == TK.Go) { res.Add(cur); cur = new List<Tok>(); }
        else cur.Add(t);
      }
      res.Add(cur);
      return res;
    }

    public static List<List<Tok>> Statements(List<Tok> toks)
    {
      var res = new List<List<Tok>>();
      int i = 0, n = toks.Count;
      while (i < n)
      {
        if (toks[i].K == TK.Semi) { i++; continue; }
        int end = StatementEnd(toks, i);
        res.Add(toks.GetRange(i, end - i));
        i = end;
      }
      return res;
    }

    static int StatementEnd(List<Tok> toks, int start)
    {
      int n = toks.Count;
      var first = toks[start];
      string kind = first.K == TK.Word ? first.T.ToUpperInvariant() : "";
      string second = start + 1 < n && toks[start + 1].K == TK.Word ? toks[start + 1].T.ToUpperInvariant() : "";
      if (second == "OR" && start + 3 < n && toks[start + 2].Is("ALTER")) second = toks[start + 3].T.ToUpperInvariant();

      // A procedure or function runs to the end of its batch, as in SQL Server; a BEGIN ... END body
      // or a RETURN ( ... ) body ends where it closes.
      if ((kind == "CREATE" || kind == "ALTER") && (second == "PROCEDURE" || second == "PROC" || second == "FUNCTION" || second == "TRIGGER"))
      {
        int depth = 0;
        for (int j = start; j < n; j++)
        {
          var t = toks[j];
          if (t.K == TK.LParen) depth++;
          else if (t.K == TK.RParen) depth--;
          else if (depth == 0 && t.Is("AS") && j + 1 < n)
          {
            var b = toks[j + 1];
            // SQL Server makes every token up to the end of the batch part of the procedure,
            // function or trigger, so statements after this END would belong to the body there but
            // run as separate statements here. A RETURN ( ... ) body on the next line is cut off
            // the same way.
            if (b.Is("BEGIN")) return BlockEnd(toks, j + 1);
            if (b.Is("RETURN") && j + 2 < n && toks[j + 2].K == TK.LParen) return Lexer.MatchParen(toks, j + 2) + 1;
            break;
          }
        }
        return n;
      }
      if (kind == "BEGIN" && !(second == "TRAN" || second == "TRANSACTION")) return start + 1;
      if (kind == "END") return start + 1;

      int d = 0, caseDepth = 0, words = 0;
      bool seenMain = false; // INSERT: its SELECT/VALUES; WITH: its main statement; CREATE VIEW: its SELECT
      for (int j = start; j < n; j++)
      {
        var t = toks[j];
        if (t.K == TK.LParen) { d++; continue; }
        if (t.K == TK.RParen) { d--; continue; }
        if (d > 0) continue;
        if (t.K == TK.Semi) return j;
        if (t.K != TK.Word) { words++; continue; }
        if (t.Is("CASE")) { caseDepth++; continue; }
        if (t.Is("END")) { if (caseDepth > 0) { caseDepth--; continue; } if (j > start) return j; }
        words++;
        if (j == start || !Starters.Contains(t.T)) { if (t.Is("VALUES")) seenMain = true; continue; }
        var prev = toks[j - 1];
        string u = t.T.ToUpperInvariant();
        if (kind == "GRANT" || kind == "DENY" || kind == "REVOKE") continue;
        switch (u)
        {
          case "SELECT":
            if (prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT")) continue;
            if ((kind == "INSERT" || kind == "WITH" || (kind == "CREATE" && second == "VIEW") || kind == "IF") && !seenMain) { seenMain = true; continue; }
            break;
          case "INSERT": case "UPDATE": case "DELETE":
            if (prev.Is("ON")) continue;
            if ((kind == "WITH" || kind == "IF") && !seenMain) { seenMain = true; continue; }
            break;
          case "SET":
            if (prev.IsAny("DELETE", "UPDATE")) continue; // ON DELETE SET NULL
            if (kind == "UPDATE" && j + 1 < n && !(toks[j + 1].K == TK.Word && SetOptions.Contains(toks[j + 1].T)) && toks[j + 1].K != TK.Param) continue;
            break;
          case "DROP": case "ALTER":
            if (kind == "ALTER" && prev.IsName && j >= 2 && (toks[j - 2].Is("TABLE") || toks[j - 2].K == TK.Dot)) continue; // ALTER TABLE t DROP COLUMN
            if (kind == "IF" && !seenMain) { seenMain = true; continue; }
            break;
          case "BEGIN":
            if (prev.Is("AS")) continue;
            break;
          default:
            if (kind == "IF" && !seenMain) { seenMain = true; continue; }
            break;
        }
        return j;
      }
      return n;
    }

    /// <summary>The index after the END that closes the BEGIN at <paramref name="begin"/>.</summary>
    public static int BlockEnd(List<Tok> toks, int begin)
    {
      int depth = 0;
      for (int j = begin; j < toks.Count; j++)
      {
        var t = toks[j];
        if (t.Is("BEGIN") && !(j + 1 < toks.Count && toks[j + 1].IsAny("TRAN", "TRANSACTION"))) depth++;
        else if (t.Is("CASE")) depth++;
        else if (t.Is("END")) { depth--; if (depth == 0) return j + 1; }
      }
      return toks.Count;
    }
  }
}
