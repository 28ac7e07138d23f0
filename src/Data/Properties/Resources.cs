using System.Drawing;

namespace SYTAREX.Data.Properties
{
  /// <summary>
  /// The library's images. The artwork is not to be had, so each is a blank placeholder of the
  /// size it is drawn at.
  /// </summary>
  internal static class Resources
  {
    // A new 32-bit Bitmap is fully transparent.
    static Bitmap Blank(int Size)
    {
      return new Bitmap(Size, Size);
    }

    internal static Bitmap TableGlyph { get { return Blank(16); } }
    internal static Bitmap ActionAdd { get { return Blank(16); } }
    internal static Bitmap FileSave { get { return Blank(16); } }
  }
}
