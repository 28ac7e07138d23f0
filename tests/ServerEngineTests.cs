/*
 * Tests DataEngine connection, positional-parameter queries, schema, saving, transactions and the
 * query cache. Each test instance creates a uniquely named table with UUID, Name and Qty columns.
 * Insert relies on NewDataRow to fill the UUID and on UpdateDataRow to write the row. Count reads
 * the row count through ExecuteRowReader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SYTAREX.Data;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Jobs D1, D3 to D8 of DataEngine on the SQL Server stand-in.</summary>
  public class ServerEngineTests
  {
    readonly DataEngine _engine = Server.Connect<DataEngine>();
    readonly string _table = Server.UniqueName("Item");

    public ServerEngineTests()
    {
      _engine.ExecuteNonQuery("create table " + _table + " (UUID nvarchar(48) primary key, Name nvarchar(50), Qty int)");
    }

    DataRow Insert(string name, int qty)
    {
      DataRow row = _engine.NewDataRow(_table);
      row["Name"] = name;
      row["Qty"] = qty;
      _engine.UpdateDataRow(row);
      return row;
    }

    int Count()
    {
      // The empty second argument passes no table name, only the query.
      return (int)_engine.ExecuteRowReader("select count(*) from " + _table, "")[0];
    }

    [Fact]
    public void D1_ConnectAndLoginRefused()
    {
      Assert.True(_engine.Connected);
      Assert.Equal("SYTAREX", _engine.CatalogName);
      Assert.Equal("sa", _engine.UserName);
      // CatalogFullName joins the catalog and server names with " @ ".
      Assert.Equal(_engine.CatalogName + " @ " + _engine.ServerName, _engine.CatalogFullName);

      // Altering the password makes the login fail. Connect with true throws SqlException, while
      // without it a "Connection Error" box appears and Connect returns false.
      string bad = Server.ConnectionString.Replace("Password=", "Password=x");
      Assert.Throws<SqlException>(() => new DataEngine().Connect(bad, true));
      bool connected = true;
      Assert.Equal("Connection Error", Server.DismissDialogs(() => connected = new DataEngine().Connect(bad)));
      Assert.False(connected);
    }

    [Fact]
    public void D3_QueriesWithPositionalParameters()
    {
      Insert("Bolt", 3);
      Insert("Nut", 5);
      // Values bind to parameters in order of appearance, not by name, so @Qty is 7 and @Name is
      // "Nut". The call returns one affected row.
      Assert.Equal(1, _engine.ExecuteNonQuery("update " + _table + " set Qty=@Qty where Name=@Name", 7, "Nut"));
      Assert.Equal(2, _engine.OpenQuery("select * from " + _table).Rows.Count);
      // The table name comes before the parameter values. Nut matches Qty 7 > 4, and Bolt matches
      // by name.
      DataTable dt = _engine.ExecuteTableReader("select Name from " + _table + " where Qty > @Min or Name = @Name order by Name", _table, 4, "Bolt");
      Assert.Equal(new[] { "Bolt", "Nut" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
      Assert.Equal(7, _engine.ExecuteRowReader("select Qty from " + _table + " where Name=@Name", _table, "Nut")["Qty"]);
      // When no row matches, the result is null.
      Assert.Null(_engine.ExecuteRowReader("select Qty from " + _table + " where Name=@Name", _table, "Washer"));

      // Each call lets go of the connection it opened, so a pool of two (one held by Connect) serves them all.
      DataEngine pooled = new DataEngine();
      // With at most two pooled connections and a two-second timeout, any call that held its
      // connection would make a later call time out.
      pooled.Connect(Server.ConnectionString + ";Max Pool Size=2;Connect Timeout=2", true);
      for (int i = 0; i < 2; i++)
      {
        pooled.OpenQuery("select * from " + _table);
        pooled.ExecuteNonQuery("update " + _table + " set Qty=Qty");
        pooled.ExecuteTableReader("select * from " + _table, _table);
        pooled.OpenTable("select * from " + _table);
        pooled.InsertDataRow(pooled.NewDataRow(_table), null);
      }
    }

    [Fact]
    public void D4_D5_D6_SchemaSaveAndOpenRecord()
    {
      DataTable schema = _engine.TableSchema(_table);
      // TableSchema returns the columns and primary key with no data rows.
      Assert.Empty(schema.Rows);
      Assert.Equal("UUID", schema.PrimaryKey.Single().ColumnName);

      DataRow row = Insert("Bolt", 3);
      DataRow record = _engine.OpenRecord(_table, (string)row["UUID"]);
      Assert.Equal("UUID", record.Table.PrimaryKey.Single().ColumnName);
      record["Qty"] = 4;
      List<string> changed;
      // ChangedFields names only the columns whose values differ, here just Qty.
      Assert.True(_engine.ChangedFields(record, out changed));
      Assert.Equal(new[] { "Qty" }, changed);
      _engine.UpdateDataRow(record);
      Assert.Equal(4, _engine.OpenRecord(_table, (string)row["UUID"])["Qty"]);

      record.Delete();
      _engine.UpdateDataRow(record);
      Assert.Null(_engine.OpenRecord(_table, (string)row["UUID"]));
    }

    [Fact]
    public void D5_TableSavedInRolledBackTransaction()
    {
      // Clone copies the schema and key without rows. NewDataRow(table) supplies each UUID.
      DataTable table = _engine.TableSchema(_table).Clone();
      for (int i = 0; i < 3; i++) { DataRow r = _engine.NewDataRow(table); r["Qty"] = i; table.Rows.Add(r); }
      System.Collections.Generic.List<int> progress = new System.Collections.Generic.List<int>();
      _engine.ProgressMessage += progress.Add;
      IDbTransaction tx = _engine.BeginTransaction();
      _engine.UpdateDataTable(table, tx);
      // Inside the transaction, the update sees the three uncommitted rows.
      Assert.Equal(3, _engine.ExecuteNonQuery(tx, "update " + _table + " set Name=@Name", "x"));
      // Reusing an existing UUID violates the primary key.
      Assert.ThrowsAny<System.Data.Common.DbException>(() => _engine.ExecuteNonQuery(tx, "insert into " + _table + " (UUID) values (@U)", table.Rows[0]["UUID"]));
      tx.Rollback();
      // ProgressMessage reports a percentage per saved row: 1/3 → 33, 2/3 → 66, 3/3 → 100.
      Assert.Equal(new[] { 33, 66, 100 }, progress);
      Assert.Equal(0, Count());
    }

    [Fact]
    public void D7_QueryCacheFilteredAndFlushedOnSave()
    {
      Insert("Bolt", 3);
      Insert("Nut", 5);
      string key = "items" + _table;
      // The cached view applies the filter and sort: both rows have Qty > 2, listed by Name
      // descending.
      DataView dv = _engine.QueryCache(key, "select * from " + _table, _table, "Qty > 2", "Name desc");
      Assert.Equal(new[] { "Nut", "Bolt" }, dv.Cast<DataRowView>().Select(r => (string)r["Name"]));
      _engine.QueryCache(key + "all", "select * from " + _table, _table);
      Insert("Washer", 1);
      // Saving a row through UpdateDataRow clears both cached queries for the table. Without a
      // filter, all three rows come back.
      Assert.Equal(3, _engine.QueryCache(key, "select * from " + _table, _table).Count);
      Assert.Equal(3, _engine.QueryCache(key + "all", "select * from " + _table, _table).Count);
      _engine.ExecuteNonQuery("delete from " + _table);
      // A plain ExecuteNonQuery delete leaves the cache stale until FlushInMemoryCache.
      Assert.Equal(3, _engine.QueryCache(key, "select * from " + _table, _table).Count);
      _engine.FlushInMemoryCache();
      Assert.Equal(0, _engine.QueryCache(key, "select * from " + _table, _table).Count);
    }
  }
}
