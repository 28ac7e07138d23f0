/*
 * Tests login and role management and two database objects: recursive record deletion and the
 * levelled component tree. ConnectAs opens a second engine under another login, so that login's
 * own view of its roles can be checked.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SYTAREX.Data;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Job D8 and the schema's own objects (DeleteRelatedRecords, GetComponentTree) on the SQL Server stand-in.</summary>
  public class ServerSecurityTests
  {
    readonly DataEngine _engine = Server.Connect<DataEngine>();

    static DataEngine ConnectAs(string user, string password)
    {
      DataEngine engine = new DataEngine();
      engine.Connect(Server.ConnectionString.Replace("User ID=sa;Password=Secret#1", "User ID=" + user + ";Password=" + password), true);
      return engine;
    }

    [Fact]
    public void D8_LoginsRolesAndGrants()
    {
      string user = Server.UniqueName("clerk"), role = Server.UniqueName("Role");
      // The password contains a single quote, which must reach the login unchanged.
      _engine.LoginCreate(user, "Pass'1");
      DataEngine clerk = ConnectAs(user, "Pass'1");
      Assert.Contains(user, _engine.DatabaseUsers);
      Assert.True(clerk.IsRoleGranted("db_datareader"));
      Assert.False(clerk.UserIsAdmin);
      Assert.True(_engine.UserIsAdmin);

      _engine.RoleAdd(role);
      Assert.Contains(role, _engine.DatabaseRoles);
      Assert.False(clerk.IsRoleGranted(role));
      _engine.RoleGrant(role, user);
      // ClearRoles drops the roles read earlier so the next check sees the grant. IsRoleGranted
      // takes a comma-separated list and passes if any listed role is held.
      clerk.ClearRoles();
      Assert.True(clerk.IsRoleGranted("nothing," + role));
      _engine.RoleRevoke(role, user);
      clerk.ClearRoles();
      Assert.False(clerk.IsRoleGranted(role));
      // GrantRole takes the user first and the role second, the reverse of RoleGrant.
      _engine.GrantRole(user, role);
      clerk.ClearRoles();
      Assert.True(clerk.IsRoleGranted(role));

      _engine.LoginAlter(user, "Pass2");
      // Clearing the pools forces fresh logins, so the old password is really checked against the
      // server.
      SqlConnection.ClearAllPools();
      Assert.Throws<SqlException>(() => ConnectAs(user, "Pass'1"));
      Assert.True(ConnectAs(user, "Pass2").Connected);
      _engine.LoginDrop(user);
      SqlConnection.ClearAllPools();
      Assert.DoesNotContain(user, _engine.DatabaseUsers);
      Assert.Throws<SqlException>(() => ConnectAs(user, "Pass2"));
    }

    [Fact]
    public void D6_DeleteRecordRemovesChildrenAndComponentTreeGivesLevels()
    {
      string top = DataEngine.NewUUID(), mid = DataEngine.NewUUID(), leaf = DataEngine.NewUUID();
      // Builds a three-level chain, top → mid → leaf, with each UUID used as its caption.
      foreach (string[] node in new[] { new[] { top, null }, new[] { mid, top }, new[] { leaf, mid } })
      {
        _engine.ExecuteNonQuery("insert into ComponentTree (UUID, UUIDParent, Caption) values (@UUID, @Parent, @Caption)", node[0], node[1], node[0]);
      }
      DataTable tree = _engine.ExecuteTableReader("SELECT * FROM GetComponentTree(@UUID) ORDER BY Level", "", top);
      Assert.Equal(new[] { top, mid, leaf }, tree.Rows.Cast<DataRow>().Select(r => (string)r["UUID"]));
      // Level counts depth from the requested node, starting at 0.
      Assert.Equal(new[] { 0, 1, 2 }, tree.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Level"])));

      // Deleting mid also removes its descendant leaf but leaves its parent top.
      _engine.DeleteRecord("ComponentTree", mid);
      Assert.Null(_engine.OpenRecord("ComponentTree", mid));
      Assert.Null(_engine.OpenRecord("ComponentTree", leaf));
      Assert.NotNull(_engine.OpenRecord("ComponentTree", top));
    }
  }
}
