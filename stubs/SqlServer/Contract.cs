// Stand-in for Microsoft SQL Server, which can't be had here: the types that the TDS front end
// (Tds*.cs) and the SQL engine over SQLite (Engine*.cs) hand each other.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
  /// <summary>The SQL Server type that a result column is sent as.</summary>
  public enum ColumnType { NVarChar, Int, BigInt, SmallInt, TinyInt, Bit, DateTime, Float, Decimal, VarBinary, UniqueIdentifier }

  public sealed class ResultColumn
  {
    public string Name = "";
    public ColumnType Type = ColumnType.NVarChar;
    /// <summary>Characters for NVarChar, bytes for VarBinary; -1 is (max).</summary>
    public int MaxLength = -1;
    public byte Precision = 18, Scale = 0;
    public bool Nullable = true;
    public bool IsIdentity;
    /// <summary>Base table and column (null for an expression); sent when the session is in browse mode (SET NO_BROWSETABLE ON).</summary>
    public string BaseTable, BaseColumn;
    /// <summary>Part of the base table's primary key.</summary>
    public bool IsKey;
  }

  /// <summary>One result of a batch: a result set (Columns not null) or a row count of a DML statement.</summary>
  public sealed class StatementResult
  {
    public List<ResultColumn> Columns;
    /// <summary>Values as .NET objects (string, int, long, short, byte, bool, DateTime, double, decimal, byte[], Guid) or DBNull.Value.</summary>
    public List<object[]> Rows;
    /// <summary>Rows affected by INSERT/UPDATE/DELETE, or rows returned by a SELECT; null where none (DDL, SET).</summary>
    public int? RowCount;
    /// <summary>NO_BROWSETABLE was ON when this SELECT ran: send its browse metadata (see the note at the bottom).</summary>
    public bool Browse;
  }

  /// <summary>A parameter of sp_executesql or of an RPC call, already decoded from its TDS type.</summary>
  public sealed class SqlParam
  {
    public string Name;   // with the leading '@'
    public object Value;  // .NET value or DBNull.Value
    public bool IsOutput;
  }

  /// <summary>An error that the client sees as a SqlException.</summary>
  public sealed class SqlErrorException : Exception
  {
    public int Number; public byte Class;
    public SqlErrorException(int number, string message, byte severity = 16) : base(message) { Number = number; Class = severity; }
  }

  // The engine side implements, in Engine*.cs:
  //   public sealed class Engine
  //     public Engine(string sqliteFile, string firstLogin, string firstPassword)
  //     public bool CheckLogin(string login, string password)          // false: the front end answers error 18456
  //     public Session OpenSession(string login, string database)      // database: LOGIN7's database, may be empty
  //   public sealed class Session : IDisposable
  //     public List<StatementResult> ExecuteBatch(string sql, IList<SqlParam> parameters)  // SQL batch, or sp_executesql's statement
  //     public List<StatementResult> ExecuteProcedure(string name, IList<SqlParam> parameters)
  //     public void BeginTransaction(); public void Commit(); public void Rollback();
  //     public bool InTransaction { get; }
  //     public bool BrowseMode { get; }   // SET NO_BROWSETABLE ON seen in this session
  //     public void Reset();              // pooled connection reset: roll back, clear SET options
  //     public string Database { get; }
  // Each throws SqlErrorException for a failing statement.
}

// Note (engine side): StatementResult.Browse was added. SqlClient's CommandBehavior.KeyInfo sends
// "SET FMTONLY OFF; SET NO_BROWSETABLE ON;select ... SET NO_BROWSETABLE OFF;" as ONE batch when the
// command has no parameters, so Session.BrowseMode is already off again when ExecuteBatch returns;
// Browse tells, for each result set, whether browse mode was on when it was produced. BaseTable,
// BaseColumn and IsKey are filled whether or not it was on.
