/*
 * Checks DataEngine rules that need little or no database: generated and literal UUIDs, how SQL
 * text with named parameters is bound to positional values, connection-string lookups, and role
 * grants given as a single name, an array or a comma list.
 */
using System.Data;
using System.Data.SqlClient;
using SYTAREX.Data;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>The rules the data engine's jobs rest on: UUIDs, positional parameters, role checks, connection-string keys.</summary>
  public class EngineRulesTests
  {
    [Fact]
    public void UUIDFormats()
    {
      Assert.True(DataEngine.IsUUID(DataEngine.NewUUID()));
      Assert.True(DataEngine.IsUUID("U20240102030405-0123456789ABCDEF0123456789ABCDEF"));
      Assert.False(DataEngine.IsUUID("X20240102" + new string('A', 32)));
      Assert.False(DataEngine.IsUUID(DataEngine.NewUUID() + "1"));
    }

    [Fact]
    public void ParametersTakeValuesInFirstAppearanceOrderSkippingLiterals()
    {
      DataEngine engine = Server.Connect<DataEngine>();
      // @x occurs twice and '@y' sits inside quotes, so two parameters exist: @x takes the first
      // value, 1, and @z takes the null, which is stored as DBNull.
      SqlCommand cmd = engine.BuildSqlCommand("select * from T where A=@x or B='@y' or C=@x and D=@z", 1, null);
      Assert.Equal(2, cmd.Parameters.Count);
      Assert.Equal(1, cmd.Parameters["@x"].Value);
      Assert.Equal(System.DBNull.Value, cmd.Parameters["@z"].Value);
      // The lookup matches the key regardless of case, and a key that is absent gives an empty
      // string rather than null.
      Assert.Equal("sa", engine.ConnectionStringParamter("user id"));
      Assert.Equal("", engine.ConnectionStringParamter("Missing"));
    }

    [Fact]
    public void RoleChecks()
    {
      DataEngine engine = Server.Connect<DataEngine>();
      // A blank name and an empty array both pass. An array holding one unknown role fails. A
      // comma list passes if any one listed role, here dbadmin, is held.
      Assert.True(engine.IsRoleGranted(" "));
      Assert.True(engine.IsRoleGranted(new string[0]));
      Assert.False(engine.IsRoleGranted(new[] { "", "NoSuchRole" }));
      Assert.True(engine.IsRoleGranted("NoSuchRole,dbadmin"));
    }
  }
}
