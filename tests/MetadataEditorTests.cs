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
    /// steps. Forms still open after the last step (or a failed one) are closed; returns how many.
    /// </summary>
    static int Drive(Action call, params Action<Form>[] steps)
    {
      int next = 0, closed = 0;
      bool pending = false;
      Exception error = null;
      using (Timer timer = new Timer { Interval = 150 })
      {
        timer.Tick += delegate
        {
          Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
          if (top == null || pending) { return; }
          if (next == steps.Length || error != null) { closed++; top.Close(); return; }
          Action<Form> step = steps[next++];
          pending = true;
          top.BeginInvoke((MethodInvoker)delegate { pending = false; try { step(top); } catch (Exception e) { error = error ?? e; } });
        };
        timer.Start();
        call();
      }
      if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); }
      return closed;
    }

    static T Find<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true)[0]; }

    static void Click(Form f, string item)
    {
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
      Assert.Equal(0, Drive(() => EditFunctionRoles.ShowDialog(_engine),
        f => Click(f, "cmdAdd"), Enter(function),
        f => Click(f, "cmdAddRole"), Enter(role),
        f =>
        {
          Assert.Equal(function, Find<ListBox>(f, "lstFunctions").Text);
          // Mono's ListBox keeps the selected index through a sort, so the list may still show
          // the roles of the function that was selected before: the checks are set one by one.
          foreach (ListViewItem i in Find<RoleList>(f, "roles").Items) { i.Checked = i.Text == role; }
          Click(f, "cmdApply");
          f.Close();
        }));
      Assert.Equal(role, FunctionRoles(function));
      Assert.Contains(role, _engine.DatabaseRoles);
    }

    [Fact]
    public void EditFunctionRoles_RejectsDuplicateAndEmptyNamesKeepsRolesPerFunctionAndDeletes()
    {
      string a = Server.UniqueName("FnA"), b = Server.UniqueName("FnB"), role = _engine.DatabaseRoles[0];
      _engine.ExecuteNonQuery("insert into MDFunctionRoles (FunctionName, Roles) values (@F, @R)", a, role);
      _engine.ExecuteNonQuery("insert into MDFunctionRoles (FunctionName, Roles) values (@F, '')", b);
      string message = null;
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
          Click(f, "cmdDelete");
        },
        m => ((Button)m.AcceptButton ?? m.Controls.OfType<Button>().First(x => x.DialogResult == DialogResult.OK)).PerformClick(),
        f => { Assert.Equal(0, Find<ListBox>(f, "lstFunctions").SelectedIndex); f.Close(); });
      Assert.Equal("Add Function", message);
      Assert.Equal(1, _engine.ExecuteTableReader("select * from MDFunctionRoles where FunctionName=@F", "", a).Rows.Count);
      Assert.Null(_engine.ExecuteRowReader("select * from MDFunctionRoles where FunctionName=@F", "", b));
      Assert.Equal(0, _engine.ExecuteTableReader("select * from MDFunctionRoles where FunctionName=''", "").Rows.Count);
    }

    static MetaImageListItem[] Images(Form f)
    {
      return Find<FlowLayoutPanel>(f, "flowPanel").Controls.OfType<MetaImageListItem>().ToArray();
    }

    /// <summary>Double-clicks the caption of an image, types the name and presses Enter.</summary>
    static void Rename(MetaImageListItem item, string name)
    {
      Raise(item, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 50, 120, 0));
      Raise(item, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 50, 120, 0));
      TextBox box = item.Controls.OfType<TextBox>().First();
      Assert.Equal(item.Key, box.Text);
      box.Text = name;
      Raise(box, "OnKeyUp", new KeyEventArgs(Keys.Enter));
    }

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
          Assert.False(delete.Enabled);
          Raise(item, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
          Raise(Images(f).First(i => i.Key == b), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
          Assert.False(item.Selected);
          delete.PerformClick();
          Assert.Contains(item, Images(f));
          Assert.DoesNotContain(b, Images(f).Select(i => i.Key));
          f.Close();
        });
      Assert.Equal("Rename Image", message);
      Assert.NotNull(Image(a));
      Assert.Null(Image(b));
    }

    string Parameter(string name)
    {
      DataRow dr = _engine.ExecuteRowReader("select Value from MDParameters where Name=@N", "MDParameters", name);
      return dr == null ? null : dr["Value"] as string;
    }

    static void SetValue(Form f, string name, string value)
    {
      DataGridView grid = Find<DataGridView>(f, "gridParams");
      DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => name.Equals(r.Cells[0].Value));
      grid.CurrentCell = row.Cells[1];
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
      Assert.Equal("old", Parameter(kept));
    }

    [Fact]
    public void F9_EditUserRoles_GrantsAndRevokesARole()
    {
      string user = Server.UniqueName("clerk"), role = Server.UniqueName("Role");
      _engine.LoginCreate(user, "Pass'1");
      _engine.RoleAdd(role);
      DataEngine clerk = new DataEngine();
      clerk.Connect(Server.ConnectionString.Replace("User ID=sa;Password=Secret#1", "User ID=" + user + ";Password=Pass'1"), true);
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
      Assert.True(clerk.IsRoleGranted(role));
      Drive(() => EditUserRoles.ShowDialog(_engine), apply(false));
      clerk.ClearRoles();
      Assert.False(clerk.IsRoleGranted(role));
    }
  }
}
