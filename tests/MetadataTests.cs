/*
 * Exercises the metadata layer against a live database: each test instance creates its own table,
 * then writes rows straight into MDTables, MDFields, MDParameters, MDImageList and Contacts, and
 * checks what MetadataCache, MetadataTable and AdvancedDataEngine make of them. The engine and the
 * cache share one connection, so rows written through _engine are what the cache reads. Field
 * lists, sum fields and action roles come from MDTables and MDFields. Defaults, equations and the
 * caption format apply on new rows and on save. Sync adds and drops metadata rows, and parameters,
 * role checks, stored images and event-log comments are covered as well.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SYTAREX.Data;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Jobs M1 to M4: MetadataCache, MetadataTable and AdvancedDataEngine on the SQL Server stand-in.</summary>
  public class MetadataTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own engine, cache and
    /// table name, and the metadata rows keyed by that name do not leak between tests.
    /// </summary>
    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();
    readonly MetadataCache _cache;
    readonly string _table = Server.UniqueName("Part");

    public MetadataTests()
    {
      // The cache wraps the same engine that writes the metadata rows below, so the tests need no
      // second connection.
      _cache = new MetadataCache(_engine);
      // The table has ten columns; M2 counts exactly this many MDFields rows after a sync, so
      // adding or removing a column here changes that assertion.
      _engine.ExecuteNonQuery("create table " + _table + " (UUID nvarchar(48) primary key, FirstName nvarchar(50), LastName nvarchar(50)," +
                              " Caption nvarchar(100), Qty int, Price float, Total float, Owner nvarchar(255), Created datetime, Note nvarchar(50))");
    }

    /// <summary>
    /// The caption is always "Parts" and CaptionFieldName always "Caption", so in M3 the formatted
    /// caption is written into the Caption column.
    /// </summary>
    void AddTable(string captionFormat, string sumFields, string actionRoles)
    {
      _engine.ExecuteNonQuery("insert into MDTables (TableName, Caption, CaptionFieldName, CaptionFormat, SumFields, ActionRoles) values (@T, @C, @F, @CF, @S, @A)",
                              _table, "Parts", "Caption", captionFormat, sumFields, actionRoles);
    }

    /// <summary>
    /// The arguments fill the @ names in the order they appear, and each field's caption is its
    /// name plus "!", which M1 checks.
    /// </summary>
    void AddField(string name, int ordinal, bool filter, bool column, string formType, string defaultValue, string equation)
    {
      _engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName, Ordinal, Caption, ShowFilter, ShowColumn, FormFieldType, DefaultValue, Equation)" +
                              " values (@T, @N, @O, @C, @SF, @SC, @FT, @D, @E)", _table, name, ordinal, name + "!", filter, column, formType, defaultValue, equation);
    }

    [Fact]
    public void M1_TableAndFieldsFromMetadataRows()
    {
      // SumFields is a comma list with a space after the comma, and ActionRoles takes the form
      // "action:role,role".
      AddTable("", "Total, Qty", "Edit:DBAdmin,Clerk");
      // Fields() sorts by Ordinal, so -1, 1 and 2 give UUID, FirstName, Qty. UUID is still left
      // out of the filter, table and dialog lists, even though both of its flags are true.
      AddField("UUID", -1, true, true, "", null, null);
      AddField("Qty", 2, true, false, "SYTAREX.DataUI.FormPageFields.FieldNumeric", null, null);
      AddField("FirstName", 1, false, true, "SYTAREX.DataUI.FormPageFields.FieldText", null, null);

      MetadataTable t = _cache.Table(_table);
      Assert.Same(_cache, t.Metadata);
      Assert.Equal("Parts", t.Caption);
      Assert.Equal(new[] { "UUID", "FirstName", "Qty" }, t.Fields().Select(f => f.Name));
      Assert.Equal("Qty!", t.Field("Qty").Caption);
      // Only the fields with a FormFieldType appear in DialogFields, in ordinal order;
      // GetSumFieldsList trims the space after the comma.
      Assert.Equal(new[] { "Qty" }, t.FilterFields().Select(f => f.Name));
      Assert.Equal(new[] { "FirstName" }, t.TableFields().Select(f => f.Name));
      Assert.Equal(new[] { "FirstName", "Qty" }, t.DialogFields().Cast<MetadataField>().Select(f => f.Name));
      Assert.Equal(new[] { "Total", "Qty" }, t.GetSumFieldsList());
      Assert.Equal(new[] { "DBAdmin", "Clerk" }, t.GetActionRoles("Edit"));

      // The changed caption is only asserted after RefreshCache has reread the metadata.
      _engine.ExecuteNonQuery("update MDTables set Caption=@C where TableName=@T", "Spares", _table);
      _cache.RefreshCache();
      Assert.Equal("Spares", _cache.Table(_table).Caption);

      // An MDTables row without CaptionFieldName (an older schema) saves.
      MetadataTable older = MetadataTable.MetadataLoad(_engine, _table);
      // Dropping the column from the loaded row's table makes MetadataSave run without
      // CaptionFieldName, and the Caption update must still reach the database.
      older._dr.Table.Columns.Remove("CaptionFieldName");
      older.Caption = "Older";
      older.MetadataSave(_cache);
      Assert.Equal("Older", _engine.ExecuteRowReader("select Caption from MDTables where TableName=@T", "MDTables", _table)["Caption"]);
    }

    [Fact]
    public void M2_SyncTableMetadataAddsAndDropsRows()
    {
      // The first sync writes an MDTables row whose Plural is the table name plus "s", and one
      // MDFields row for each of the ten columns.
      _cache.SyncTableMetadata(_table, false);
      Assert.Equal(_table + "s", _engine.ExecuteRowReader("select Plural from MDTables where TableName=@T", "MDTables", _table)["Plural"]);
      Assert.Equal(10, _engine.ExecuteTableReader("select * from MDFields where TableName=@T", "MDFields", _table).Rows.Count);

      // After Note is dropped from the table, a second sync removes its MDFields row, which leaves
      // 9.
      _engine.ExecuteNonQuery("alter table " + _table + " drop column Note");
      _cache.SyncTableMetadata(_table, false);
      DataTable fields = _engine.ExecuteTableReader("select FieldName from MDFields where TableName=@T", "MDFields", _table);
      Assert.Equal(9, fields.Rows.Count);
      Assert.DoesNotContain(fields.Rows.Cast<DataRow>(), r => (string)r["FieldName"] == "Note");
    }

    [Fact]
    public void M3_NewRowDefaultsAndMetadataAwareSave()
    {
      // This contact links the engine's UserName to the full name "Sam Admin", and %userfullname%
      // resolves to that name on the new row.
      _engine.ExecuteNonQuery("insert into Contacts (UUID, FullName, UserName) values (@U, @F, @N)", DataEngine.NewUUID(), "Sam Admin", _engine.UserName);
      // The caption format builds "Ann Lee" from FirstName and LastName on save.
      AddTable("{FirstName} {LastName}", "", "");
      AddField("Owner", 1, false, false, "", "%userfullname%", null);
      AddField("Created", 2, false, false, "", "%now%", null);
      // With Qty 3 and Price 2.5 the equation gives 3 * 2.5 + 3 = 10.5, which is checked after the
      // save.
      AddField("Total", 3, false, false, "", null, "{Qty} * {Price} + {Qty}");
      AddField("Note", 4, false, false, "", null, null);
      AddField("LastName", 5, false, false, "", "%username%", null);

      // NewDataRow fills in the defaults: %userfullname% gives "Sam Admin", %username% gives
      // UserName, and %now% gives a time within the last minute.
      DataRow row = _cache.NewDataRow(_table);
      Assert.Equal("Sam Admin", row["Owner"]);
      Assert.Equal(_engine.UserName, row["LastName"]);
      Assert.InRange((DateTime)row["Created"], DateTime.Now.AddMinutes(-1), DateTime.Now);
      row["FirstName"] = "Ann"; row["LastName"] = "Lee"; row["Qty"] = 3; row["Price"] = 2.5; row["Note"] = "keep";
      // Update works out Caption and Total before writing; Note has no equation, so it keeps the
      // typed value.
      _cache.Update(row);

      DataRow saved = _engine.OpenRecord(_table, (string)row["UUID"]);
      Assert.Equal("Ann Lee", saved["Caption"]);
      Assert.Equal(10.5, saved["Total"]);
      Assert.Equal("keep", saved["Note"]);
      Assert.Equal(3, saved["Qty"]);
      // Once Qty is null the equation saves DBNull into Total and does not fail.
      row["Qty"] = DBNull.Value;
      _cache.Update(row);
      Assert.Equal(DBNull.Value, _engine.OpenRecord(_table, (string)row["UUID"])["Total"]);
      // The table holds only this record, so deleting row 0 and passing the DataTable to Update
      // removes it.
      DataTable rows = _engine.ExecuteTableReader("select * from " + _table, _table);
      rows.Rows[0].Delete();
      _cache.Update(rows);
      Assert.Null(_engine.OpenRecord(_table, (string)row["UUID"]));
    }

    [Fact]
    public void M4_ParametersRolesImagesAndEventLog()
    {
      // GetParameterValue looks a row up by Name; for a name with no row it returns the default it
      // was given, here "off".
      _engine.ExecuteNonQuery("insert into MDParameters (Name, Value) values (@N, @V)", _table, "on");
      Assert.Equal("on", _engine.GetParameterValue(_table));
      Assert.Equal("off", _engine.GetParameterValue(_table + "x", "off"));

      // Separate actions are split by ";" and each one lists its roles after ":".
      AddTable("", "", "Add:db_datareader;Delete:DBAdmin");
      string user = Server.UniqueName("u");
      _engine.LoginCreate(user, "Pw#" + user);
      // A second engine logs in as the new login, and the role check runs for that connection: Add
      // is expected to be granted and Delete refused.
      AdvancedDataEngine userEngine = new AdvancedDataEngine();
      userEngine.Connect(new SqlConnectionStringBuilder(Server.ConnectionString) { UserID = user, Password = "Pw#" + user }.ConnectionString, true);
      Assert.True(userEngine.ActionRoleGranted(_cache.Table(_table), "Add"));
      Assert.False(userEngine.ActionRoleGranted(_cache.Table(_table), "Delete"));

      // A 3 x 2 PNG is stored under the table name, and MetaImageList must decode it back to the
      // same size.
      MemoryStream png = new MemoryStream();
      new Bitmap(3, 2).Save(png, ImageFormat.Png);
      _engine.ExecuteNonQuery("insert into MDImageList (ImageKey, ImageValue) values (@K, @V)", _table, png.ToArray());
      Assert.Equal(new Size(3, 2), _engine.MetaImageList.Image(_table).Size);

      // The comment is logged under a fresh UUID that has no record behind it, and the row carries
      // the engine's UserName.
      string uuid = DataEngine.NewUUID();
      _engine.EventLogAddComment(uuid, "Note", "checked");
      DataRow log = _engine.ExecuteRowReader("select * from EventLog where RecordUUID=@U", "EventLog", uuid);
      Assert.Equal("checked", log["Comment"]);
      Assert.Equal(_engine.UserName, log["UserName"]);
    }
  }
}
