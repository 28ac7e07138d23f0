/*
 * Tests a baseRecordTable child list hosted in its parent's detail form. The constructor creates a
 * parent table and a child table, each with metadata that shows Name as a column. It inserts two
 * parents and three children, two of which belong to _p1. Selecting the host form on _p1 makes the
 * list load only that parent's children. ChildTable counts the detail forms it builds in Made, so
 * tests can tell a new window from a reused one. Open simulates a user double-click, and Dispose
 * closes every detail form still open.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SYTAREX.DataUI;
using SYTAREX.DataUI.Base;
using SYTAREX.UI.SuperList;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Job F4: baseRecordTable lists the child records of a detail form and opens them.</summary>
  public class RecordTableTests : IDisposable
  {
    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();
    readonly string _parent = Server.UniqueName("Prj"), _child = Server.UniqueName("Task");
    /// <summary>
    /// _p1 is the parent the host selects; _a is its child "Pier", which tests open and delete.
    /// </summary>
    readonly string _p1 = DataEngine.NewUUID(), _a = DataEngine.NewUUID();
    readonly RecordDetailForm _form;
    readonly ChildTable _children;

    /// <summary>The child list a host derives: its table and the detail form of a child.</summary>
    class ChildTable : baseRecordTable
    {
      /// <summary>
      /// Counts calls to the RecordDetailForm factory.
      /// </summary>
      public int Made;
      public ChildTable(string Table) { RecordTable.TableName = Table; Dock = DockStyle.Fill; }
      public TableGrid Grid { get { return RecordTable; } }
      /// <summary>
      /// Adds one custom add command, which should appear exactly once in the add drop-down.
      /// </summary>
      protected override void DoAddCustomAddItems() { RecordTable.AddCustomAddCommand("Urgent"); }
      /// <summary>
      /// The list calls this factory when opening a child. It returns an unselected detail form for
      /// the child table.
      /// </summary>
      protected override baseRecordDetailForm RecordDetailForm()
      {
        Made++;
        return DetailForm(RecordTable.TableName);
      }
    }

    static RecordDetailForm DetailForm(string Table)
    {
      var frm = new RecordDetailForm();
      var name = new TextBox { Name = "txtName" };
      frm.Controls.Add(name);
      frm.DataBinder.SetDataField(name, "Name");
      frm.DataBinder.TableName = Table;
      return frm;
    }

    public RecordTableTests()
    {
      _engine.ExecuteNonQuery("create table " + _parent + " (UUID nvarchar(48) primary key, Name nvarchar(50))");
      _engine.ExecuteNonQuery("create table " + _child + " (UUID nvarchar(48) primary key, UUIDParent nvarchar(48), Name nvarchar(50))");
      foreach (string t in new[] { _parent, _child })
      {
        _engine.ExecuteNonQuery("insert into MDTables (TableName, Caption, Singular, Plural) values (@T, @T, @T, @T)", t);
        // ShowColumn 1 makes Name a list column, which Rows reads.
        _engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName, Caption, ShowColumn) values (@T, 'Name', 'Name', 1)", t);
      }
      string p2 = DataEngine.NewUUID();
      _engine.ExecuteNonQuery("insert into " + _parent + " (UUID, Name) values (@U, 'Bridge')", _p1);
      _engine.ExecuteNonQuery("insert into " + _parent + " (UUID, Name) values (@U, 'Tunnel')", p2);
      _engine.ExecuteNonQuery("insert into " + _child + " (UUID, UUIDParent, Name) values (@U, @P, 'Pier')", _a, _p1);
      _engine.ExecuteNonQuery("insert into " + _child + " (UUID, UUIDParent, Name) values (@U, @P, 'Deck')", DataEngine.NewUUID(), _p1);
      // "Bore" belongs to the other parent and must never appear in the list.
      _engine.ExecuteNonQuery("insert into " + _child + " (UUID, UUIDParent, Name) values (@U, @P, 'Bore')", DataEngine.NewUUID(), p2);

      // The host: the parent's detail form holds the child list, which its binder selects.
      _form = DetailForm(_parent);
      _children = new ChildTable(_child);
      _form.Controls.Add(_children);
      _form.Size = new System.Drawing.Size(800, 500);
      _form.Show();
      // Selecting the parent filters the child list to rows whose UUIDParent is _p1.
      Assert.True(_form.Select(new MetadataCache(_engine), _p1));
    }

    public void Dispose()
    {
      // Copied to an array first because disposing a form removes it from OpenForms.
      foreach (Form f in Application.OpenForms.OfType<baseRecordDetailForm>().ToArray()) { f.Dispose(); }
    }

    string[] Rows()
    {
      SuperListView list = (SuperListView)_children.Grid.Controls.Find("lstTable", true)[0];
      // Brings the list items up to date before they are read, which matters after a save.
      list.Items.SynchroniseWithUINow();
      // Sorted so the asserts do not depend on the list's display order.
      return list.Items.ToArray().Select(o => ((DataRowView)o)["Name"].ToString()).OrderBy(s => s).ToArray();
    }

    /// <summary>Selects a child in the list and double-clicks it, as the user does.</summary>
    void Open(string UUID)
    {
      // The row is selected first so the double-click acts on it.
      _children.Grid.SelectedUUID = UUID;
      Control list = _children.Grid.Controls.Find("lstTable", true)[0];
      // OnDoubleClick is protected on Control, so reflection raises the event as a real
      // double-click would.
      typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
    }

    baseRecordDetailForm[] Windows()
    {
      // Leaves out the host form, so only child windows are returned.
      return Application.OpenForms.OfType<baseRecordDetailForm>().Where(f => f != _form).ToArray();
    }

    [Fact]
    public void F4_ListsOnlyTheParentsChildrenAndOpensOne()
    {
      Assert.Equal(new[] { "Deck", "Pier" }, Rows());

      Open(_a);
      baseRecordDetailForm child = Windows().Single();
      Assert.Equal(_a, child.DataBinder.UUID);
      Assert.Equal("Pier", child.Controls["txtName"].Text);
      // DetailWindowOpen finds an open window by record UUID. It returns null once the window has
      // closed after saving.
      Assert.Same(child, Helpers.DetailWindowOpen(_a));

      // Opening it again reuses the open window.
      Open(_a);
      Assert.Same(child, Windows().Single());
      // Made stays at 1, so the second open reused the existing window.
      Assert.Equal(1, _children.Made);

      // Saving the child refreshes the list.
      child.Controls["txtName"].Text = "Pylon";
      child.SaveRecord();
      Assert.Equal(new[] { "Deck", "Pylon" }, Rows());
      Assert.Null(Helpers.DetailWindowOpen(_a));

      // The detail form's binder path adds the derived custom add items, once.
      _children.ForceInit(_form.DataBinder);
      // ForceInit runs the binder path, and the drop-down then holds "Urgent" exactly once.
      Assert.Equal(new[] { "Urgent" }, ((ToolStripDropDownButton)_children.Grid.ToolItem("cmdRecordAddCustom")).DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
    }

    [Fact]
    public void AddedChildOpensInAddModeAndSavesUnderTheParent()
    {
      _children.Grid.ToolItem("cmdRecordAdd").PerformClick();
      baseRecordDetailForm child = Windows().Single();
      Assert.Equal(RecordEditModes.Add, child.Mode);
      child.Controls["txtName"].Text = "Cable";
      child.SaveRecord();
      Assert.Equal(new[] { "Cable", "Deck", "Pier" }, Rows());
      // The new child is stored under the parent that the host form has selected.
      Assert.Equal(_p1, _engine.OpenQuery("select UUIDParent from " + _child + " where Name='Cable'").Rows[0][0]);
      // A host handler gets the new row in Add mode too.
      RecordEditModes mode = RecordEditModes.Edit;
      // The OpenRecordRow handler receives the edit mode when a row is opened.
      _children.OpenRecordRow += (t, r, m, d) => mode = m;
      _children.Grid.ToolItem("cmdRecordAdd").PerformClick();
      Assert.Equal(RecordEditModes.Add, mode);
    }

    [Fact]
    public void ADeletedChildOpensNoWindow_AndAHostHandlerTakesOverOpening()
    {
      // Once the row is gone, opening it finds no record and shows no window.
      _engine.DeleteRecord(_child, _a);
      Open(_a);
      Assert.Empty(Windows());

      string table = null, uuid = null;
      RecordEditModes mode = RecordEditModes.Add;
      // With an OpenRecordUUID handler attached, opening passes the table, UUID and Edit mode to
      // the host instead of showing a window. Made stays at 1 from the earlier attempt, which
      // built a form but showed none.
      _children.OpenRecordUUID += (t, u, m, d) => { table = t; uuid = u; mode = m; };
      Open(_a);
      Assert.Equal(new[] { _child, _a }, new[] { table, uuid });
      Assert.Equal(RecordEditModes.Edit, mode);
      Assert.Empty(Windows());
      Assert.Equal(1, _children.Made);
    }
  }
}
