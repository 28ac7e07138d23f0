using System.Windows.Forms;

namespace SYTAREX.UI.Plastic
{
  /// <summary>
  /// The status-bar counterpart of PlasticToolStrip, with the same style settings.
  /// </summary>
  public class PlasticStatusStrip : StatusStrip
  {
    public OfficeRendererStyles OfficeRendererStyle { get; set; }
    public bool ShowButtonAlways { get; set; }
    public bool ShowDropButtonAlways { get; set; }
  }
}
