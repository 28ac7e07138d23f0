using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.UI.Plastic
{
  public enum OfficeRendererStyles
  {
    VS2008,
    Office2007,
    VisualStudio,
    Office2007Blue,
    Office2007Silver,
    Silver,
    Colorful,
    VisualStudio2013,
    BlackAndWhite
  }

  /// <summary>
  /// A ToolStrip drawn in an Office style that can take a click while its window is inactive,
  /// keep from highlighting items then, and draw its buttons' frames even when the mouse is not on
  /// them.
  /// </summary>
  public class PlasticToolStrip : ToolStrip
  {
    const int WM_MOUSEACTIVATE = 0x21;
    const int MA_ACTIVATEANDEAT = 2;
    const int MA_ACTIVATE = 1;

    private bool _blnClickThrough;
    private bool _blnSuppressHighlighting;
    private bool _blnShowButtonAlways;
    private bool _blnShowDropButtonAlways;
    private OfficeRendererStyles _RendererStyle = OfficeRendererStyles.VS2008;

    public PlasticToolStrip()
    {
      this.Renderer = new PlasticRenderer(this);
    }

    /// <summary>
    /// The first click on the strip of an inactive window both activates it and clicks the item.
    /// </summary>
    public bool ClickThrough
    {
      get { return _blnClickThrough; }
      set { _blnClickThrough = value; }
    }

    /// <summary>
    /// Items are not highlighted under the mouse while the strip's window is not the active one.
    /// </summary>
    public bool SuppressHighlighting
    {
      get { return _blnSuppressHighlighting; }
      set { _blnSuppressHighlighting = value; }
    }

    /// <summary>
    /// Button frames are drawn whether or not the mouse is on them.
    /// </summary>
    public bool ShowButtonAlways
    {
      get { return _blnShowButtonAlways; }
      set { _blnShowButtonAlways = value; Invalidate(); }
    }

    /// <summary>
    /// Drop-down and split button frames are drawn whether or not the mouse is on them.
    /// </summary>
    public bool ShowDropButtonAlways
    {
      get { return _blnShowDropButtonAlways; }
      set { _blnShowDropButtonAlways = value; Invalidate(); }
    }

    /// <summary>
    /// The Office look the strip is drawn in; so far every style is drawn in the VS2008 look.
    /// </summary>
    public OfficeRendererStyles OfficeRendererStyle
    {
      get { return _RendererStyle; }
      set { _RendererStyle = value; }
    }

    protected override void WndProc(ref Message m)
    {
      base.WndProc(ref m);
      if (_blnClickThrough && m.Msg == WM_MOUSEACTIVATE && m.Result == (System.IntPtr)MA_ACTIVATEANDEAT)
      {
        m.Result = (System.IntPtr)MA_ACTIVATE;
      }
    }

    protected override void OnMouseMove(MouseEventArgs mea)
    {
      if (_blnSuppressHighlighting && Form.ActiveForm != FindForm()) { return; }
      base.OnMouseMove(mea);
    }

    class PlasticRenderer : ToolStripProfessionalRenderer
    {
      private PlasticToolStrip _Strip;

      public PlasticRenderer(PlasticToolStrip Strip)
      {
        _Strip = Strip;
        this.RoundedEdges = false;
      }

      protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
      {
        base.OnRenderButtonBackground(e);
        if (_Strip.ShowButtonAlways) { DrawFrame(e); }
      }

      protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
      {
        base.OnRenderDropDownButtonBackground(e);
        if (_Strip.ShowDropButtonAlways) { DrawFrame(e); }
      }

      protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
      {
        base.OnRenderSplitButtonBackground(e);
        if (_Strip.ShowDropButtonAlways) { DrawFrame(e); }
      }

      void DrawFrame(ToolStripItemRenderEventArgs e)
      {
        if (e.Item.Selected || e.Item.Pressed) { return; }
        Rectangle rect = new Rectangle(Point.Empty, e.Item.Size);
        rect.Width--; rect.Height--;
        using (Pen pen = new Pen(ColorTable.ButtonSelectedBorder))
        {
          e.Graphics.DrawRectangle(pen, rect);
        }
      }
    }
  }
}
