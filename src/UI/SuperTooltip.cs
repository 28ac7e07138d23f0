using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.UI.Popups
{
  /// <summary>
  /// Tooltips for controls and tool-strip items, each with an optional image, and a tip shown on
  /// demand at a screen point (ShowTip) until HideTooltip.
  /// </summary>
  public class SuperTooltip : Component
  {
    private ToolTip _tip = new ToolTip();
    private Dictionary<object, Image> _images = new Dictionary<object, Image>();
    private TipForm _form;

    public SuperTooltip()
    {
      _tip.Popup += Tip_Popup;
      _tip.Draw += Tip_Draw;
    }

    public SuperTooltip(IContainer container) : this()
    {
      container.Add(this);
    }

    /// <summary>Milliseconds the pointer rests on an item before its tip shows.</summary>
    public int InitialDelay
    {
      get { return _tip.InitialDelay; }
      set { _tip.InitialDelay = value; }
    }

    /// <summary>Milliseconds a tip stays shown.</summary>
    public int ShowDelay
    {
      get { return _tip.AutoPopDelay; }
      set { _tip.AutoPopDelay = value; }
    }

    /// <summary>
    /// Item is a Control or a ToolStripItem; other objects get no tip.
    /// </summary>
    public void SetToolTip(object Item, string Text)
    {
      if (Item is Control)
        _tip.SetToolTip((Control)Item, Text);
      else if (Item is ToolStripItem)
        ((ToolStripItem)Item).ToolTipText = Text;
    }

    /// <summary>
    /// The image drawn left of a control's tip; null removes it.
    /// </summary>
    public void SetToolTipImage(object Item, Image Image)
    {
      if (Image == null)
        _images.Remove(Item);
      else
      {
        _images[Item] = Image;
        _tip.OwnerDraw = true;
      }
    }

    private Image ImageOf(Control Control)
    {
      Image image;
      _images.TryGetValue(Control, out image);
      return image;
    }

    void Tip_Popup(object sender, PopupEventArgs e)
    {
      Image image = ImageOf(e.AssociatedControl);
      if (image != null)
        e.ToolTipSize = new Size(e.ToolTipSize.Width + image.Width + 4, System.Math.Max(e.ToolTipSize.Height, image.Height + 4));
    }

    void Tip_Draw(object sender, DrawToolTipEventArgs e)
    {
      e.DrawBackground();
      e.DrawBorder();
      Image image = ImageOf(e.AssociatedControl);
      int x = 0;
      if (image != null)
      {
        e.Graphics.DrawImage(image, 2, 2);
        x = image.Width + 4;
      }
      TextRenderer.DrawText(e.Graphics, e.ToolTipText, e.Font, new Rectangle(x + 2, 2, e.Bounds.Width - x - 4, e.Bounds.Height - 4), SystemColors.InfoText, TextFormatFlags.Left);
    }

    /// <summary>
    /// Shows Caption in bold over Text, with the image left of them, at a screen point; the tip is
    /// Width pixels wide and replaces any tip ShowTip showed before.
    /// </summary>
    public void ShowTip(Point Location, string Caption, string Text, Bitmap Image, int Width)
    {
      HideTooltip();
      _form = new TipForm();
      _form.Location = Location;
      int x = 4;
      if (Image != null)
      {
        _form.Controls.Add(new PictureBox { Image = Image, Location = new Point(4, 4), Size = Image.Size });
        x += Image.Width + 4;
      }
      Label caption = new Label { Text = Caption, AutoSize = true, MaximumSize = new Size(Width - x - 4, 0), Location = new Point(x, 4) };
      caption.Font = new Font(caption.Font, FontStyle.Bold);
      Label text = new Label { Text = Text, AutoSize = true, MaximumSize = new Size(Width - x - 4, 0) };
      _form.Controls.Add(caption);
      _form.Controls.Add(text);
      text.Location = new Point(x, caption.Bottom + 2);
      _form.ClientSize = new Size(Width, System.Math.Max(text.Bottom, Image == null ? 0 : Image.Height + 4) + 4);
      _form.Show();
    }

    public void HideTooltip()
    {
      if (_form != null)
      {
        _form.Dispose();
        _form = null;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        HideTooltip();
        _tip.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>A borderless window that shows without taking the focus.</summary>
    private class TipForm : Form
    {
      public TipForm()
      {
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        ShowInTaskbar = false;
        TopMost = true;
        BackColor = SystemColors.Info;
      }

      protected override bool ShowWithoutActivation
      {
        get { return true; }
      }
    }
  }
}
