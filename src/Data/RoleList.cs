using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.Services;

namespace SYTAREX.DataUI.Editors
{
  /// <summary>
  /// A check-box list of the database roles. The checked roles are read and set as an array or as
  /// a comma-separated string; the list can show and change the roles of a function
  /// (MDFunctionRoles) or of a database user.
  /// </summary>
  public class RoleList : ListView
  {
    private DataEngine _Engine;
    /// <summary>
    /// The user whose roles SelectUserRoles showed, and the roles that user held then.
    /// </summary>
    private string _strUserName = "";
    private List<string> _colUserRoles = new List<string>();

    public RoleList()
    {
      this.CheckBoxes = true;
      this.View = View.List;
    }

    public void Init(DataEngine Engine)
    {
      _Engine = Engine;
      RefreshRoleList();
    }

    /// <summary>
    /// Lists the database roles again, keeping the roles that were checked.
    /// </summary>
    public void RefreshRoleList()
    {
      string[] astrSelected = SelectedRolesArray;
      this.Items.Clear();
      foreach (string strRole in _Engine.DatabaseRoles)
      {
        this.Items.Add(strRole);
      }
      SelectedRolesArray = astrSelected;
    }

    /// <summary>
    /// The checked roles; setting it checks the listed roles (names compared without case) and
    /// clears the others.
    /// </summary>
    public string[] SelectedRolesArray
    {
      get
      {
        List<string> colRoles = new List<string>();
        foreach (ListViewItem item in this.Items)
        {
          if (item.Checked) { colRoles.Add(item.Text); }
        }
        return colRoles.ToArray();
      }
      set
      {
        foreach (ListViewItem item in this.Items)
        {
          item.Checked = Array.Exists(value, r => string.Compare(r.Trim(), item.Text, true) == 0);
        }
      }
    }

    /// <summary>
    /// The checked roles as "role1,role2".
    /// </summary>
    public string SelectedRoles
    {
      get { return string.Join(",", SelectedRolesArray); }
      set { SelectedRolesArray = value.Length == 0 ? new string[0] : value.Split(','); }
    }

    public string Value
    {
      get { return SelectedRoles; }
      set { SelectedRoles = value; }
    }

    /// <summary>
    /// Checks the roles stored for a function in MDFunctionRoles; none for an unknown function.
    /// </summary>
    public void SelectFunctionRoles(string FunctionName)
    {
      DataRow dr = _Engine.ExecuteRowReader("select Roles from MDFunctionRoles where FunctionName=@FunctionName", "MDFunctionRoles", FunctionName);
      SelectedRoles = dr == null ? "" : SafeDataCaster.ToString(dr["Roles"], "");
    }

    /// <summary>
    /// Checks the roles the database user is a member of; UpdateUserRoles later saves the
    /// changes for this user.
    /// </summary>
    public void SelectUserRoles(string UserName)
    {
      _strUserName = UserName;
      _colUserRoles = new List<string>();
      DataTable dt = _Engine.ExecuteTableReader("select r.name from sys.database_role_members m " +
                                                "join sys.database_principals r on r.principal_id = m.role_principal_id " +
                                                "join sys.database_principals u on u.principal_id = m.member_principal_id " +
                                                "where u.name = @UserName", "", UserName);
      foreach (DataRow dr in dt.Rows)
      {
        _colUserRoles.Add(dr[0].ToString());
      }
      SelectedRolesArray = _colUserRoles.ToArray();
    }

    /// <summary>
    /// Grants the checked roles the selected user does not hold and revokes the unchecked ones
    /// the user holds.
    /// </summary>
    public void UpdateUserRoles()
    {
      if (_strUserName.Length == 0) { return; }
      foreach (ListViewItem item in this.Items)
      {
        bool blnHeld = _colUserRoles.Exists(r => string.Compare(r, item.Text, true) == 0);
        if (item.Checked && !blnHeld)
        {
          _Engine.RoleGrant(item.Text, _strUserName);
        }
        else if (!item.Checked && blnHeld)
        {
          _Engine.RoleRevoke(item.Text, _strUserName);
        }
      }
      SelectUserRoles(_strUserName);
    }
  }
}
