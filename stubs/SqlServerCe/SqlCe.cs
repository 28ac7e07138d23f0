// Replaces SQL Server Compact (System.Data.SqlServerCe), which can't be had here: the classes that
// DataEngine calls, doing the work on a SQLite file through Mono.Data.Sqlite.
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
  public sealed class SqlCeConnection : DbConnection
  {
    internal readonly SqliteConnection Inner;

    public SqlCeConnection(string connectionString) { Inner = new SqliteConnection(connectionString); }

    public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
    public override string Database { get { return Inner.Database; } }
    public override string DataSource { get { return Inner.DataSource; } }
    public override string ServerVersion { get { return Inner.ServerVersion; } }
    public override ConnectionState State { get { return Inner.State; } }
    public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
    public override void Open() { Inner.Open(); }
    public override void Close() { Inner.Close(); }

    public new SqlCeTransaction BeginTransaction() { return new SqlCeTransaction(this, Inner.BeginTransaction()); }
    /// <summary>
    /// The requested isolation level is ignored here, and the transaction is whatever the
    /// parameterless SQLite call starts, whereas SQL Server Compact starts its transaction at the
    /// level passed in.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return BeginTransaction(); }
    protected override DbCommand CreateDbCommand() { return new SqlCeCommand("", this); }

    protected override void Dispose(bool disposing)
    {
      if (disposing) { Inner.Dispose(); }
      base.Dispose(disposing);
    }
  }

  public sealed class SqlCeTransaction : DbTransaction
  {
    readonly SqlCeConnection _connection;
    internal readonly SqliteTransaction Inner;

    internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner) { _connection = connection; Inner = inner; }

    public new SqlCeConnection Connection { get { return _connection; } }
    protected override DbConnection DbConnection { get { return _connection; } }
    public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
    public override void Commit() { Inner.Commit(); }
    public override void Rollback() { Inner.Rollback(); }
  }

  public sealed class SqlCeCommand : DbCommand
  {
    readonly SqliteCommand _inner = new SqliteCommand();
    readonly SqlCeParameterCollection _parameters;
    SqlCeConnection _connection;
    SqlCeTransaction _transaction;

    public SqlCeCommand(string commandText, SqlCeConnection connection)
    {
      _parameters = new SqlCeParameterCollection(_inner.Parameters);
      CommandText = commandText;
      Connection = connection;
    }

    public override string CommandText { get { return _inner.CommandText; } set { _inner.CommandText = value; } }
    public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
    /// <summary>
    /// CommandType is only stored and never reaches the SQLite command, so every command runs as
    /// plain text and the property reads as 0 until set, whereas SQL Server Compact defaults to
    /// Text and runs a TableDirect command as a read of the named table.
    /// </summary>
    public override CommandType CommandType { get; set; }
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }

    public new SqlCeConnection Connection
    {
      get { return _connection; }
      set { _connection = value; _inner.Connection = value == null ? null : value.Inner; }
    }
    protected override DbConnection DbConnection { get { return Connection; } set { Connection = (SqlCeConnection)value; } }

    public new SqlCeTransaction Transaction
    {
      get { return _transaction; }
      set { _transaction = value; _inner.Transaction = value == null ? null : value.Inner; }
    }
    protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (SqlCeTransaction)value; } }

    public new SqlCeParameterCollection Parameters { get { return _parameters; } }
    protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
    protected override DbParameter CreateDbParameter() { return new SqlCeParameter(_inner.CreateParameter()); }

    public override void Cancel() { _inner.Cancel(); }
    public override void Prepare() { _inner.Prepare(); }
    public override int ExecuteNonQuery() { return _inner.ExecuteNonQuery(); }
    public override object ExecuteScalar() { return _inner.ExecuteScalar(); }

    public new SqlCeDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
    public new SqlCeDataReader ExecuteReader(CommandBehavior behavior) { return new SqlCeDataReader(_inner.ExecuteReader(behavior), behavior); }
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }

    protected override void Dispose(bool disposing)
    {
      if (disposing) { _inner.Dispose(); }
      base.Dispose(disposing);
    }
  }

  public sealed class SqlCeParameter : DbParameter
  {
    internal readonly SqliteParameter Inner;

    internal SqlCeParameter(SqliteParameter inner) { Inner = inner; }

    public override DbType DbType { get { return Inner.DbType; } set { Inner.DbType = value; } }
    public override ParameterDirection Direction { get { return Inner.Direction; } set { Inner.Direction = value; } }
    public override bool IsNullable { get { return Inner.IsNullable; } set { Inner.IsNullable = value; } }
    public override string ParameterName { get { return Inner.ParameterName; } set { Inner.ParameterName = value; } }
    public override int Size { get { return Inner.Size; } set { Inner.Size = value; } }
    public override string SourceColumn { get { return Inner.SourceColumn; } set { Inner.SourceColumn = value; } }
    public override bool SourceColumnNullMapping { get { return Inner.SourceColumnNullMapping; } set { Inner.SourceColumnNullMapping = value; } }
    public override DataRowVersion SourceVersion { get { return Inner.SourceVersion; } set { Inner.SourceVersion = value; } }
    public override object Value { get { return Inner.Value; } set { Inner.Value = value; } }
    public override void ResetDbType() { Inner.ResetDbType(); }
  }

  public sealed class SqlCeParameterCollection : DbParameterCollection
  {
    readonly SqliteParameterCollection _inner;
    readonly ArrayList _items = new ArrayList();

    internal SqlCeParameterCollection(SqliteParameterCollection inner) { _inner = inner; }

    public SqlCeParameter AddWithValue(string parameterName, object value)
    {
      SqlCeParameter p = new SqlCeParameter(_inner.AddWithValue(parameterName, value));
      _items.Add(p);
      return p;
    }

    public override int Add(object value)
    {
      _inner.Add(((SqlCeParameter)value).Inner);
      return _items.Add(value);
    }

    public override void AddRange(Array values) { foreach (object v in values) { Add(v); } }
    public override void Clear() { _inner.Clear(); _items.Clear(); }
    public override bool Contains(object value) { return _items.Contains(value); }
    public override bool Contains(string value) { return IndexOf(value) >= 0; }
    public override void CopyTo(Array array, int index) { _items.CopyTo(array, index); }
    public override int Count { get { return _items.Count; } }
    public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    public override int IndexOf(object value) { return _items.IndexOf(value); }

    public override int IndexOf(string parameterName)
    {
      for (int i = 0; i < _items.Count; i++)
      {
        if (string.Compare(((SqlCeParameter)_items[i]).ParameterName, parameterName, true) == 0) { return i; }
      }
      return -1;
    }

    public override void Insert(int index, object value) { _inner.Insert(index, ((SqlCeParameter)value).Inner); _items.Insert(index, value); }
    public override bool IsFixedSize { get { return false; } }
    public override bool IsReadOnly { get { return false; } }
    public override bool IsSynchronized { get { return false; } }
    public override void Remove(object value) { _inner.Remove(((SqlCeParameter)value).Inner); _items.Remove(value); }
    public override void RemoveAt(int index) { Remove(_items[index]); }
    public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
    public override object SyncRoot { get { return _items.SyncRoot; } }
    protected override DbParameter GetParameter(int index) { return (DbParameter)_items[index]; }
    protected override DbParameter GetParameter(string parameterName) { return GetParameter(IndexOf(parameterName)); }
    protected override void SetParameter(int index, DbParameter value) { RemoveAt(index); Insert(index, value); }
    protected override void SetParameter(string parameterName, DbParameter value) { SetParameter(IndexOf(parameterName), value); }
  }

  public sealed class SqlCeDataReader : DbDataReader
  {
    readonly SqliteDataReader _inner;
    readonly CommandBehavior _behavior;

    internal SqlCeDataReader(SqliteDataReader inner, CommandBehavior behavior) { _inner = inner; _behavior = behavior; }

    public override object this[int ordinal] { get { return _inner[ordinal]; } }
    public override object this[string name] { get { return _inner[name]; } }
    public override int Depth { get { return _inner.Depth; } }
    public override int FieldCount { get { return _inner.FieldCount; } }
    public override bool HasRows { get { return _inner.HasRows; } }
    public override bool IsClosed { get { return _inner.IsClosed; } }
    public override int RecordsAffected { get { return _inner.RecordsAffected; } }
    public override bool GetBoolean(int ordinal) { return _inner.GetBoolean(ordinal); }
    public override byte GetByte(int ordinal) { return _inner.GetByte(ordinal); }
    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
    public override char GetChar(int ordinal) { return _inner.GetChar(ordinal); }
    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
    public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
    public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }
    public override decimal GetDecimal(int ordinal) { return _inner.GetDecimal(ordinal); }
    public override double GetDouble(int ordinal) { return _inner.GetDouble(ordinal); }
    public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
    public override Type GetFieldType(int ordinal) { return _inner.GetFieldType(ordinal); }
    public override float GetFloat(int ordinal) { return _inner.GetFloat(ordinal); }
    public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
    public override short GetInt16(int ordinal) { return _inner.GetInt16(ordinal); }
    public override int GetInt32(int ordinal) { return _inner.GetInt32(ordinal); }
    public override long GetInt64(int ordinal) { return _inner.GetInt64(ordinal); }
    public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
    public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
    /// <summary>
    /// Key and unique columns are reported only under CommandBehavior.KeyInfo, as SQL Server's
    /// providers do, so that DataTable.Load sets a primary key only when key information was asked for.
    /// </summary>
    public override DataTable GetSchemaTable()
    {
      DataTable schema = _inner.GetSchemaTable();
      if ((_behavior & CommandBehavior.KeyInfo) == 0)
      {
        foreach (DataRow row in schema.Rows)
        {
          row["IsKey"] = false;
          row["IsUnique"] = false;
        }
      }
      return schema;
    }
    public override string GetString(int ordinal) { return _inner.GetString(ordinal); }
    public override object GetValue(int ordinal) { return _inner.GetValue(ordinal); }
    public override int GetValues(object[] values) { return _inner.GetValues(values); }
    public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
    public override bool NextResult() { return _inner.NextResult(); }
    public override bool Read() { return _inner.Read(); }
    public override void Close() { _inner.Close(); }
  }
}
