using System.Windows.Forms;

namespace SYTAREX.DataUI
{
  /// <summary>
  /// Asks before something is deleted; OK confirms, and Cancel is the default button.
  /// </summary>
  public static class DeleteMessageBox
  {
    public static DialogResult ShowDialog(string Message, string Caption)
    {
      return MessageBox.Show(Message, Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
    }
  }
}
