/*
 * Drives the record pickers on a shown WinForms form against a live database, with each picker
 * bound to a column through one DataBinder. The constructor creates the table and its MDTables and
 * MDFields rows and wires the controls. Each test then seeds Contacts or list rows, calls
 * _binder.Init and Select to load a record, and changes the pickers through menus, popups and
 * checks. It saves with Update or SaveRecord and reads the row back to compare. Private fields and
 * protected handlers such as OnClick are reached by reflection, and Dispose removes the contacts
 * the tests added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.DataUI;
using SYTAREX.DataUI.Base;
using SYTAREX.DataUI.Editors;
using SYTAREX.DataUI.FormPageFields;
using SYTAREX.DataUI.Pickers;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Job F8: the pickers on a form, bound through a DataBinder, on the SQL Server stand-in.</summary>
  public class PickerTests : IDisposable
  {
    /// <summary>
    /// Each control is created once per test instance; adding them to _form means that disposing
    /// the form also disposes them.
    /// </summary>
    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();
    readonly string _table = Server.UniqueName("Pick");
    readonly Form _form = new Form();
    readonly EmployeePicker _owner = new EmployeePicker();
    readonly EmployeeList _team = new EmployeeList();
    readonly DBGalleryCombo _gallery = new DBGalleryCombo();
    readonly DBPickListView _tags = new DBPickListView();
    readonly SqlUserNamePicker _user = new SqlUserNamePicker();
    readonly ContactPicker _client = new ContactPicker();
    readonly DataBinder _binder = new DataBinder();
    /// <summary>
    /// Holds the UUIDs of every contact inserted through Employee, so that Dispose can delete them.
    /// </summary>
    readonly List<string> _employees = new List<string>();

    public PickerTests()
    {
      // Each picker column is named after the data field it is bound to; Due and Colors are only
      // bound in the date and check-list test.
      _engine.ExecuteNonQuery("create table " + _table + " (UUID nvarchar(48) primary key, Owner nvarchar(48), Team nvarchar(max), Gallery nvarchar(50), Tags nvarchar(max), SqlUser nvarchar(128), Client nvarchar(48), Due datetime, Colors nvarchar(200))");
      _engine.ExecuteNonQuery("insert into MDTables (TableName, Caption) values (@T, @C)", _table, "Picks");
      foreach (string f in new[] { "Owner", "Team", "Gallery", "Tags", "SqlUser", "Client", "Due", "Colors" })
        _engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName, Caption, PickList) values (@T, @F, @C, @P)", _table, f, f, f == "Tags" ? "Red,Green,Blue" : null);
      _form.Controls.AddRange(new Control[] { _owner, _team, _gallery, _tags, _user, _client });
      _binder.SetDataField(_owner, "Owner"); _binder.SetDataField(_team, "Team"); _binder.SetDataField(_gallery, "Gallery");
      _binder.SetDataField(_tags, "Tags"); _binder.SetDataField(_user, "SqlUser"); _binder.SetDataField(_client, "Client");
      // The table name and the parent control are set here, before any test calls _binder.Init.
      _binder.TableName = _table;
      _binder.ParentControl = _form;
      // Showing the form creates the controls' window handles before the tests click items and
      // check them.
      _form.Show();
    }

    public void Dispose()
    {
      // Only the contacts are deleted here; the per-test table and its metadata rows stay in the
      // database.
      _form.Dispose();
      foreach (string uuid in _employees)
        _engine.ExecuteNonQuery("delete from Contacts where UUID=@U", uuid);
    }

    /// <summary>
    /// The type is stored as EmployeeType; the tests treat 1 as active and 2 as inactive, going by
    /// where each name shows in the menu.
    /// </summary>
    string Employee(string name, int type)
    {
      string uuid = DataEngine.NewUUID();
      _engine.ExecuteNonQuery("insert into Contacts (UUID, FullName, EmployeeType) values (@U, @F, @T)", uuid, name, type);
      _employees.Add(uuid);
      return uuid;
    }

    /// <summary>
    /// Invokes a non-public instance method by name, such as the protected OnClick; a wrong name
    /// makes GetMethod return null, and the call then throws.
    /// </summary>
    static object Call(object target, string method, params object[] args)
    {
      return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    /// <summary>
    /// Reads a private field by name, such as mnuContext or _popup, and casts it to T.
    /// </summary>
    static T Field<T>(object target, string name)
    {
      return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// Every column is untyped (string), and each row array gives its values in column order.
    /// </summary>
    static DataTable Table(string[] columns, params string[][] rows)
    {
      DataTable dt = new DataTable();
      foreach (string c in columns) dt.Columns.Add(c);
      foreach (string[] r in rows) dt.Rows.Add(r);
      return dt;
    }

    [Fact]
    public void F8_PickersBindThroughDataBinder()
    {
      // The contacts with a null name and an empty name are active, but the menu asserted below
      // lists neither of them.
      string ann = Employee("Ann Active", 1), bob = Employee("Bob Gone", 2), nameless = Employee(null, 1);
      Employee("", 1);
      _gallery.AddItems(Table(new[] { "Key", "Caption", "Description" }, new[] { "sun", "Sun", "hot" }, new[] { "moon", "Moon", "cold" }));
      _binder.Init(new MetadataCache(_engine));
      string uuid = DataEngine.NewUUID();
      // Tags is stored as ";Red;Blue" and read back as ";Blue;Red", and the SqlUser value "nobody"
      // is shown unchanged.
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID, Owner, Team, Gallery, Tags, SqlUser) values (@U, @O, @T, @G, @P, @S)", uuid, ann, ann, "sun", ";Red;Blue", "nobody");
      _binder.Select(uuid);
      Assert.Equal(new object[] { ann, "Ann Active", ann, "sun", "Sun", ";Blue;Red", "nobody" },
                   new object[] { _owner.Value, _owner.SelectedName, _team.Value, _gallery.Value, _gallery.Text, _tags.Value, _user.Value });

      // Up to 20 employees the picker opens a menu: "-", the active ones with a name, then the inactive ones in a submenu.
      Call(_owner, "OnClick", EventArgs.Empty);
      ContextMenuStrip menu = Field<ContextMenuStrip>(_owner, "mnuContext");
      Assert.Equal(new[] { "-", "Ann Active", "Inactive Employees" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
      ((ToolStripMenuItem)menu.Items[2]).DropDownItems[0].PerformClick();
      menu.Close();
      // Checking Bob next to Ann saves Team as "ann,bob", joined by commas with no spaces.
      _team.Items.Cast<ListViewItem>().Single(i => i.Text == "Bob Gone").Checked = true;
      _gallery.SelectedIndex = 1;
      // With Green checked as well, the saved value is ";Blue;Green;Red", again in that sorted
      // order with a leading ";".
      _tags.Items.Cast<ListViewItem>().Single(i => i.Text == "Green").Checked = true;
      Assert.Contains(_engine.UserName, _user.Items.Cast<object>().Select(o => o.ToString()));
      _user.Text = _engine.UserName;
      // Update returns true once every bound column has been written back to the record.
      Assert.True(_binder.Update());

      DataRow saved = _engine.OpenRecord(_table, uuid);
      Assert.Equal(new object[] { bob, ann + "," + bob, "moon", ";Blue;Green;Red", _engine.UserName },
                   new[] { saved["Owner"], saved["Team"], saved["Gallery"], saved["Tags"], saved["SqlUser"] });
      // A record whose columns are all null shows an empty Tags value, not null.
      string empty = DataEngine.NewUUID();
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID) values (@U)", empty);
      _binder.Select(empty);
      Assert.Equal("", _tags.Value);

      // The "-" entry clears the pick.
      Call(_owner, "OnClick", EventArgs.Empty);
      menu.Items[0].PerformClick();
      menu.Close();
      Assert.Equal(new object[] { "", "" }, new object[] { _owner.Value, _owner.DisplayValue() });
      // Setting a contact with a null FullName directly still gives an empty DisplayValue.
      _owner.Value = nameless;
      Assert.Equal("", _owner.DisplayValue());
    }

    [Fact]
    public void F8_EmployeePickerDropsDownAbove20()
    {
      // With exactly 20 employees the picker stays in menu mode, and Init creates no popup.
      for (int i = 0; i < 20; i++) Employee("E" + i.ToString("00"), 1);
      EmployeePicker menuPicker = new EmployeePicker();
      _form.Controls.Add(menuPicker);
      menuPicker.Init(_engine);
      Assert.Null(Field<object>(menuPicker, "_popup"));

      // Zed takes the count past 20; the cache is flushed before Init, so the list the picker
      // loads includes Zed, and the pick below relies on that.
      string zed = Employee("Zed", 2);
      _engine.FlushInMemoryCache();
      _owner.Init(_engine);
      int changed = 0;
      _owner.Changed += delegate { changed++; };
      Call(_owner, "OnClick", EventArgs.Empty);
      ToolStripDropDown popup = Field<ToolStripDropDown>(_owner, "_popup");
      EmployeePickerDropDown list = Field<EmployeePickerDropDown>(_owner, "_lstEmployees");
      Assert.True(popup.Visible);
      // The test expects 22 items, with the first one selected while nothing has been picked.
      Assert.Equal(22, list.Items.Count);
      Assert.True(list.Items[0].Selected);

      list.Items.Cast<ListViewItem>().Single(i => i.Text == "Zed").Selected = true;
      // Activating an item sets Value and SelectedName, closes the popup and raises Changed
      // exactly once.
      Call(list, "OnItemActivate", EventArgs.Empty);
      Assert.Equal(new object[] { zed, "Zed", false, 1 }, new object[] { _owner.Value, _owner.SelectedName, popup.Visible, changed });

      // Opening again marks the employee picked.
      Call(_owner, "OnClick", EventArgs.Empty);
      // Reopening the popup selects the item that matches the current Value.
      Assert.Equal("Zed", list.SelectedItems[0].Text);
      popup.Close();
    }

    [Fact]
    public void GalleryAndPickListValueRules()
    {
      // Without a Key column: Caption is the key; else three columns are key, caption and
      // description; else two are key (and caption) and description; other shapes add nothing.
      _gallery.AddItems(Table(new[] { "Caption", "Description" }, new[] { "Sun", "hot" }));
      _gallery.AddItems(Table(new[] { "a", "b", "c" }, new[] { "k1", "Cap1", "d1" }));
      _gallery.AddItems(Table(new[] { "a", "b" }, new[] { "k2", "d2" }));
      _gallery.AddItems(Table(new[] { "a", "b", "c", "d" }, new[] { "k3", "x", "y", "z" }));
      DataView view = Table(new[] { "a", "b", "c" }, new[] { "k4", "Cap4", "d4" }, new[] { "k5", "Cap5", "d5" }).DefaultView;
      view.RowFilter = "a = 'k5'";
      _gallery.AddItems(view);
      // The four-column table adds nothing, and the view honours its RowFilter, so only Cap5 comes
      // from the last AddItems call.
      Assert.Equal(new[] { "Sun", "Cap1", "k2", "Cap5" }, _gallery.Items.Cast<object>().Select(o => o.ToString()));
      _gallery.Value = "k1";
      Assert.Equal("Cap1", _gallery.Text);
      // A key that was never added resets Value to "".
      _gallery.Value = "k3";
      Assert.Equal("", _gallery.Value);
      // A Key column of integers, one of them null, fills from a table and from a view alike.
      DataTable ints = new DataTable();
      ints.Columns.Add("Key", typeof(int)); ints.Columns.Add("Caption");
      ints.Rows.Add(7, "Seven"); ints.Rows.Add(DBNull.Value, "None");
      _gallery.Items.Clear();
      _gallery.AddItems(ints);
      _gallery.AddItems(ints.DefaultView);
      _gallery.Value = 7;
      // The table and its view each add both rows, null key included, which gives 4; the integer 7
      // matches the int key and shows "Seven".
      Assert.Equal(new object[] { 4, "Seven" }, new object[] { _gallery.Items.Count, _gallery.Text });

      // Only a value with a leading ";" sets the checks; an empty one clears them, anything else leaves them.
      _binder.Init(new MetadataCache(_engine));
      _tags.Value = ";Green";
      _tags.Value = "Red";
      Assert.Equal(";Green", _tags.Value);
      _tags.Value = DBNull.Value;
      Assert.Equal("", _tags.Value);
    }

    [Fact]
    public void F8_ContactPickerTakesTheRowChosenInFind()
    {
      string name = Server.UniqueName("Cy "), cy = Employee(name, 1), uuid = DataEngine.NewUUID();
      _engine.ExecuteNonQuery("update Contacts set Company=@C where UUID=@U", "Acme", cy);
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID) values (@U)", uuid);
      // The sync creates the vwContacts field rows, and the update shows FullName and Company as
      // columns and filters in the find dialog.
      new MetadataCache(_engine).SyncTableMetadata("vwContacts", false);
      _engine.ExecuteNonQuery("update MDFields set ShowColumn=1, ShowFilter=1 where TableName='vwContacts' and FieldName in ('FullName', 'Company')");
      _binder.Init(new MetadataCache(_engine));
      _binder.Select(uuid);
      // Filtering on the unique name leaves one row in the find list, which the timer counts
      // below.
      _client.Filter = "FullName=" + name;
      int listed = 0;
      // OnClick opens a modal find dialog and blocks until it closes. The WinForms timer still
      // ticks on the UI thread inside the modal loop: it finds the dialog, counts the list rows,
      // selects cy and clicks OK. It stops itself first so that it acts only once.
      using (Timer timer = new Timer { Interval = 200 })
      {
        timer.Tick += delegate
        {
          Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible);
          if (f == null) return;
          timer.Stop();
          TableGrid grid = f.Controls.Find("RecordTable", true).OfType<TableGrid>().First();
          var list = (SYTAREX.UI.SuperList.SuperListView)grid.Controls.Find("lstTable", true)[0];
          list.Items.SynchroniseWithUINow();
          listed = list.Items.ToArray().Length;
          grid.SelectedUUID = cy;
          grid.toolBar.Items.Cast<ToolStripItem>().First(i => i.Text == "OK").PerformClick();
        };
        timer.Start();
        Call(_client, "OnClick", EventArgs.Empty);
      }
      // A contact with a company shows as "name @ company".
      Assert.Equal(new object[] { 1, cy, name + " @ Acme" }, new object[] { listed, _client.Value, _client.Text });
      Assert.True(_binder.Update());
      Assert.Equal(cy, _engine.OpenRecord(_table, uuid)["Client"]);

      // A contact without a company shows its name alone; Clear empties the pick.
      _engine.ExecuteNonQuery("update Contacts set Company=NULL where UUID=@U", cy);
      _binder.Select(uuid);
      Assert.Equal(name, _client.Text);
      Field<ContextMenuStrip>(_client, "mnuContext").Items.Cast<ToolStripItem>().First(i => i.Text == "Clear Contact").PerformClick();
      Assert.Equal(new object[] { "", "" }, new object[] { _client.Value, _client.Text });
    }

    [Fact]
    public void F8_EmployeeAndContactFieldsSaveThroughThePageForm()
    {
      string ann = Employee("Ann Field", 1), bob = Employee("Bob Client", 2), uuid = DataEngine.NewUUID();
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID) values (@U)", uuid);
      // Owner gets ordinal 1 and Client ordinal 2, each with its page field type.
      foreach (string[] f in new[] { new[] { "Owner", "FieldEmployeePicker" }, new[] { "Client", "FieldContactPicker" } })
        _engine.ExecuteNonQuery("update MDFields set FormFieldType=@Y, Ordinal=@O where TableName=@T and FieldName=@F", "SYTAREX.DataUI.FormPageFields." + f[1], f[0] == "Owner" ? 1 : 2, _table, f[0]);
      var frm = new baseRecordPageForm(_table);
      frm.Show();
      frm.Select(new MetadataCache(_engine), uuid);
      FormPage page = frm.Controls.OfType<FormPage>().Single();
      // The page's Controls collection holds the fields last-first, so reversing it gives Owner
      // and then Client.
      Assert.Equal(new[] { typeof(FieldEmployeePicker), typeof(FieldContactPicker) }, page.Controls.Cast<Control>().Reverse().Select(c => c.GetType()));
      page.Field("Owner").Value = ann;
      page.Field("Client").Value = bob;
      frm.SaveRecord();

      // A second form loads the record afresh, which proves the save reached the database and that
      // both fields show the contacts' full names.
      var again = new baseRecordPageForm(_table);
      again.Show();
      again.Select(new MetadataCache(_engine), uuid);
      page = again.Controls.OfType<FormPage>().Single();
      Assert.Equal(new object[] { ann, bob, "Ann Field", "Bob Client" }, new object[] { page.Field("Owner").Value, page.Field("Client").Value,
                   ((IDataBinderColumn)page.Field("Owner")).DisplayValue(), ((IDataBinderColumn)page.Field("Client")).DisplayValue() });
      again.Dispose();
    }

    [Fact]
    public void F8_DatePickerAndCheckListBindThroughDataBinder()
    {
      string colorsTable = Server.UniqueName("Colors"), uuid = DataEngine.NewUUID();
      _engine.ExecuteNonQuery("create table " + colorsTable + " (Name nvarchar(20))");
      // Red is inserted before Blue, yet the check list is expected to list Blue first.
      foreach (string c in new[] { "Red", "Blue" }) _engine.ExecuteNonQuery("insert into " + colorsTable + " (Name) values (@N)", c);
      NullableDatePicker due = new NullableDatePicker();
      CustomCheckList colors = new CustomCheckList { TableName = colorsTable, FieldName = "Name" };
      _form.Controls.AddRange(new Control[] { due, colors });
      _binder.SetDataField(due, "Due"); _binder.SetDataField(colors, "Colors");
      colors.Init(_engine, null);
      _binder.Init(new MetadataCache(_engine));
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID, Due, Colors) values (@U, @D, @C)", uuid, new DateTime(2024, 5, 6), "Red");
      _binder.Select(uuid);
      // Due reads back as a DateTime and shows as long date text.
      Assert.Equal(new object[] { "Blue", "Red", new DateTime(2024, 5, 6), "Red", "May 6, 2024" }, new[] { colors.Items[0], colors.Items[1], due.Value, colors.Value, due.Text });

      // Checking Blue saves Colors as "Blue, Red", joined by a comma and a space, and a null date
      // saves as DBNull.
      colors.SetItemChecked(0, true);
      due.Value = null;
      Assert.True(_binder.Update());
      DataRow saved = _engine.OpenRecord(_table, uuid);
      Assert.Equal(new object[] { DBNull.Value, "Blue, Red" }, new[] { saved["Due"], saved["Colors"] });
      // After Colors is set back to "Red" directly, selecting the record again makes the check
      // list's value "Red".
      _engine.ExecuteNonQuery("update " + _table + " set Colors=@C where UUID=@U", "Red", uuid);
      _binder.Select(uuid);
      Assert.Equal("Red", colors.Value);
    }
  }
}
