/*
 * Opens each metadata editor dialog against the database and scripts its controls. Drive sequences
 * the work: each step receives the topmost modal form, so an input box, message box or sub-editor
 * opened by one step is answered by the next. Forms left open after the last step are closed and
 * counted, so a test can assert that none remained. Helpers find controls by name, press toolbar
 * items, invoke protected handlers by reflection and type into property-grid cells. Results are
 * checked in the MD tables and in physical tables that AddTable creates under unique names.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using SYTAREX.DataUI;
using SYTAREX.DataUI.Editors;
using SYTAREX.DataUI.MetadataEditors;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Job F9: the metadata editors, each driven through its controls under Xvfb.</summary>
  public class MetadataEditorTests
  {
    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();

    /// <summary>
    /// Runs a call that opens modal forms; the timer hands the topmost one to the next step, run
    /// from the form's message loop so that a step may open a nested dialog for the following
    /// steps; a form whose step pumps messages gets no further step meanwhile. Forms still open
    /// after the last step (or a failed one) are closed; returns how many.
    /// </summary>
    static int Drive(Action call, params Action<Form>[] steps)
    {
      // next indexes the step to hand out, and closed counts the forms closed because no step was
      // left.
      int next = 0, closed = 0;
      // Set from queuing a step until it starts, so a tick that arrives in between queues nothing
      // more.
      bool pending = false;
      // Holds the form whose step is executing. A step that shows a nested dialog pumps messages,
      // and this stops ticks from giving that same form another step meanwhile.
      Form running = null;
      Exception error = null;
      using (Timer timer = new Timer { Interval = 150 })
      {
        timer.Tick += delegate
        {
          // The last modal form in the open list is the innermost dialog.
          Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
          if (top == null || pending || top == running) { return; }
          // Once the steps run out or one step has failed, each modal that appears is closed, so
          // call() can return.
          if (next == steps.Length || error != null) { closed++; top.Close(); return; }
          Action<Form> step = steps[next++];
          pending = true;
          // The step runs from the form's own message loop, not inside the tick. running is saved
          // and restored so that a finished nested step hands back to the outer form. Only the
          // first error is kept.
          top.BeginInvoke((MethodInvoker)delegate { pending = false; Form outer = running; running = top; try { step(top); } catch (Exception e) { error = error ?? e; } finally { running = outer; } });
        };
        timer.Start();
        call();
      }
      // The first failure is rethrown with its original stack once every dialog has closed.
      if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); }
      return closed;
    }

    /// <summary>
    /// Searches all descendants and takes the first match; indexing the empty result throws when
    /// nothing is found.
    /// </summary>
    static T Find<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true)[0]; }

    static void Click(Form f, string item)
    {
      // Items[item] matches by Name, not caption, and the first ToolStrip holding that item is
      // used.
      f.Controls.OfType<ToolStrip>().Select(s => s.Items[item]).First(i => i != null).PerformClick();
    }

    /// <summary>Types into an InputBox (or frmAddRole) and presses its OK button.</summary>
    static Action<Form> Enter(string text)
    {
      return f => { f.Controls.OfType<TextBox>().First().Text = text; ((Button)f.AcceptButton).PerformClick(); };
    }

    static void Check(RoleList roles, string role, bool value)
    {
      roles.Items.Cast<ListViewItem>().First(i => i.Text == role).Checked = value;
    }

    static void Raise(Control c, string method, EventArgs e)
    {
      // Picks the overload whose parameter type is exactly e's type, such as MouseEventArgs for
      // OnMouseMove.
      c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
    }

    string FunctionRoles(string function)
    {
      return (string)_engine.ExecuteRowReader("select Roles from MDFunctionRoles where FunctionName=@F", "MDFunctionRoles", function)["Roles"];
    }

    [Fact]
    public void F9_EditFunctionRoles_AddsFunctionAndRoleAndSavesRoles()
    {
      string function = Server.UniqueName("Fn"), role = Server.UniqueName("Role");
      // Function B already has a role. Selecting it before adding shows that the new function does
      // not inherit B's roles: only the checked role is saved.
      _engine.ExecuteNonQuery("insert into MDFunctionRoles (FunctionName, Roles) values (@F, @R)", function + "B", _engine.DatabaseRoles[0]);
      // The steps select B and add a function, name it, open Add Role, name the role, then check
      // that role on the new function and apply.
      Assert.Equal(0, Drive(() => EditFunctionRoles.ShowDialog(_engine),
        f => { Find<ListBox>(f, "lstFunctions").SelectedItem = function + "B"; Click(f, "cmdAdd"); }, Enter(function),
        f => Click(f, "cmdAddRole"), Enter(role),
        f =>
        {
          // The new function is selected once it is added.
          Assert.Equal(function, Find<ListBox>(f, "lstFunctions").Text);
          Check(Find<RoleList>(f, "roles"), role, true);
          Click(f, "cmdApply");
          f.Close();
        }));
      Assert.Equal(role, FunctionRoles(function));
      // Adding the role through the dialog also creates it in the database.
      Assert.Contains(role, _engine.DatabaseRoles);
    }

    [Fact]
    public void EditFunctionRoles_RejectsDuplicateAndEmptyNamesKeepsRolesPerFunctionAndDeletes()
    {
      // b is seeded with an empty role list.
      string a = Server.UniqueName("FnA"), b = Server.UniqueName("FnB"), role = _engine.DatabaseRoles[0];
      _engine.ExecuteNonQuery("insert into MDFunctionRoles (FunctionName, Roles) values (@F, @R)", a, role);
      _engine.ExecuteNonQuery("insert into MDFunctionRoles (FunctionName, Roles) values (@F, '')", b);
      string message = null;
      // The upper-cased name of a is refused with a message titled "Add Function", so names are
      // compared regardless of case. The blank name shows no message, because the next step
      // already acts on the main form.
      Drive(() => EditFunctionRoles.ShowDialog(_engine),
        f => Click(f, "cmdAdd"), Enter(a.ToUpper()), m => { message = m.Text; m.Close(); },
        f => Click(f, "cmdAdd"), Enter("  "),
        f =>
        {
          ListBox list = Find<ListBox>(f, "lstFunctions");
          RoleList roles = Find<RoleList>(f, "roles");
          list.SelectedItem = a;
          Assert.Equal(new[] { role }, roles.SelectedRolesArray);
          // Checks made for one function are dropped when another is selected unsaved.
          list.SelectedItem = b;
          Check(roles, role, true);
          list.SelectedItem = a;
          list.SelectedItem = b;
          Assert.Empty(roles.SelectedRolesArray);
          // Delete asks first; the next step presses the box's accept or OK button, and the
          // selection then moves to the first entry.
          Click(f, "cmdDelete");
        },
        m => ((Button)m.AcceptButton ?? m.Controls.OfType<Button>().First(x => x.DialogResult == DialogResult.OK)).PerformClick(),
        f => { Assert.Equal(0, Find<ListBox>(f, "lstFunctions").SelectedIndex); f.Close(); });
      Assert.Equal("Add Function", message);
      Assert.Equal(1, _engine.ExecuteTableReader("select * from MDFunctionRoles where FunctionName=@F", "", a).Rows.Count);
      Assert.Null(_engine.ExecuteRowReader("select * from MDFunctionRoles where FunctionName=@F", "", b));
      // Neither blank add created a row with an empty name.
      Assert.Equal(0, _engine.ExecuteTableReader("select * from MDFunctionRoles where FunctionName=''", "").Rows.Count);
    }

    static MetaImageListItem[] Images(Form f)
    {
      // Each image in the editor is a MetaImageListItem in the flow panel.
      return Find<FlowLayoutPanel>(f, "flowPanel").Controls.OfType<MetaImageListItem>().ToArray();
    }

    /// <summary>Double-clicks the caption of an image, types the name and presses Enter.</summary>
    static void Rename(MetaImageListItem item, string name)
    {
      Raise(item, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 50, 120, 0));
      // A double click at (50, 120), after a move to the same point, makes the item show a text
      // box holding its current key.
      Raise(item, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 50, 120, 0));
      TextBox box = item.Controls.OfType<TextBox>().First();
      Assert.Equal(item.Key, box.Text);
      box.Text = name;
      // Enter on key-up commits the typed key.
      Raise(box, "OnKeyUp", new KeyEventArgs(Keys.Enter));
    }

    /// <summary>
    /// A blank bitmap of the given size is encoded as PNG, so the bytes form a valid image.
    /// </summary>
    static byte[] Png(int width, int height)
    {
      using (Bitmap bmp = new Bitmap(width, height))
      using (MemoryStream ms = new MemoryStream())
      {
        bmp.Save(ms, ImageFormat.Png);
        return ms.ToArray();
      }
    }

    DataRow Image(string key)
    {
      return _engine.ExecuteRowReader("select * from MDImageList where ImageKey=@K", "MDImageList", key);
    }

    [Fact]
    public void F9_EditMetaImageList_AddsImageFileAndRenamesIt()
    {
      // The dropped file's name without its extension becomes the image key.
      string key = Server.UniqueName("Img"), path = Path.Combine(Path.GetTempPath(), key + ".png");
      File.WriteAllBytes(path, Png(120, 60));
      Assert.Equal(0, Drive(() => EditMetaImageList.ShowDialog(new MetadataCache(_engine)),
        f => Raise(Find<FlowLayoutPanel>(f, "flowPanel"), "OnDragDrop",
                   new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy)),
        f =>
        {
          MetaImageListItem item = Images(f).First(i => i.Key == key);
          Rename(item, key + "X");
          Assert.Equal(key + "X", item.Key);
          f.Close();
        }));
      // The stored bytes equal the file's, so the image is saved as read; the old key no longer
      // has a row.
      Assert.Equal(File.ReadAllBytes(path), (byte[])Image(key + "X")["ImageValue"]);
      Assert.Null(Image(key));
    }

    [Fact]
    public void EditMetaImageList_RenameToTakenKeyKeepsOldKeyAndDeleteTakesTheSelectedImage()
    {
      string a = Server.UniqueName("ImgA"), b = Server.UniqueName("ImgB");
      foreach (string k in new[] { a, b })
        _engine.ExecuteNonQuery("insert into MDImageList (ImageKey, ImageValue) values (@K, @V)", k, Png(8, 8));
      string message = null;
      Drive(() => EditMetaImageList.ShowDialog(new MetadataCache(_engine)),
        f => Rename(Images(f).First(i => i.Key == a), b),
        m => { message = m.Text; m.Close(); },
        f =>
        {
          MetaImageListItem item = Images(f).First(i => i.Key == a);
          ToolStripItem delete = f.Controls.OfType<ToolStrip>().First().Items["cmdDeleteImage"];
          // Delete is disabled while no image is selected.
          Assert.False(delete.Enabled);
          Raise(item, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
          // Selecting b clears a's selection, so the delete below removes b.
          Raise(Images(f).First(i => i.Key == b), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
          Assert.False(item.Selected);
          delete.PerformClick();
          Assert.Contains(item, Images(f));
          Assert.DoesNotContain(b, Images(f).Select(i => i.Key));
          f.Close();
        });
      // Renaming onto a key that is taken raises a message titled "Rename Image" and leaves both
      // keys in place.
      Assert.Equal("Rename Image", message);
      Assert.NotNull(Image(a));
      Assert.Null(Image(b));
    }

    string Parameter(string name)
    {
      DataRow dr = _engine.ExecuteRowReader("select Value from MDParameters where Name=@N", "MDParameters", name);
      // Returns null both when no row exists and when Value is not a string.
      return dr == null ? null : dr["Value"] as string;
    }

    static void SetValue(Form f, string name, string value)
    {
      DataGridView grid = Find<DataGridView>(f, "gridParams");
      // Calling Equals on name, not on the cell value, copes with rows whose first cell is null.
      DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => name.Equals(r.Cells[0].Value));
      grid.CurrentCell = row.Cells[1];
      // BeginEdit creates the editing control whose text is set; EndEdit commits that text to the
      // cell.
      grid.BeginEdit(false);
      grid.EditingControl.Text = value;
      grid.EndEdit();
    }

    [Fact]
    public void F9_EditParameters_SavesNewParameter()
    {
      string name = Server.UniqueName("Par");
      Assert.Equal(0, Drive(() => EditParameters.ShowDialog(new MetadataCache(_engine)),
        f => Click(f, "cmdAdd"), Enter(name),
        f => { SetValue(f, name, "42"); Click(f, "cmdSave"); f.Close(); }));
      Assert.Equal("42", Parameter(name));
    }

    [Fact]
    public void EditParameters_DiscardClosesWithoutSavingAndCancelAddsNothing()
    {
      string name = Server.UniqueName("Par"), kept = Server.UniqueName("Par");
      _engine.ExecuteNonQuery("insert into MDParameters (Name, Value) values (@N, 'old')", kept);
      int rows = 0;
      // Cancel on the add box adds no grid row. The second add is named, then kept's value is
      // edited and the dialog is closed without saving. A result of 0 shows that closing left no
      // prompt open.
      Assert.Equal(0, Drive(() => EditParameters.ShowDialog(new MetadataCache(_engine)),
        f => { rows = Find<DataGridView>(f, "gridParams").Rows.Count; Click(f, "cmdAdd"); },
        m => ((Button)m.CancelButton).PerformClick(),
        f =>
        {
          Assert.Equal(rows, Find<DataGridView>(f, "gridParams").Rows.Count);
          Click(f, "cmdAdd");
        },
        Enter(name),
        f => { SetValue(f, kept, "new"); Click(f, "cmdClose"); }));
      Assert.Null(Parameter(name));
      // The new name was never stored, and kept still holds its old value.
      Assert.Equal("old", Parameter(kept));
    }

    [Fact]
    public void F9_EditUserRoles_GrantsAndRevokesARole()
    {
      string user = Server.UniqueName("clerk"), role = Server.UniqueName("Role");
      // The new login and role give a user and role that no other test touches.
      _engine.LoginCreate(user, "Pass'1");
      _engine.RoleAdd(role);
      DataEngine clerk = new DataEngine();
      // The clerk connects as the new login by swapping the credentials in the shared connection
      // string.
      clerk.Connect(Server.ConnectionString.Replace("User ID=sa;Password=Secret#1", "User ID=" + user + ";Password=Pass'1"), true);
      // on chooses grant or revoke. Before the change, the role must be in the opposite state, and
      // the role name must not appear in the user list.
      Func<bool, Action<Form>> apply = on => f =>
      {
        ListBox users = Find<ListBox>(f, "lstUsers");
        Assert.Contains(user, users.Items.Cast<string>());
        Assert.DoesNotContain(role, users.Items.Cast<string>());
        users.SelectedItem = user;
        Assert.Equal(!on, Find<RoleList>(f, "roles").Items.Cast<ListViewItem>().First(i => i.Text == role).Checked);
        Check(Find<RoleList>(f, "roles"), role, on);
        Click(f, "cmdApply");
        f.Close();
      };
      Assert.Equal(0, Drive(() => EditUserRoles.ShowDialog(_engine), apply(true)));
      // The grant takes effect for the login itself, not only in the editor.
      Assert.True(clerk.IsRoleGranted(role));
      Drive(() => EditUserRoles.ShowDialog(_engine), apply(false));
      clerk.ClearRoles();
      Assert.False(clerk.IsRoleGranted(role));
    }
  

    /// <summary>
    /// A table with a key and the text fields Name, Code, Hidden and Extra, synced into MDFields
    /// with Ordinals 1 to 4; Name, Code and Extra are shown as grid columns.
    /// </summary>
    string AddTable(MetadataCache cache)
    {
      string table = Server.UniqueName("Meta");
      _engine.ExecuteNonQuery("create table " + table + " (UUID nvarchar(48) primary key, Name nvarchar(50), Code nvarchar(50), Hidden nvarchar(50), Extra nvarchar(50))");
      cache.SyncTableMetadata(table, false);
      string[] fields = { "UUID", "Name", "Code", "Hidden", "Extra" };
      // UUID gets Ordinal −1 and no grid column. Name, Code, Hidden and Extra get 1 to 4, and only
      // Hidden (i = 3) is left out of the grid.
      for (int i = 0; i < fields.Length; i++)
        _engine.ExecuteNonQuery("update MDFields set Ordinal=@O, ShowColumn=@C where TableName=@T and FieldName=@F", i == 0 ? -1 : i, i != 0 && i != 3, table, fields[i]);
      return table;
    }

    /// <summary>The tree node at the path of node texts under the root, expanding each on the way.</summary>
    static TreeNode Node(Form f, params string[] path)
    {
      TreeNode node = Find<TreeView>(f, "treeMetadata").Nodes[0];
      // Each node is expanded before its children are searched, so nodes that are filled on
      // expansion exist.
      foreach (string text in path) { node.Expand(); node = node.Nodes.Cast<TreeNode>().First(n => n.Text == text); }
      return node;
    }

    static void Select(Form f, params string[] path)
    {
      Find<TreeView>(f, "treeMetadata").SelectedNode = Node(f, path);
    }

    static System.Collections.Generic.IEnumerable<Control> All(Control c)
    {
      // Each control is followed by all its descendants, depth first, which reaches the property
      // grid's inner edit box and buttons.
      return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    }

    static PropertyGrid Pick(Form f, string property)
    {
      PropertyGrid grid = Find<PropertyGrid>(f, "Properties");
      GridItem root = grid.SelectedGridItem;
      while (root.Parent != null) { root = root.Parent; }
      // Walking up from the selected item reaches the grid root. Properties sit two levels below
      // it, under their category items, and are matched by label.
      grid.SelectedGridItem = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).First(i => i.Label == property);
      return grid;
    }

    /// <summary>Presses the "..." button of the property in the grid.</summary>
    static void Dialog(Form f, string property)
    {
      All(Pick(f, property)).OfType<Button>().First(b => b.Visible).PerformClick();
    }

    /// <summary>Selects the property in the grid and types the value into its text box, ended by Enter.</summary>
    static void Edit(Form f, string property, string value)
    {
      TextBox box = All(Pick(f, property)).OfType<TextBox>().First(t => t.Visible);
      box.Text = value;
      Message enter = Message.Create(box.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
      // Passing Enter through PreProcessMessage lets the grid commit the typed value as it would
      // for a real key press.
      box.PreProcessMessage(ref enter);
    }

    static void Menu(Form f, string button, string item)
    {
      ((ToolStripDropDownItem)f.Controls.OfType<ToolStrip>().First().Items[button]).DropDownItems[item].PerformClick();
    }

    static void Filter(Form f, string text)
    {
      // Every tree walk in these tests is preceded by typing the table name here.
      Find<ToolStrip>(f, "toolbarFilter").Items["txtFilter"].Text = text;
    }

    static string[] Children(Form f, params string[] path)
    {
      TreeNode node = Node(f, path);
      node.Expand();
      return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
    }

    static readonly Action<Form> Confirm = m => All(m).OfType<Button>().First(x => x.DialogResult == DialogResult.OK).PerformClick();

    object[] Fields(string table)
    {
      // The rows are ordered by FieldName and flattened to name, ordinal and caption triples, so
      // two tables compare element by element.
      return _engine.ExecuteTableReader("select FieldName, Ordinal, Caption from MDFields where TableName=@T order by FieldName", "MDFields", table)
                    .Rows.Cast<DataRow>().SelectMany(r => r.ItemArray).ToArray();
    }

    [Fact]
    public void F9_EditMetadata_SavesCaptionReordersAndDeletesColumn()
    {
      MetadataCache cache = new MetadataCache(_engine);
      string table = AddTable(cache);
      // Only Name and Code get a form-page field type, so only they appear in the preview.
      _engine.ExecuteNonQuery("update MDFields set FormFieldType='SYTAREX.DataUI.FormPageFields.FieldText' where TableName=@T and FieldName in ('Name', 'Code')", table);
      // "Due Date" exists in both the table and MDFields; the space in its name needs brackets in
      // the alter.
      _engine.ExecuteNonQuery("alter table " + table + " add [Due Date] int");
      _engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName) values (@T, 'Due Date')", table);
      // The first step deletes Due Date, and Confirm answers the prompt. The next step previews
      // the page, captions Name, moves it below Code and deletes Extra, again confirmed.
      Assert.Equal(0, Drive(() => EditMetadata.ShowDialog(cache),
        f => { Filter(f, table); Select(f, "Tables", table, "Due Date"); Click(f, "cmdColumnDelete"); }, Confirm,
        f =>
        {
          Filter(f, table);
          Select(f, "Tables", table);
          Click(f, "cmdPreviewFormPage");
          Select(f, "Tables", table, "Name");
          Edit(f, "Caption", "Full Name");
          Click(f, "cmdFieldMoveDown");
          Select(f, "Tables", table, "Extra");
          Click(f, "cmdColumnDelete");
        },
        Confirm,
        f =>
        {
          // Tree nodes show field names, not captions, in ordinal order, with Code now ahead of
          // Name and Extra gone.
          Assert.Equal(new[] { "UUID", "Code", "Name", "Hidden" }, Children(f, "Tables", table));
          Select(f, "Tables", table);
          // The preview's controls are read in reverse of the collection order, giving Code, then
          // Name under its new caption.
          Assert.Equal(new[] { "Code", "Full Name" }, Find<FormPage>(f, "FormPagePreview").Controls.Cast<Control>().Reverse().Select(c => c.Text));
          f.Close();
        }));
      // Code and Name have swapped to Ordinals 1 and 2, Hidden ends with 1000, and every caption
      // except Name's equals the field name.
      Assert.Equal(new object[] { "Code", 1, "Code", "Hidden", 1000, "Hidden", "Name", 2, "Full Name", "UUID", -1, "UUID" },
                   Fields(table));
      // Deleting a column in the editor drops it from the physical table as well.
      Assert.False(_engine.ExecuteTableReader("select * from " + table, table).Columns.Contains("Extra"));
      Assert.False(_engine.ExecuteTableReader("select * from " + table, table).Columns.Contains("Due Date"));
    }

    [Fact]
    public void EditMetadata_VTableRejectsItsBaseNameLosesOnlyMetadataOnDeleteAndCopiesBaseBack()
    {
      MetadataCache cache = new MetadataCache(_engine);
      string table = AddTable(cache), vtable = table + "V";
      // The steps first ask for a VTable named after the base table in lower case, which is
      // refused with a message. They then create it properly and delete Extra from it. Finally
      // they copy the base metadata back and try a blank name.
      Assert.Equal(0, Drive(() => EditMetadata.ShowDialog(cache),
        f => { Filter(f, table); Select(f, "Tables", table); Menu(f, "cmdVTable", "cmdCreateVTable"); },
        Enter(table.ToLower()), m => m.Close(),
        f => Menu(f, "cmdVTable", "cmdCreateVTable"), Enter(vtable),
        f => { Select(f, "VTables", vtable, "Extra"); Click(f, "cmdColumnDelete"); },
        Confirm,
        f =>
        {
          Assert.DoesNotContain("Extra", Children(f, "VTables", vtable));
          Select(f, "VTables", vtable);
          Menu(f, "cmdVTable", "cmdVTableCopyBaseMetadata");
          Select(f, "Tables", table);
          Menu(f, "cmdVTable", "cmdCreateVTable");
        },
        Enter("  "), f => f.Close()));
      // The blank name created no MDTables row.
      Assert.Null(TableRow(""));
      // Only the base table's own row matches its name regardless of case.
      Assert.Equal(1, _engine.ExecuteTableReader("select * from MDTables where lower(TableName)=lower(@T)", "MDTables", table).Rows.Count);
      Assert.Equal(table, _engine.ExecuteRowReader("select PhysicalTableName from MDTables where TableName=@T", "MDTables", vtable)["PhysicalTableName"]);
      // Copying the base metadata back restores Extra, so the field triples match exactly.
      Assert.Equal(Fields(table), Fields(vtable));
      // Deleting Extra from the VTable removed only metadata; the physical column remains.
      Assert.True(_engine.ExecuteTableReader("select * from " + table, table).Columns.Contains("Extra"));
    }

    [Fact]
    public void EditMetadata_AddsColumnKeepsDialogOnRefusalAndSyncDropsAColumnGoneFromTheTable()
    {
      MetadataCache cache = new MetadataCache(_engine);
      string table = AddTable(cache), prefilled = null;
      Action<Form, string, string> add = (c, name, type) =>
      {
        // Fills the column dialog's name and type, then presses its accept button.
        c.Controls.OfType<TextBox>().First().Text = name;
        c.Controls.OfType<ComboBox>().First().Text = type;
        ((Button)c.AcceptButton).PerformClick();
      };
      // Extra already exists, so adding it is refused with a message and the column dialog stays
      // open for the next step.
      Assert.Equal(0, Drive(() => EditMetadata.ShowDialog(cache),
        f => { Filter(f, table); Select(f, "Tables", table, "Name"); Click(f, "cmdColumnAdd"); },
        c => add(c, "Extra", "int"), m => m.Close(),
        c => add(c, "Added", "int"),
        f =>
        {
          Assert.Contains("Added", Children(f, "Tables", table));
          // Hidden is dropped outside the editor, so only the sync can notice it.
          _engine.ExecuteNonQuery("alter table " + table + " drop column Hidden");
          Select(f, "Tables", table);
          Click(f, "cmdSyncTable");
        },
        t => { prefilled = t.Controls.OfType<TextBox>().First().Text; ((Button)t.AcceptButton).PerformClick(); },
        f => { Assert.Equal(new[] { "UUID", "Name", "Code", "Extra", "Added" }, Children(f, "Tables", table).OrderBy(n => n == "Added")); f.Close(); }));
      // The sync dialog's text box opened holding the table name.
      Assert.Equal(table, prefilled);
      // A new column's caption defaults to its field name.
      Assert.Equal("Added", _engine.ExecuteRowReader("select Caption from MDFields where TableName=@T and FieldName='Added'", "MDFields", table)["Caption"]);
      // The insert succeeds only if Added exists in the physical table as a column that takes an
      // int.
      _engine.ExecuteNonQuery("insert into " + table + " (UUID, Added) values ('x', 7)");
    }
  

    DataRow TableRow(string table)
    {
      return _engine.ExecuteRowReader("select * from MDTables where TableName=@T", "MDTables", table);
    }

    [Fact]
    public void EditMetadata_UpdateCaptionsAsksForBothSettingsThenWritesEachRow()
    {
      MetadataCache cache = new MetadataCache(_engine);
      string table = AddTable(cache), message = null;
      _engine.ExecuteNonQuery("insert into " + table + " (UUID, Name, Hidden) values ('a', 'Ann', '1'), ('b', 'Bob', '2')");
      // The first run, before any caption settings exist, only raises a message titled "Update
      // Captions".
      Drive(() => EditMetadata.ShowDialog(cache),
        f => { Filter(f, table); Select(f, "Tables", table); Menu(f, "cmmdTools", "cmdToolsUpdateCaptions"); },
        m => { message = m.Text; m.Close(); },
        f =>
        {
          Edit(f, "CaptionFieldName", "Code");
          // Each {Field} in the format is replaced by that row's value of the field.
          Edit(f, "CaptionFormat", "{Name}/{Hidden}");
          Menu(f, "cmmdTools", "cmdToolsUpdateCaptions");
          f.Close();
        });
      Assert.Equal("Update Captions", message);
      // Each row's Name and Hidden values were joined by the format and written into Code, the
      // caption field.
      Assert.Equal(new[] { "Ann/1", "Bob/2" }, _engine.ExecuteTableReader("select Code from " + table + " order by UUID", table).Rows.Cast<DataRow>().Select(r => r["Code"]));
      // The format is kept in the table's MDTables row.
      Assert.Equal("{Name}/{Hidden}", TableRow(table)["CaptionFormat"]);
    }

    [Fact]
    public void EditMetadata_ActionRoleStateXmlAndParameterEditorsOfThePropertyGridSave()
    {
      MetadataCache cache = new MetadataCache(_engine);
      string table = AddTable(cache), role = _engine.DatabaseRoles[0];
      Assert.Equal(0, Drive(() => EditMetadata.ShowDialog(cache),
        f => { Filter(f, table); Select(f, "Tables", table); Dialog(f, "ActionRoles"); },
        a =>
        {
          Find<ListBox>(a, "lstActions").SelectedItem = "Edit";
          Check(Find<RoleList>(a, "Roles"), role, true);
          Find<ListBox>(a, "lstActions").SelectedItem = "View";
          // The check made for Edit survives switching to View, so Save stores "Edit:" plus the
          // role, and View, which has none, is left out.
          Click(a, "cmdSave");
        },
        f => Dialog(f, "StateMachineXml"),
        x => { ((sytarexStateMachine.frmStateXMLEditor)x).Editor.XML = "<States/>"; Confirm(x); },
        f => { Select(f, "Tables", table, "Name"); Dialog(f, "ExtMetadata"); },
        p =>
        {
          DataGridView grid = Find<DataGridView>(p, "gridParams");
          // A name and value row in the parameter grid is stored as "Size=3" in the field's
          // ExtMetadata.
          grid.Rows.Add("Size", "3");
          ((Button)p.AcceptButton).PerformClick();
        },
        f => f.Close()));
      Assert.Equal("Edit:" + role, TableRow(table)["ActionRoles"]);
      Assert.Equal("<States/>", TableRow(table)["StateMachine"]);
      Assert.Equal("Size=3", _engine.ExecuteRowReader("select ExtMetadata from MDFields where TableName=@T and FieldName='Name'", "MDFields", table)["ExtMetadata"]);
    }
  }
}
