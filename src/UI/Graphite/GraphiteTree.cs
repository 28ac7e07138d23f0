using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.UI.Graphite
{
  /// <summary>
  /// A TreeView that draws its nodes itself (DrawMode OwnerDrawAll): lines, expand boxes, the
  /// node image and the text, the selected node in the highlight colours.
  /// </summary>
  public class GraphiteTree : TreeView
  {
    private Color _HilightBackground = SystemColors.Highlight;
    private Color _HilightText = SystemColors.HighlightText;

    /// <summary>
    /// Background of the selected node's text
    /// </summary>
    public Color HilightBackground
    {
      get { return _HilightBackground; }
      set { _HilightBackground = value; Invalidate(); }
    }

    /// <summary>
    /// Colour of the selected node's text
    /// </summary>
    public Color HilightText
    {
      get { return _HilightText; }
      set { _HilightText = value; Invalidate(); }
    }

    /// <summary>
    /// The selected node; Mono forgets it with the handle (the tree of a closed dialog), so the
    /// last one is kept for then.
    /// </summary>
    public new TreeNode SelectedNode
    {
      get { return IsHandleCreated || _selected == null ? base.SelectedNode : _selected; }
      set { _selected = null; base.SelectedNode = value; }
    }
    private TreeNode _selected;

    protected override void OnHandleDestroyed(System.EventArgs e)
    {
      _selected = base.SelectedNode;
      base.OnHandleDestroyed(e);
    }

    /// <summary>
    /// The image the node is drawn with: its key or index in ImageList, else the tree's; a blank
    /// image when there is none.
    /// </summary>
    public Image GetNodeImage(TreeNode Node)
    {
      Size size = ImageList == null ? new Size(16, 16) : ImageList.ImageSize;
      if (ImageList != null)
      {
        string key = Node.IsSelected && Node.SelectedImageKey.Length > 0 ? Node.SelectedImageKey : Node.ImageKey;
        if (key.Length > 0 && ImageList.Images.ContainsKey(key))
          return ImageList.Images[key];
        int index = Node.ImageIndex >= 0 ? Node.ImageIndex : ImageIndex;
        if (index >= 0 && index < ImageList.Images.Count)
          return ImageList.Images[index];
      }
      return new Bitmap(size.Width, size.Height);
    }

    protected override void OnDrawNode(DrawTreeNodeEventArgs e)
    {
      base.OnDrawNode(e);
      if (DrawMode != TreeViewDrawMode.OwnerDrawAll || e.Node.Bounds.IsEmpty)
      {
        e.DrawDefault = true;
        return;
      }
      TreeNode node = e.Node;
      Rectangle text = node.Bounds;
      int imageWidth = ImageList == null ? 0 : ImageList.ImageSize.Width + 3;
      int midY = text.Top + text.Height / 2;
      int boxX = text.Left - imageWidth - Indent / 2;

      // Lines and the expand box
      using (Pen pen = new Pen(Color.Silver) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
      {
        if (ShowLines && (node.Parent != null || ShowRootLines))
          e.Graphics.DrawLine(pen, boxX, midY, text.Left - imageWidth, midY);
        if (ShowPlusMinus && node.Nodes.Count > 0)
        {
          Rectangle box = new Rectangle(boxX - 4, midY - 4, 8, 8);
          e.Graphics.FillRectangle(SystemBrushes.Window, box);
          e.Graphics.DrawRectangle(Pens.Gray, box);
          e.Graphics.DrawLine(Pens.Black, box.Left + 2, midY, box.Right - 2, midY);
          if (!node.IsExpanded)
            e.Graphics.DrawLine(Pens.Black, boxX, box.Top + 2, boxX, box.Bottom - 2);
        }
      }

      // Image and text
      if (ImageList != null)
        e.Graphics.DrawImage(GetNodeImage(node), text.Left - imageWidth, midY - ImageList.ImageSize.Height / 2);
      Font font = node.NodeFont ?? Font;
      Rectangle label = new Rectangle(text.Left, text.Top, TextRenderer.MeasureText(node.Text, font).Width + 2, text.Height);
      bool selected = node.IsSelected && (Focused || !HideSelection);
      if (selected)
        using (SolidBrush brush = new SolidBrush(_HilightBackground))
          e.Graphics.FillRectangle(brush, label);
      TextRenderer.DrawText(e.Graphics, node.Text, font, label, selected ? _HilightText : (node.ForeColor.IsEmpty ? ForeColor : node.ForeColor),
                            TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
    }
  }
}
