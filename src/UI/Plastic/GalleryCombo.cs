using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.UI.Plastic.Gallery
{
  /// <summary>
  /// A drop-down list of gallery items, each picked by its key: the list shows an item's image, its
  /// caption in bold and its description below; the box shows the caption of the item picked.
  /// </summary>
  public class GalleryCombo : ComboBox
  {
    private class GalleryItem
    {
      public string Key, Caption, Description;
      public Image Image;
      public bool Enabled;
      public override string ToString() { return Caption; }
    }

    private int _intLastIndex = -1;

    public GalleryCombo()
    {
      DropDownStyle = ComboBoxStyle.DropDownList;
      DrawMode = DrawMode.OwnerDrawFixed;
      ItemHeight = 2 * Font.Height + 6;
    }

    /// <summary>
    /// Adds an item at the end of the list; a disabled item is shown grey and cannot be picked.
    /// </summary>
    public void AddItem(string Key, string Caption, string Description, Image Image, bool Enabled)
    {
      Items.Add(new GalleryItem { Key = Key, Caption = Caption, Description = Description, Image = Image, Enabled = Enabled });
    }

    /// <summary>
    /// The key of the item picked, "" when none; setting a key that no item has clears the pick.
    /// </summary>
    public string SelectedKey
    {
      get
      {
        GalleryItem item = SelectedItem as GalleryItem;
        return item == null ? "" : item.Key;
      }
      set
      {
        int index = -1;
        for (int i = 0; i < Items.Count; i++)
        {
          if (((GalleryItem)Items[i]).Key == value) { index = i; break; }
        }
        SelectedIndex = index;
      }
    }

    protected override void OnSelectedIndexChanged(System.EventArgs e)
    {
      if (SelectedIndex >= 0 && !((GalleryItem)Items[SelectedIndex]).Enabled)
      {
        SelectedIndex = _intLastIndex;
        return;
      }
      _intLastIndex = SelectedIndex;
      base.OnSelectedIndexChanged(e);
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      e.DrawBackground();
      if (e.Index < 0) { return; }
      GalleryItem item = (GalleryItem)Items[e.Index];
      Color color = !item.Enabled ? SystemColors.GrayText : (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor;
      if ((e.State & DrawItemState.ComboBoxEdit) != 0)
      {
        TextRenderer.DrawText(e.Graphics, item.Caption, Font, e.Bounds, color, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        return;
      }
      int x = e.Bounds.X + 2;
      if (item.Image != null)
      {
        e.Graphics.DrawImage(item.Image, x, e.Bounds.Y + 3);
        x += item.Image.Width + 4;
      }
      using (Font bold = new Font(Font, FontStyle.Bold))
      {
        TextRenderer.DrawText(e.Graphics, item.Caption, bold, new Point(x, e.Bounds.Y + 2), color);
      }
      TextRenderer.DrawText(e.Graphics, item.Description, Font, new Point(x, e.Bounds.Y + Font.Height + 4), color);
    }
  }
}
