using System.Windows.Forms;

namespace SYTAREX.UI.Popups
{
  /// <summary>
  /// A drop-down window that holds one control. It shows below another control and closes when
  /// the user clicks outside it or Close is called.
  /// </summary>
  public class Popup : ToolStripDropDown
  {
    private ToolStripControlHost _host;

    public Popup(Control Content)
    {
      AutoSize = false;
      Padding = Padding.Empty;
      Font = Content.Font;
      _host = new ToolStripControlHost(Content) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty };
      Items.Add(_host);
      // Mono's ToolStripControlHost disposes its control from its finalizer, on the finalizer
      // thread, which the X11 back end does not survive; the popup disposes the host instead.
      System.GC.SuppressFinalize(_host);
    }

    /// <summary>Fits the window to the content's current size.</summary>
    public void ResizeContents()
    {
      _host.Size = _host.Control.Size;
      Size = _host.Control.Size;
    }

    public void ShowBelow(Control Owner)
    {
      ResizeContents();
      Show(Owner, 0, Owner.Height);
    }
  }
}
