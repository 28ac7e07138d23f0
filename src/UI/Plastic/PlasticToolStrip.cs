using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.UI.Plastic
{
  public enum OfficeRendererStyles
  {
    VS2008,
    Plastic,
    Colorful,
    Office2007,
    Office2007Blue,
    Office2007Silver,
    Silver,
    BlackAndWhite,
    VisualStudio,
    VisualStudio2013,
    Default
  }

  /// <summary>
  /// A strip whose renderer can draw button frames when the mouse is not on them.
  /// </summary>
  interface IPlasticStrip
  {
    bool ShowButtonAlways { get; }
    bool ShowDropButtonAlways { get; }
  }

  /// <summary>
  /// A ToolStrip drawn in an Office style that can take a click while its window is inactive,
  /// keep from highlighting items then, and draw its buttons' frames even when the mouse is not on
  /// them.
  /// </summary>
  public class PlasticToolStrip : ToolStrip, IPlasticStrip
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
      this.Renderer = CreateRenderer(this, _RendererStyle);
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
    /// The Office look the strip is drawn in: Default is the system look, VS2008 the plain
    /// professional colours, the others a tint of their own.
    /// </summary>
    public OfficeRendererStyles OfficeRendererStyle
    {
      get { return _RendererStyle; }
      set { _RendererStyle = value; this.Renderer = CreateRenderer(this, value); }
    }

    internal static ToolStripRenderer CreateRenderer(IPlasticStrip Strip, OfficeRendererStyles Style)
    {
      switch (Style)
      {
        case OfficeRendererStyles.Default: return new ToolStripSystemRenderer();
        case OfficeRendererStyles.VS2008: return new PlasticRenderer(Strip, new ProfessionalColorTable());
        case OfficeRendererStyles.Plastic: return new PlasticRenderer(Strip, new TintColorTable(Color.FromArgb(226, 226, 226)));
        case OfficeRendererStyles.Colorful: return new PlasticRenderer(Strip, new TintColorTable(Color.FromArgb(173, 209, 255)));
        case OfficeRendererStyles.Office2007:
        case OfficeRendererStyles.Office2007Blue: return new PlasticRenderer(Strip, new TintColorTable(Color.FromArgb(191, 219, 255)));
        case OfficeRendererStyles.Office2007Silver:
        case OfficeRendererStyles.Silver: return new PlasticRenderer(Strip, new TintColorTable(Color.FromArgb(208, 212, 221)));
        case OfficeRendererStyles.BlackAndWhite: return new PlasticRenderer(Strip, new TintColorTable(Color.White));
        case OfficeRendererStyles.VisualStudio: return new PlasticRenderer(Strip, new TintColorTable(Color.FromArgb(188, 199, 216)));
        default: return new PlasticRenderer(Strip, new TintColorTable(Color.FromArgb(238, 238, 242)));
      }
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

    /// <summary>
    /// Strip backgrounds in a gradient from white to the tint; buttons under the mouse in the
    /// tint, darker when pressed.
    /// </summary>
    class TintColorTable : ProfessionalColorTable
    {
      private Color _Tint;

      public TintColorTable(Color Tint)
      {
        _Tint = Tint;
      }

      Color Mix(float Amount)
      {
        return Color.FromArgb((int)(255 - (255 - _Tint.R) * Amount), (int)(255 - (255 - _Tint.G) * Amount), (int)(255 - (255 - _Tint.B) * Amount));
      }

      public override Color ToolStripGradientBegin { get { return Mix(0.2f); } }
      public override Color ToolStripGradientMiddle { get { return Mix(0.6f); } }
      public override Color ToolStripGradientEnd { get { return _Tint; } }
      public override Color StatusStripGradientBegin { get { return Mix(0.2f); } }
      public override Color StatusStripGradientEnd { get { return _Tint; } }
      public override Color ToolStripBorder { get { return Mix(1.4f); } }
      public override Color ButtonSelectedGradientBegin { get { return Mix(0.5f); } }
      public override Color ButtonSelectedGradientMiddle { get { return Mix(0.7f); } }
      public override Color ButtonSelectedGradientEnd { get { return Mix(0.9f); } }
      public override Color ButtonSelectedBorder { get { return Mix(1.6f); } }
      public override Color ButtonPressedGradientBegin { get { return Mix(1.2f); } }
      public override Color ButtonPressedGradientMiddle { get { return Mix(1.3f); } }
      public override Color ButtonPressedGradientEnd { get { return Mix(1.4f); } }
    }

    class PlasticRenderer : ToolStripProfessionalRenderer
    {
      private IPlasticStrip _Strip;

      public PlasticRenderer(IPlasticStrip Strip, ProfessionalColorTable Colors) : base(Colors)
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
