/*
 * Runs DataEngine in its local mode against a database file in the temp folder. xUnit builds the
 * class once per test, so each test gets a fresh file with an Items table keyed by UUID, and
 * Dispose deletes the file. One test walks a row through insert, update, direct SQL and delete.
 * The other shows that a rollback undoes an insert made on the transaction.
 */
using System;
using System.Data;
using System.IO;
using SYTAREX.Data;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Jobs D2, D4 and D5 on a local database file (the SQL Server Compact replacement).</summary>
  public class LocalEngineTests : IDisposable
  {
    /// <summary>
    /// A GUID in the file name gives each test instance its own file.
    /// </summary>
    readonly string _file = Path.Combine(Path.GetTempPath(), "sytarex-" + Guid.NewGuid().ToString("N") + ".sdf");
    readonly DataEngine _engine = new DataEngine();

    public LocalEngineTests()
    {
      _engine.ConnectionType = DataEngine.ConnectionTypes.Local;
      Assert.True(_engine.Connect("Data Source=" + _file, true));
      _engine.ExecuteNonQuery("create table Items (UUID nvarchar(48) primary key, Name nvarchar(50), Qty int)");
    }

    public void Dispose()
    {
      File.Delete(_file);
    }

    int CountItems()
    {
      // count(*) comes back as the only column of the single row; Convert copes with whatever
      // integer type the provider returns.
      return Convert.ToInt32(_engine.ExecuteRowReader("select count(*) from Items", "Items")[0]);
    }

    [Fact]
    public void SchemaNewRowInsertUpdateDelete()
    {
      DataTable schema = _engine.TableSchema("Items");
      Assert.Equal("UUID", schema.PrimaryKey[0].ColumnName);

      DataRow row = _engine.NewDataRow("Items");
      Assert.True(DataEngine.IsUUID((string)row["UUID"]));
      row["Name"] = "Bolt";
      row["Qty"] = 3;
      _engine.UpdateDataRow(row);
      // After saving, the row's changes are accepted, so the next UpdateDataRow sends an update
      // rather than a second insert.
      Assert.Equal(DataRowState.Unchanged, row.RowState);

      row["Name"] = "Nut";
      _engine.UpdateDataRow(row);
      // The positional values bind in order of appearance: @UUID to the row's key and @Qty to 3.
      DataRow read = _engine.ExecuteRowReader("select * from Items where UUID=@UUID and Qty=@Qty", "Items", row["UUID"], 3);
      Assert.Equal("Nut", read["Name"]);
      // A null value binds as DBNull and clears Name; exactly one row is affected.
      Assert.Equal(1, _engine.ExecuteNonQuery((IDbTransaction)null, "update Items set Name=@N where UUID=@U", null, row["UUID"]));
      Assert.Equal(DBNull.Value, _engine.OpenRecord("Items", (string)row["UUID"])["Name"]);

      // The row's own change to "Nut" was accepted when it was saved, so nothing is pending even
      // though the database value now differs.
      Assert.False(_engine.HasFieldChanged(row, "Name"));
      row.Delete();
      _engine.UpdateDataRow(row);
      Assert.Equal(0, CountItems());
    }

    [Fact]
    public void RolledBackTransactionLeavesNoRow()
    {
      DataRow row = _engine.NewDataRow("Items");
      row["Name"] = "Washer";
      IDbTransaction tx = _engine.BeginTransaction();
      _engine.UpdateDataRow(row, tx);
      // Inserting the same UUID again on the same transaction breaks the primary key, which shows
      // the first insert went through on tx.
      Assert.ThrowsAny<System.Data.Common.DbException>(() => _engine.ExecuteNonQuery(tx, "insert into Items (UUID) values (@U)", row["UUID"]));
      tx.Rollback();
      // The rollback also removes the row that UpdateDataRow wrote, leaving the table empty.
      Assert.Equal(0, CountItems());
    }
  }
}
