/*
 * Tests RecordTree over tree tables and their views: browsing, adding, renaming, moving, deleting,
 * typed records and deep cloning. Each test gets a fresh shown form holding an editable tree, and
 * Open sets the table and view before Init. Rows are inserted directly, with a null parent meaning
 * top level. Captions are prefixed with the unique _name so a test can find its own rows among
 * others. Modal answers a blocking dialog from a timer, and Parent reads UUIDParent back to check
 * moves.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SYTAREX.DataUI;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Job F6: a RecordTree on PCFolders/vwPCTree and on ComponentTree with its Components detail rows.</summary>
  public class RecordTreeTests : IDisposable
  {
    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();
    readonly Form _form = new Form();
    /// <summary>
    /// AllowEdits turns on the edit operations these tests call.
    /// </summary>
    readonly RecordTree _tree = new RecordTree { Dock = DockStyle.Fill, AllowEdits = true };
    readonly string _name = Server.UniqueName("F");

    public RecordTreeTests()
    {
      _form.Controls.Add(_tree);
      _form.Show();
    }

    public void Dispose()
    {
      _form.Dispose();
    }

    void Open(string table, string view)
    {
      _tree.TableName = table;
      _tree.ViewName = view;
      _tree.Init(new MetadataCache(_engine));
    }

    /// <summary>
    /// A non-null recordTable marks the node as a typed record whose detail row lives in that
    /// table.
    /// </summary>
    string Insert(string table, string parent, string caption, string recordTable = null)
    {
      string uuid = DataEngine.NewUUID();
      _engine.ExecuteNonQuery("insert into " + table + " (UUID, UUIDParent, Caption, RecordTable) values (@U, @P, @C, @R)", uuid, parent, caption, recordTable);
      return uuid;
    }

    RecordTreeNode Node(TreeNodeCollection nodes, string uuid)
    {
      // Single fails if the UUID is missing or appears more than once among the nodes.
      return nodes.Cast<RecordTreeNode>().Single(n => n.UUID == uuid);
    }

    object Parent(string table, string uuid)
    {
      return _engine.OpenRecord(table, uuid)["UUIDParent"];
    }

    /// <summary>Runs a call that opens a modal form, handing the form to answer once it shows.</summary>
    static void Modal(Action call, Action<Form> answer)
    {
      // The timer stops at the first modal form found, so answer runs once. LastOrDefault picks
      // the form opened most recently.
      using (Timer timer = new Timer { Interval = 200 })
      {
        timer.Tick += delegate
        {
          Form f = Application.OpenForms.Cast<Form>().LastOrDefault(o => o.Modal);
          if (f != null) { timer.Stop(); answer(f); }
        };
        timer.Start();
        call();
      }
    }

    static void Click(Form f, string text)
    {
      // Ampersands are stripped because button text can carry a mnemonic marker.
      f.Controls.Cast<Control>().Where(c => c is Button).Cast<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
    }

    [Fact]
    public void F6_BrowseAddRenameMoveDelete()
    {
      string b = Insert("PCFolders", null, _name + "B"), a = Insert("PCFolders", null, _name + "A"), a1 = Insert("PCFolders", a, _name + "A1");
      _tree.TableName = "PCFolders";
      _tree.ViewName = "vwPCTree";
      _tree.Init(_engine);
      string[] top = _tree.RootNode.Nodes.Cast<RecordTreeNode>().Select(n => n.UUID).ToArray();
      // Top-level nodes sort by caption, so A comes before B.
      Assert.True(Array.IndexOf(top, a) >= 0 && Array.IndexOf(top, a) < Array.IndexOf(top, b));
      RecordTreeNode nodeA = Node(_tree.RootNode.Nodes, a);
      // Before expansion, A's first child node has image key "&". After Expand, its only child is
      // a1.
      Assert.Equal("&", nodeA.FirstNode.ImageKey);
      nodeA.Expand();
      Assert.Equal(a1, ((RecordTreeNode)nodeA.Nodes.Cast<RecordTreeNode>().Single()).UUID);

      _tree.SelectedNode = Node(_tree.RootNode.Nodes, b);
      // The new node goes under the selected node b, with the default caption "New Folder".
      RecordTreeNode added = _tree.AddRecordNode("Folder");
      Assert.Equal(b, Parent("PCFolders", added.UUID));
      Assert.Equal("New Folder", _engine.OpenRecord("PCFolders", added.UUID)["Caption"]);
      _tree.UpdateCaption(added, _name + "Renamed");
      Assert.Equal(_name + "Renamed", _engine.OpenRecord("PCFolders", added.UUID)["Caption"]);

      _tree.MoveFolder(added.UUID, a);
      Assert.Equal(a, Parent("PCFolders", added.UUID));
      // An empty target moves the node to the top level, which stores UUIDParent as NULL.
      _tree.MoveFolder(added.UUID, "");
      Assert.Equal(DBNull.Value, Parent("PCFolders", added.UUID));

      _tree.SelectedNode = added;
      // Answering Yes to the confirmation removes both the row and the node.
      Modal(_tree.DeleteRecord, f => Click(f, "Yes"));
      Assert.Null(_engine.OpenRecord("PCFolders", added.UUID));
      Assert.Null(added.TreeView);
      _tree.ConfirmDelete = false;
      _tree.SelectedNode = Node(_tree.RootNode.Nodes, b);
      // With ConfirmDelete off, the row is deleted; the No answer is given only if a modal box
      // opens.
      Modal(_tree.DeleteRecord, f => Click(f, "No"));
      Assert.Null(_engine.OpenRecord("PCFolders", b));
      // A delete that fails (here on a view) shows its error and keeps the node.
      _tree.TableName = "vwPCTree";
      _tree.SelectedNode = Node(_tree.RootNode.Nodes, a);
      Modal(_tree.DeleteRecord, f => Click(f, "OK"));
      Assert.NotNull(Node(_tree.RootNode.Nodes, a).TreeView);

      // Without a root caption the top-level rows are the tree's own nodes.
      _tree.TableName = "PCFolders";
      // With an empty RootCaption, RootNode is null and top-level rows sit directly in Tree.Nodes.
      _tree.RootCaption = "";
      _tree.Init(_engine);
      Assert.Null(_tree.RootNode);
      Assert.Equal(a, Node(_tree.Tree.Nodes, a).UUID);
    }

    [Fact]
    public void MoveDialogBrowsesItsOwnTreeAndMovesToTheRoot()
    {
      string a = Insert("ComponentTree", null, _name + "A"), a1 = Insert("ComponentTree", a, _name + "A1"), c = Insert("ComponentTree", null, _name + "C");
      Insert("ComponentTree", c, _name + "C1", "Components");
      Open("ComponentTree", "vwComponentTree");
      // Registers Components with a caption and an image. A node whose RecordTable is Components
      // then uses "Components" as its image key.
      _tree.AddTable("Components", "Component", new Bitmap(16, 16));
      RecordTreeNode nodeA = Node(_tree.RootNode.Nodes, a);
      nodeA.Expand();
      _tree.SelectedNode = Node(nodeA.Nodes, a1);
      Modal(_tree.MoveRecord, f =>
      {
        frmFolderMove move = (frmFolderMove)f;
        // The move dialog browses its own tree, and that tree's first node is its root.
        RecordTreeNode root = (RecordTreeNode)move.treeMove.Tree.Nodes[0], nodeC = Node(root.Nodes, c);
        nodeC.Expand();
        Assert.Equal(_name + "C1", nodeC.FirstNode.Text);
        Assert.Equal("Components", nodeC.FirstNode.ImageKey);
        // Choosing the dialog's root as the target moves a1 to the top level. It then has a NULL
        // parent and appears among the top-level nodes.
        move.treeMove.SelectedNode = root;
        move.cmdOK.PerformClick();
      });
      Assert.Equal(DBNull.Value, Parent("ComponentTree", a1));
      Assert.Contains(_tree.RootNode.Nodes.Cast<RecordTreeNode>(), n => n.UUID == a1);
    }

    [Fact]
    public void TypedRecordGetsItsDetailRowFromTheAddRecordHandler()
    {
      // Resets the Components metadata so that the add item's text is exactly "Component".
      _engine.ExecuteNonQuery("delete from MDTables where TableName = 'Components'");
      _engine.ExecuteNonQuery("insert into MDTables (TableName, Caption) values ('Components', 'Component')");
      _tree.TableName = "ComponentTree";
      _tree.ViewName = "vwComponentTree";
      // Init with a list of typed tables gives the toolbar an add drop-down with one item per
      // table.
      _tree.Init(new MetadataCache(_engine), new[] { "Components" });
      string caption = null;
      // The handler sees the default caption "New Component", fills the new detail row's
      // PartNumber and replaces the caption.
      _tree.AddRecord += (s, e) => { caption = e.Caption; e.Row["PartNumber"] = _name; e.Caption = _name + "P"; };
      _tree.SelectedNode = _tree.RootNode;
      ToolStripDropDownButton add = _tree.Toolbar.Items.OfType<ToolStripDropDownButton>().Single();
      add.ShowDropDown();
      add.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Component").PerformClick();
      add.HideDropDown();
      RecordTreeNode node = _tree.SelectedNode;
      Assert.Equal("Components", node.RecordTable);
      // The root was selected, so the new record has no parent.
      Assert.Equal(DBNull.Value, Parent("ComponentTree", node.UUID));
      Assert.Equal(_name, _engine.OpenRecord("Components", node.UUID)["PartNumber"]);
      Assert.Equal("New Component", caption);
    }

    [Fact]
    public void DeepCloneCopiesSubtreeWithDetailRowsAndNumberedCaptions()
    {
      string group = Insert("ComponentTree", null, _name), top = Insert("ComponentTree", group, "F86Pump07");
      string folder = Insert("ComponentTree", top, "Parts");
      string part = Insert("ComponentTree", folder, "Seal", "Components");
      _engine.ExecuteNonQuery("insert into Components (UUID, PartNumber, Quantity) values (@U, @P, @Q)", part, _name, 3);
      Open("ComponentTree", "vwComponentTree");
      Node(_tree.RootNode.Nodes, group).Expand();
      _tree.SelectedNode = Node(Node(_tree.RootNode.Nodes, group).Nodes, top);
      ToolStripItem clone = _tree.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "Clone");
      // The clone dialog's number box sets how many copies to make. The first run asks for two,
      // and the second accepts the dialog as it opens.
      Modal(clone.PerformClick, f => { f.Controls.OfType<NumericUpDown>().Single().Value = 2; Click(f, "OK"); });
      // Cloning changes the selection, so the original is selected again before the second clone.
      _tree.SelectedNode = Node(_tree.SelectedNode.Parent.Nodes, top);
      Modal(clone.PerformClick, f => Click(f, "OK"));

      DataTable copies = _engine.OpenTable("select * from ComponentTree where UUIDParent = @P and UUID <> @U order by Caption", group, top);
      Assert.Equal(new[] { "F86Pump08", "F86Pump08", "F86Pump09" }, copies.Rows.Cast<DataRow>().Select(r => (string)r["Caption"]));
      foreach (DataRow copy in copies.Rows)
      {
        // GetComponentTree returns the subtree ordered by Level. Row 0 is the copy itself, so
        // Skip(1) leaves its descendants, and row 2 is the copied Seal.
        DataTable tree = _engine.OpenTable("SELECT * FROM GetComponentTree(@UUID) ORDER BY Level", copy["UUID"]);
        Assert.Equal(new[] { "Parts", "Seal" }, tree.Rows.Cast<DataRow>().Skip(1).Select(r => (string)r["Caption"]));
        DataRow seal = _engine.OpenRecord("Components", (string)tree.Rows[2]["UUID"]);
        Assert.Equal(3, seal["Quantity"]);
      }
      // The original Seal plus three copied Seals gives four Components rows with this part
      // number.
      Assert.Equal(4, (int)_engine.OpenTable("select count(*) from Components where PartNumber = @P", _name).Rows[0][0]);
    }
  }
}
