/*
 * Gives a status strip the same renderer choice as PlasticToolStrip. The style picks a renderer
 * through PlasticToolStrip.CreateRenderer, which gets the strip itself as an IPlasticStrip, so the
 * renderer reads ShowButtonAlways and ShowDropButtonAlways each time it paints.
 */
using System.Windows.Forms;

namespace SYTAREX.UI.Plastic
{
  /// <summary>
  /// A StatusStrip drawn in the same Office styles as PlasticToolStrip.
  /// </summary>
  public class PlasticStatusStrip : StatusStrip, IPlasticStrip
  {
    private bool _blnShowButtonAlways;
    private bool _blnShowDropButtonAlways;
    private OfficeRendererStyles _RendererStyle = OfficeRendererStyles.VS2008;

    public PlasticStatusStrip()
    {
      this.Renderer = PlasticToolStrip.CreateRenderer(this, _RendererStyle);
    }

    public bool ShowButtonAlways
    {
      get { return _blnShowButtonAlways; }
      // Invalidate repaints at once, so the renderer reads the new flag now rather than at the
      // next repaint.
      set { _blnShowButtonAlways = value; Invalidate(); }
    }

    public bool ShowDropButtonAlways
    {
      get { return _blnShowDropButtonAlways; }
      set { _blnShowDropButtonAlways = value; Invalidate(); }
    }

    public OfficeRendererStyles OfficeRendererStyle
    {
      get { return _RendererStyle; }
      // A new renderer is built on every set, so the new style shows immediately.
      set { _RendererStyle = value; this.Renderer = PlasticToolStrip.CreateRenderer(this, value); }
    }
  }
}
