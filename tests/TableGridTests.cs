/*
 * Integration tests that build a real table and its metadata rows, host a TableGrid on a shown
 * form, then drive the grid through its toolbar and status-bar items and check the listed rows,
 * the status labels and the database contents. The constructor creates a fresh table with three
 * rows (Ann 10 Open, Bob 2.5 Closed, Cid 7 Open) and its MDTables and MDFields rows. Each test
 * sets TableName and any criteria or parent link before Init, then Requery. Clicks that raise a
 * modal dialog run inside OnDialog, which answers the dialog from a timer while the click blocks.
 * Rows reads the inner list after forcing it to sync.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SYTAREX.DataUI;
using SYTAREX.UI.SuperList;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Jobs F3 (TableGrid) and F5 (frmFind), on the SQL Server stand-in under Xvfb.</summary>
  public class TableGridTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance for each Fact, so each test gets its own engine connection,
    /// table, form and grid.
    /// </summary>
    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();
    /// <summary>
    /// A unique name keeps the tables of different tests and runs apart.
    /// </summary>
    readonly string _table = Server.UniqueName("Ord");
    readonly Form _form = new Form();
    readonly TableGrid _grid = new TableGrid { Dock = DockStyle.Fill };
    /// <summary>
    /// Bob's UUID is kept so tests can select, delete and clone that one row.
    /// </summary>
    readonly string _bob = DataEngine.NewUUID();

    public TableGridTests()
    {
      _engine.ExecuteNonQuery("create table " + _table + " (UUID nvarchar(48) primary key, Customer nvarchar(50), Amount float, Status nvarchar(20))");
      // SumFields names Amount, which is what the lblSum label reports. The parameters bind by
      // position, so @T takes _table.
      _engine.ExecuteNonQuery("insert into MDTables (TableName, Caption, Singular, Plural, SumFields, SecondaryKeyField) values (@T, 'Orders', 'Order', 'Orders', 'Amount', 'Customer')", _table);
      AddFields(_table);
      // Amounts 10, 2.5 and 7 sum to 19.5, and the two Open rows sum to 17.
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID, Customer, Amount, Status) values (@U, 'Ann', 10, 'Open')", DataEngine.NewUUID());
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID, Customer, Amount, Status) values (@U, 'Bob', 2.5, 'Closed')", _bob);
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID, Customer, Amount, Status) values (@U, 'Cid', 7, 'Open')", DataEngine.NewUUID());
      _form.Controls.Add(_grid);
      _form.Size = new System.Drawing.Size(900, 500);
      // Showing the form lets the grid create its child controls, so the tests can find and click
      // them.
      _form.Show();
    }

    public void Dispose()
    {
      _form.Dispose();
    }

    void AddFields(string table)
    {
      foreach (string f in new[] { "Customer", "Amount", "Status" })
        _engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName, Caption, ShowColumn, ShowFilter, GridFormat) values (@T, @F, @F, 1, @S, @G)",
                                table, f, f != "Amount", f == "Amount" ? "f1" : null);
    }

    static string[] Rows(TableGrid grid)
    {
      // Finds the inner list by name anywhere under the grid; indexing [0] throws if it is absent.
      SuperListView list = (SuperListView)grid.Controls.Find("lstTable", true)[0];
      // Flushes pending item changes so Items reflects the latest Requery.
      list.Items.SynchroniseWithUINow();
      // Customer names come back sorted, so assertions don't depend on the grid's display order.
      return list.Items.ToArray().Select(o => ((DataRowView)o)["Customer"].ToString()).OrderBy(s => s).ToArray();
    }

    static string Status(TableGrid grid, string label)
    {
      // Reads a named item of the grid's first direct StatusStrip; an unknown label gives a null
      // item and throws.
      return grid.Controls.OfType<StatusStrip>().First().Items[label].Text;
    }

    /// <summary>
    /// Runs a call that opens a modal dialog and hands the dialog to act once it shows; closes it
    /// if act leaves it open.
    /// </summary>
    static void OnDialog(Action<Form> act, Action call)
    {
      // The WinForms timer ticks on the UI thread, which keeps pumping while the modal dialog runs
      // its own message loop inside call.
      using (Timer timer = new Timer { Interval = 200 })
      {
        Form done = null;
        timer.Tick += delegate
        {
          // Takes the first visible modal form, if any; ticks that find none do nothing.
          Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible);
          // Finding the same form on a later tick means act left it open, so it is closed 200 ms
          // after act ran.
          if (f != null && f == done) { f.Close(); }
          else if (f != null) { done = f; act(f); }
        };
        timer.Start();
        // Blocks until the dialog closes; if no dialog opens, call returns and the using block
        // disposes the timer.
        call();
      }
    }

    [Fact]
    public void F3_ListSumAndDelete()
    {
      _grid.TableName = _table;
      _grid.Init(new MetadataCache(_engine));
      _grid.Requery();
      Assert.Equal(new[] { "Ann", "Bob", "Cid" }, Rows(_grid));
      // Three rows, and 10 + 2.5 + 7 gives the sum 19.5.
      Assert.Equal("3", Status(_grid, "lblRows"));
      Assert.Equal("Amount=19.5", Status(_grid, "lblSum"));
      // Copy UUID with no row selected copies nothing and throws nothing.
      ((ToolStripDropDownButton)_grid.Controls.OfType<StatusStrip>().First().Items["cmdAdmin"]).DropDownItems["cmdAdminCopyUUID"].PerformClick();
      // A failing query is reported, not shown as an empty list.
      string shown = null;
      // An unknown column makes the query fail. The grid reports it in a modal dialog with the
      // caption "TableGrid.Requery" and shows zero rows and a blank sum.
      _grid.InternalFilter = "NoSuchColumn=1";
      OnDialog(f => shown = f.Text, _grid.Requery);
      Assert.Equal("TableGrid.Requery", shown);
      Assert.Equal("0", Status(_grid, "lblRows"));
      Assert.Equal("", Status(_grid, "lblSum"));
      // Clearing the filter and requerying brings back all three rows before the delete checks.
      _grid.InternalFilter = "";
      _grid.Requery();

      // Cancel keeps the record; Delete removes it.
      _grid.SelectedUUID = _bob;
      // Delete asks for confirmation; answering Cancel leaves all three rows.
      OnDialog(f => f.DialogResult = DialogResult.Cancel, () => _grid.ToolItem("cmdRecordDelete").PerformClick());
      Assert.Equal(3, Rows(_grid).Length);
      _grid.SelectedUUID = _bob;
      // Answering OK removes Bob from both the list and the table.
      OnDialog(f => f.DialogResult = DialogResult.OK, () => _grid.ToolItem("cmdRecordDelete").PerformClick());
      Assert.Equal(new[] { "Ann", "Cid" }, Rows(_grid));
      Assert.Equal(0, _engine.OpenQuery("select * from " + _table + " where UUID='" + _bob + "'").Rows.Count);
    }

    [Fact]
    public void F3_SimpleAndAdvancedFiltersNarrowTheList()
    {
      // Simple filter: Field=Value matches values that contain it.
      _grid.FilterMode = TableGrid.FilterModes.Simple;
      // In Simple mode, "Status=Open" keeps Ann and Cid, and their sum 10 + 7 shows as 17.0.
      _grid.Criteria = "Status=Open";
      _grid.TableName = _table;
      _grid.Init(new MetadataCache(_engine));
      _grid.Requery();
      Assert.Equal(new[] { "Ann", "Cid" }, Rows(_grid));
      Assert.Equal("Amount=17.0", Status(_grid, "lblSum"));
      // Contains on a Number or Boolean field compares each listed value for equality.
      SimpleFilter filter = (SimpleFilter)_grid.Controls.Find("FilterList", true)[0];
      // Emptying the Status item drops that condition, so only the Amount item narrows the list.
      filter.FilterItem("Status").Text = "";
      // With operator "{}", the Number text "10,7" becomes one equality per listed value, joined
      // with or, as the assertion below shows.
      filter.AddField("Amount", SimpleFilterTypes.Number, "Amount").Text = "10,7";
      filter.FilterItem("Amount").Operator = "{}";
      _grid.Requery();
      Assert.Equal(new[] { "Ann", "Cid" }, Rows(_grid));
      Assert.Equal("[Amount]=10 or [Amount]=7", filter.FilterItem("Amount").Where);
      // For a Boolean field the text "true" becomes =1.
      Assert.Equal("[Paid]=1", new SimpleFilterItem("Paid", SimpleFilterTypes.Boolean, "Paid") { Operator = "{}", Text = "true" }.Where);

      // Advanced filter: != excludes, && lists several values.
      TableGrid grid = new TableGrid { Criteria = "Status!=Open", TableName = _table };
      // This grid is added to the form so its controls are created; its Criteria is read with the
      // advanced syntax.
      _form.Controls.Add(grid);
      grid.Init(new MetadataCache(_engine));
      grid.Requery();
      // "!=" excludes both Open rows, leaving Bob.
      Assert.Equal(new[] { "Bob" }, Rows(grid));
      // The table report lists the rows of the advanced filter.
      DataTable report = null;
      // The report handler captures the table the grid builds; its single row matches the filtered
      // list.
      grid.OpenReport += (dt, title) => report = dt;
      ((ToolStripDropDownButton)grid.ToolItem("cmdReports")).DropDownItems["mnuReportCurrentTableHTML"].PerformClick();
      Assert.Equal(1, report.Rows.Count);
      // "&&" lists several values for one field; Init runs again after Criteria changes, before
      // Requery.
      grid.Criteria = "Customer=Ann&&Cid";
      grid.Init(new MetadataCache(_engine));
      grid.Requery();
      Assert.Equal(new[] { "Ann", "Cid" }, Rows(grid));

      // The status-bar menu's Show Simple Filter sets up the simple filter's fields.
      ((ToolStripDropDownButton)grid.Controls.OfType<StatusStrip>().First().Items["cmdAdmin"]).DropDownItems["cmdAdminShowSimpleFilter"].PerformClick();
      // Customer has ShowFilter set, so the simple filter gets an item for it.
      Assert.NotNull(((SimpleFilter)grid.Controls.Find("FilterList", true)[0]).FilterItem("Customer"));
    }

    [Fact]
    public void F3_SystemAndPersonalFiltersOfAViewOverAPhysicalTableAreListedAndLoadAndACloneSaves()
    {
      string view = Server.UniqueName("OrdView");
      _engine.ExecuteNonQuery("create view " + view + " as select * from " + _table);
      // The view's metadata names _table as its physical table.
      _engine.ExecuteNonQuery("insert into MDTables (TableName, Caption, Singular, Plural, PhysicalTableName) values (@T, 'Orders', 'Order', 'Orders', @P)", view, _table);
      AddFields(view);
      // Grants the role if missing, then flushes the engine's cache so the grant is seen.
      if (!_engine.IsRoleGranted("AdminSystemFilters")) { _engine.RoleAdd("AdminSystemFilters"); _engine.RoleGrant("AdminSystemFilters", _engine.UserName); _engine.FlushInMemoryCache(); }

      _grid.Criteria = "Status=Closed";
      _grid.TableName = view;
      _grid.Init(new MetadataCache(_engine));
      ToolStripDropDownButton filters = (ToolStripDropDownButton)_grid.ToolItem("cmdFilters");
      // The drop-down is opened so its items exist to be found by text; it is hidden again before
      // the click.
      filters.ShowDropDown();
      ToolStripItem save = filters.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Save System Filter...");
      filters.HideDropDown();
      // The save dialog's first ComboBox takes the filter name; OK saves the current criteria
      // "Status=Closed" under "Closed ones".
      OnDialog(f => { f.Controls.OfType<ComboBox>().First().Text = "Closed ones"; f.DialogResult = DialogResult.OK; }, () => save.PerformClick());
      filters.ShowDropDown();
      ToolStripItem saveMine = filters.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Save Filter...");
      filters.HideDropDown();
      // The personal filter "Mine" is saved the same way.
      OnDialog(f => { f.Controls.OfType<ComboBox>().First().Text = "Mine"; f.DialogResult = DialogResult.OK; }, () => saveMine.PerformClick());

      // A new grid with no criteria lists all three rows, and its Filters menu offers both saved
      // filters.
      TableGrid grid = new TableGrid { TableName = view };
      _form.Controls.Add(grid);
      grid.Init(new MetadataCache(_engine));
      grid.Requery();
      Assert.Equal(3, Rows(grid).Length);
      filters = (ToolStripDropDownButton)grid.ToolItem("cmdFilters");
      filters.ShowDropDown();
      Assert.Contains(filters.DropDownItems.Cast<ToolStripItem>(), i => i.Text == "Mine");
      ToolStripItem saved = filters.DropDownItems.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == "Closed ones");
      filters.HideDropDown();
      Assert.NotNull(saved);
      // Loading "Closed ones" applies Status=Closed, so only Bob is listed.
      saved.PerformClick();
      Assert.Equal(new[] { "Bob" }, Rows(grid));

      // A clone over the view is opened from the physical table, so it saves.
      DataRow copy = null;
      // The cloned row comes from OpenNewRecord; saving it through the engine adds a second Bob
      // row to the physical table.
      grid.OpenNewRecord += dr => copy = dr;
      grid.SelectedUUID = _bob;
      grid.CloneRecord();
      _engine.Update(copy);
      Assert.Equal(2, _engine.OpenQuery("select * from " + _table + " where Customer='Bob'").Rows.Count);
    }

    [Fact]
    public void F3_ParentLinkNarrowsTheListAndFillsAddedRowsAndClonesCopyTheSelectedRecord()
    {
      DataRow added = null;
      TableGrid.AddRecordParameters cloning = null;
      // The parent link limits the list to Status=Closed and fills Status on rows the grid adds.
      _grid.ParentKeyField = "Status";
      _grid.ParentKeyValue = "Closed";
      _grid.TableName = _table;
      // A plain add sets Customer to "New"; a custom add uses the custom command's name.
      _grid.RecordAdding += (g, e) => e.NewDataRow["Customer"] = e.IsCustomAdd ? e.CustomAddName : "New";
      _grid.RecordCloning += (g, e) => cloning = e;
      _grid.OpenNewRecord += dr => added = dr;
      _grid.Init(new MetadataCache(_engine));
      // Init alone already lists the rows here, with no separate Requery.
      Assert.Equal(new[] { "Bob" }, Rows(_grid));

      _grid.ToolItem("cmdRecordAdd").PerformClick();
      Assert.Equal("Closed", added["Status"]);
      Assert.Equal("New", added["Customer"]);
      // AddCustomAddCommand returns an item; clicking it raises an add with IsCustomAdd set and
      // "VIP" as the name.
      _grid.AddCustomAddCommand("VIP").PerformClick();
      Assert.Equal("VIP", added["Customer"]);

      _grid.SelectedUUID = _bob;
      // The clone event carries Bob's UUID as its source and a different new UUID, and the opened
      // row copies Bob's Customer.
      _grid.CloneRecord();
      Assert.True(cloning.IsClone);
      Assert.Equal(_bob, cloning.SourceUUID);
      Assert.NotEqual(_bob, cloning.UUID);
      Assert.Equal("Bob", added["Customer"]);
    }

    [Fact]
    public void F5_FindWithCriteriaReturnsTheChosenRow()
    {
      MetadataCache metadata = new MetadataCache(_engine);
      DataRowView record = null;
      int listed = 0;
      DialogResult result = DialogResult.None;
      // The row is chosen from the keyboard (no click), then OK.
      OnDialog(f =>
      {
        // The find dialog hosts its own TableGrid named RecordTable; two rows are listed because
        // the criteria is Status=Open.
        TableGrid grid = f.Controls.Find("RecordTable", true).OfType<TableGrid>().First();
        listed = Rows(grid).Length;
        // Setting SelectedUUID selects Cid without a click, and the OK toolbar item returns OK
        // with Cid's row.
        grid.SelectedUUID = _engine.OpenQuery("select UUID from " + _table + " where Customer='Cid'").Rows[0][0].ToString();
        grid.toolBar.Items.Cast<ToolStripItem>().First(i => i.Text == "OK").PerformClick();
      }, () => result = frmFind.Find(metadata, _table, out record, true, "Status=Open"));
      Assert.Equal(DialogResult.OK, result);
      Assert.Equal(2, listed);
      Assert.Equal("Cid", record["Customer"]);

      // Cancel returns no row.
      OnDialog(f => f.Controls.Find("RecordTable", true).OfType<TableGrid>().First().toolBar.Items.Cast<ToolStripItem>().First(i => i.Text == "Cancel").PerformClick(),
               () => result = frmFind.Find(metadata, _table, out record, true));
      // Cancel returns DialogResult.Cancel and leaves the out record null.
      Assert.Equal(DialogResult.Cancel, result);
      Assert.Null(record);
    }
  }
}
