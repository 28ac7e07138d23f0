using System.Windows.Forms;

namespace SYTAREX.UI.Graphite
{
  /// <summary>
  /// Picks the field that a list is sorted by, from the fields added with their captions.
  /// </summary>
  public class OrderBuilder : UserControl
  {
    private ComboBox cboField = new ComboBox();

    public OrderBuilder()
    {
      cboField.DropDownStyle = ComboBoxStyle.DropDownList;
      cboField.DisplayMember = "Value";
      cboField.Dock = DockStyle.Top;
      Controls.Add(cboField);
    }

    public void AddField(string Name, string Caption)
    {
      cboField.Items.Add(new System.Collections.Generic.KeyValuePair<string, string>(Name, Caption));
    }
  }
}
