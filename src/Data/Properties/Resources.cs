/*
 * Serves the library's bitmaps as internal static properties, each returning a transparent Bitmap
 * built when it is read by one of the two Blank overloads. Square icons go through Blank(int), and
 * the few images with different width and height go through Blank(int, int). The class holds no
 * fields, so nothing is cached: every property read creates a new Bitmap and hands it to the
 * reader.
 */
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
      // Size serves as both width and height, so Blank(16) gives a 16 by 16 bitmap.
      return new Bitmap(Size, Size);
    }

    // A strip that is drawn in slices: its width and height.
    static Bitmap Blank(int Width, int Height)
    {
      // Width comes first, as in the Bitmap constructor, so Blank(21, 84) is 21 pixels wide and 84
      // high.
      return new Bitmap(Width, Height);
    }

    /// <summary>
    /// Each property here calls Blank again on every read, so reading ActionAdd twice gives two
    /// distinct 16 by 16 bitmaps, each held only by the code that read it.
    /// </summary>
    internal static Bitmap ActionAdd { get { return Blank(16); } }
    internal static Bitmap Actions { get { return Blank(16); } }
    internal static Bitmap AddSmall { get { return Blank(16); } }
    internal static Bitmap ButtonCancel { get { return Blank(16); } }
    internal static Bitmap ButtonOK { get { return Blank(16); } }
    internal static Bitmap ColumnAdd { get { return Blank(16); } }
    internal static Bitmap ColumnAutosize { get { return Blank(16); } }
    internal static Bitmap ColumnDelete { get { return Blank(16); } }
    /// <summary>
    /// The first of the four images that are not square, built through the two-argument Blank: 21
    /// pixels wide by 84 high.
    /// </summary>
    internal static Bitmap ComboButtonBackground { get { return Blank(21, 84); } }
    internal static Bitmap ContactClear { get { return Blank(16); } }
    internal static Bitmap ContactEMail { get { return Blank(16); } }
    internal static Bitmap ContactOpen { get { return Blank(16); } }
    internal static Bitmap ContactSelect { get { return Blank(16); } }
    internal static Bitmap DBRows { get { return Blank(16); } }
    internal static Bitmap Database { get { return Blank(16); } }
    internal static Bitmap DropArrow { get { return Blank(16); } }
    internal static Bitmap EditCopy { get { return Blank(16); } }
    internal static Bitmap EditCut { get { return Blank(16); } }
    internal static Bitmap EditPaste { get { return Blank(16); } }
    internal static Bitmap EditUndo { get { return Blank(16); } }
    internal static Bitmap EmployeeActive { get { return Blank(16); } }
    internal static Bitmap EmployeeInactive { get { return Blank(16); } }
    internal static Bitmap FileClose { get { return Blank(16); } }
    internal static Bitmap FileOpen { get { return Blank(16); } }
    internal static Bitmap FilePreview { get { return Blank(16); } }
    internal static Bitmap FilePrint { get { return Blank(16); } }
    internal static Bitmap FileSave { get { return Blank(16); } }
    internal static Bitmap FilterClear { get { return Blank(16); } }
    internal static Bitmap FilterDelete { get { return Blank(16); } }
    internal static Bitmap FilterItemClear { get { return Blank(16); } }
    internal static Bitmap FilterList { get { return Blank(16); } }
    internal static Bitmap FilterOpen { get { return Blank(16); } }
    internal static Bitmap FilterRefresh { get { return Blank(16); } }
    internal static Bitmap FilterSave { get { return Blank(16); } }
    internal static Bitmap FilterSysOpen { get { return Blank(16); } }
    internal static Bitmap Folder { get { return Blank(16); } }
    internal static Bitmap FolderAdd { get { return Blank(16); } }
    internal static Bitmap FolderClone { get { return Blank(16); } }
    internal static Bitmap FolderMove { get { return Blank(16); } }
    internal static Bitmap Hourglass { get { return Blank(16); } }
    internal static Bitmap LayoutLock { get { return Blank(16); } }
    internal static Bitmap MDSyncTable { get { return Blank(16); } }
    internal static Bitmap MoveDown { get { return Blank(16); } }
    internal static Bitmap MoveUp { get { return Blank(16); } }
    internal static Bitmap NodeCollapsed { get { return Blank(16); } }
    internal static Bitmap NodeExpanded { get { return Blank(16); } }
    internal static Bitmap OpContains { get { return Blank(16); } }
    internal static Bitmap OpEquals { get { return Blank(16); } }
    internal static Bitmap OpNotEquals { get { return Blank(16); } }
    /// <summary>
    /// 10 pixels wide by 45 high, through the two-argument Blank.
    /// </summary>
    internal static Bitmap Operators { get { return Blank(10, 45); } }
    internal static Bitmap PCacheAdd { get { return Blank(16); } }
    internal static Bitmap PCacheRefresh { get { return Blank(16); } }
    internal static Bitmap PickContact1 { get { return Blank(16); } }
    internal static Bitmap PickContact2 { get { return Blank(16); } }
    internal static Bitmap RecordAdd { get { return Blank(16); } }
    internal static Bitmap RecordClone { get { return Blank(16); } }
    internal static Bitmap RecordDelete { get { return Blank(16); } }
    internal static Bitmap Refresh { get { return Blank(16); } }
    internal static Bitmap ReminderAdd { get { return Blank(16); } }
    internal static Bitmap Rename { get { return Blank(16); } }
    internal static Bitmap Reports { get { return Blank(16); } }
    /// <summary>
    /// 1 pixel wide and 24 high, the narrowest image in the class.
    /// </summary>
    internal static Bitmap ResourceGroupBG { get { return Blank(1, 24); } }
    internal static Bitmap RoleAdd { get { return Blank(16); } }
    /// <summary>
    /// 15 pixels wide by 35 high; every other image from here to the end is a 16 by 16 square.
    /// </summary>
    internal static Bitmap SimpleFilterItemBG { get { return Blank(15, 35); } }
    internal static Bitmap Sum { get { return Blank(16); } }
    internal static Bitmap Table { get { return Blank(16); } }
    internal static Bitmap TableGlyph { get { return Blank(16); } }
    internal static Bitmap VTable { get { return Blank(16); } }
    internal static Bitmap VTableAdd { get { return Blank(16); } }
  }
}
