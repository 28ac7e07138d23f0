using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace SYTAREX.UI.SuperList
{
  public enum Alignment
  {
    Near,
    Center,
    Far
  }

  /// <summary>
  /// Gives the value a column shows for a row object.
  /// </summary>
  public delegate object ColumnItemValueAccessor(object rowItem);

  /// <summary>
  /// Compares two row objects for a column's sort.
  /// </summary>
  public delegate int ColumnItemComparer(object x, object y);

  /// <summary>
  /// A column of a SuperListView: its value comes from ColumnItemAccessor, its text from
  /// ColumnItemFormattedAccessor (or the value), its order from Comparitor (or the values).
  /// </summary>
  public class Column
  {
    public string Name;
    public string Caption;
    public int Width;
    public Alignment Alignment;
    public SortOrder SortOrder = SortOrder.None;
    public bool IsFixedWidth;
    public bool CanDragHeader = true;
    public ColumnItemValueAccessor ColumnItemAccessor;
    public ColumnItemValueAccessor ColumnItemFormattedAccessor;
    public ColumnItemComparer Comparitor;

    public Column(string name, string caption, int width, ColumnItemValueAccessor accessor)
    {
      Name = name;
      Caption = caption;
      Width = width;
      ColumnItemAccessor = accessor;
    }

    internal string Text(object row)
    {
      object value = ColumnItemFormattedAccessor != null ? ColumnItemFormattedAccessor(row) : (ColumnItemAccessor != null ? ColumnItemAccessor(row) : null);
      return (value == null || value is System.Drawing.Image) ? "" : value.ToString();
    }

    internal int Compare(object x, object y)
    {
      if (Comparitor != null) { return Comparitor(x, y); }
      object a = ColumnItemAccessor != null ? ColumnItemAccessor(x) : null;
      object b = ColumnItemAccessor != null ? ColumnItemAccessor(y) : null;
      if (a is DBNull) { a = null; }
      if (b is DBNull) { b = null; }
      return Comparer.Default.Compare(a, b);
    }
  }

  /// <summary>
  /// The columns of a SuperListView; every change rebuilds the list's headers.
  /// </summary>
  public class ColumnList : Collection<Column>
  {
    private SuperListView _Owner;

    internal ColumnList(SuperListView Owner)
    {
      _Owner = Owner;
    }

    public Column this[string name]
    {
      get
      {
        foreach (Column c in this) { if (string.Compare(c.Name, name, true) == 0) { return c; } }
        return null;
      }
    }

    protected override void InsertItem(int index, Column item) { base.InsertItem(index, item); _Owner.BuildHeaders(); }
    protected override void RemoveItem(int index) { base.RemoveItem(index); _Owner.BuildHeaders(); }
    protected override void ClearItems() { base.ClearItems(); _Owner.BuildHeaders(); }
  }

  /// <summary>
  /// A row of the list as the selection holds it: the row objects it stands for.
  /// </summary>
  public class RowIdentifier
  {
    private object[] _Items;

    public RowIdentifier(params object[] Items)
    {
      _Items = Items;
    }

    public object[] Items
    {
      get { return _Items; }
    }
  }
}

namespace SYTAREX.UI.SuperList.Sections
{
  /// <summary>
  /// Makes the header, group and row sections of a SuperListView; the list view draws them itself.
  /// </summary>
  public class SectionFactory
  {
  }
}

namespace SYTAREX.UI.SuperList.Utility.WinFormsUtility.Drawing
{
  public static class GdiPlusEx
  {
    public enum VAlignment
    {
      Top,
      Center,
      Bottom
    }
  }
}
