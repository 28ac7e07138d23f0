/*
 * Wraps a details-view ListView and fills it from a list of row objects. ItemList holds the
 * objects, Column accessors turn each object into cell text, and BuildRows sorts, groups and
 * re-adds every row in one pass. Changes to items or columns only set a dirty flag and queue Sync
 * through BeginInvoke, so a burst of changes costs one rebuild; FocusedItem and SelectedItems call
 * Sync first, so they read rows that match the items. Each ListViewItem's Tag is a RowIdentifier
 * of its row object, and clicks, selection and dragging map back to objects through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using SYTAREX.UI.SuperList.Utility.WinFormsUtility.Drawing;

namespace SYTAREX.UI.SuperList
{
  /// <summary>
  /// A list of row objects in columns (a details ListView inside): rows sorted by the column
  /// that has a SortOrder, grouped by SetGroupedColumns, multi-selection as RowIdentifiers, and the
  /// column layout kept as XML.
  /// </summary>
  public class SuperListView : UserControl
  {
    /// <summary>
    /// Carries the RowIdentifier held in the clicked row's Tag.
    /// </summary>
    public class RowEventArgs : EventArgs
    {
      public readonly RowIdentifier RowIdentifier;

      public RowEventArgs(RowIdentifier RowIdentifier)
      {
        this.RowIdentifier = RowIdentifier;
      }
    }

    public delegate void RowMouseClickedEventArgsHandler(object sender, RowEventArgs rowEventArgs);

    /// <summary>
    /// A click on a row, raised after the click has changed the selection.
    /// </summary>
    public event RowMouseClickedEventArgsHandler MouseClickedRow;

    /// <summary>
    /// Drag events over the part of the list that holds no row.
    /// </summary>
    public event DragEventHandler NonSectionDragOver;
    public event DragEventHandler NonSectionDragDrop;
    public event DragEventHandler NonSectionDragEnter;

    /// <summary>
    /// Header i of this ListView stands for _Columns[i], because BuildHeaders adds the headers in
    /// column order.
    /// </summary>
    private ListView _List = new ListView();
    /// <summary>
    /// Names of the grouped columns, in grouping order; BuildRows skips any name that has no
    /// current column.
    /// </summary>
    private List<string> _Grouped = new List<string>();
    /// <summary>
    /// Set by Changed and cleared at the start of BuildRows; Sync rebuilds only while it is set.
    /// </summary>
    private bool _blnDirty;
    private ColumnList _Columns;
    private ItemList _Items;
    private SelectedItemList _SelectedItems;

    /// <summary>
    /// When set, dragging a row starts a drag of the whole selection.
    /// </summary>
    public bool AllowRowDragDrop { get; set; }
    /// <summary>
    /// When set, a header click sorts by that column.
    /// </summary>
    public bool AllowSorting { get; set; }
    /// <summary>
    /// When not Color.Empty, every second row in display order gets this back colour.
    /// </summary>
    public Color AlternatingRowColor { get; set; }
    public Font ColumnHeaderFont { get; set; }
    public Font GroupSectionFont { get; set; }
    public Color GroupSectionForeColor { get; set; }
    /// <summary>
    /// Used in group headers: the singular text for a group of exactly one row, as in "Sales (1
    /// Item)", otherwise the plural, as in "Sales (3 Items)".
    /// </summary>
    public string GroupSectionTextPlural { get; set; }
    public string GroupSectionTextSingular { get; set; }
    public GdiPlusEx.VAlignment GroupSectionVerticalAlignment { get; set; }
    public Color IndentColor { get; set; }
    public Sections.SectionFactory SectionFactory { get; set; }
    public Color SeparatorColor { get; set; }
    public bool ShowCustomizeSection { get; set; }

    public SuperListView()
    {
      // The collections get this control so that their changes can call BuildHeaders or Changed.
      _Columns = new ColumnList(this);
      _Items = new ItemList(this);
      _SelectedItems = new SelectedItemList(this);
      GroupSectionTextPlural = "Items";
      GroupSectionTextSingular = "Item";

      _List.View = View.Details;
      _List.FullRowSelect = true;
      // Keeps selected rows highlighted while the list does not have focus.
      _List.HideSelection = false;
      _List.Dock = DockStyle.Fill;
      // e.Column can index _Columns directly because the headers follow the column order.
      _List.ColumnClick += delegate(object sender, ColumnClickEventArgs e) { if (AllowSorting) { SortBy(_Columns[e.Column]); } };
      // Cancelling keeps a fixed-width column at its width while the user drags its divider; the
      // count check covers headers with no Column.
      _List.ColumnWidthChanging += delegate(object sender, ColumnWidthChangingEventArgs e) { if (_Columns.Count > e.ColumnIndex && _Columns[e.ColumnIndex].IsFixedWidth) { e.Cancel = true; } };
      // The new width is copied back into the Column, so XMLStateSave and later header rebuilds
      // keep it.
      _List.ColumnWidthChanged += delegate(object sender, ColumnWidthChangedEventArgs e) { if (_Columns.Count > e.ColumnIndex) { _Columns[e.ColumnIndex].Width = _List.Columns[e.ColumnIndex].Width; } };
      // The click is reported after the ListView has handled it, so handlers see the new
      // selection; a click on empty space raises nothing.
      _List.MouseClick += delegate(object sender, MouseEventArgs e)
      {
        ListViewItem lvi = _List.GetItemAt(e.X, e.Y);
        if (lvi != null && MouseClickedRow != null) { MouseClickedRow(this, new RowEventArgs((RowIdentifier)lvi.Tag)); }
      };
      // Forwards the inner list's double-click, so handlers on this control's DoubleClick event
      // receive it.
      _List.DoubleClick += delegate(object sender, EventArgs e) { OnDoubleClick(e); };
      // The drag data is the SelectedItemList itself, so a drop target that enumerates it gets the
      // RowIdentifiers selected at that time.
      _List.ItemDrag += delegate(object sender, ItemDragEventArgs e) { if (AllowRowDragDrop) { _List.DoDragDrop(_SelectedItems, DragDropEffects.Copy | DragDropEffects.Move); } };
      // The NonSection events are raised only when the pointer is over no row; over a row nothing
      // is raised.
      _List.DragOver += delegate(object sender, DragEventArgs e) { if (NonSectionDragOver != null && !OnRow(e)) { NonSectionDragOver(this, e); } };
      _List.DragDrop += delegate(object sender, DragEventArgs e) { if (NonSectionDragDrop != null && !OnRow(e)) { NonSectionDragDrop(this, e); } };
      _List.DragEnter += delegate(object sender, DragEventArgs e) { if (NonSectionDragEnter != null && !OnRow(e)) { NonSectionDragEnter(this, e); } };
      Controls.Add(_List);
    }

    public ColumnList Columns { get { return _Columns; } }
    public ItemList Items { get { return _Items; } }
    public SelectedItemList SelectedItems { get { return _SelectedItems; } }

    /// <summary>
    /// Drag events arrive on the inner ListView, so the setter sets it as well, and the getter
    /// reports its value.
    /// </summary>
    public override bool AllowDrop
    {
      get { return _List.AllowDrop; }
      set { base.AllowDrop = value; _List.AllowDrop = value; }
    }

    public bool MultiSelect
    {
      get { return _List.MultiSelect; }
      set { _List.MultiSelect = value; }
    }

    public bool ShowHeaderSection
    {
      get { return _List.HeaderStyle != ColumnHeaderStyle.None; }
      // ColumnClick needs clickable headers, so hiding the headers also turns off sorting by
      // header click.
      set { _List.HeaderStyle = value ? ColumnHeaderStyle.Clickable : ColumnHeaderStyle.None; }
    }

    /// <summary>
    /// The row object of the focused row.
    /// </summary>
    public object FocusedItem
    {
      // Items[0] is the row object, because BuildRows makes each RowIdentifier from one row; the
      // result is null when no row has focus.
      get { Sync(); return _List.FocusedItem == null ? null : ((RowIdentifier)_List.FocusedItem.Tag).Items[0]; }
      // A value that has no shown row changes nothing.
      set { Sync(); ListViewItem lvi = Find(value); if (lvi != null) { lvi.Focused = true; } }
    }

    /// <summary>
    /// The column layout (see XMLStateSave) as a string.
    /// </summary>
    public string XMLState
    {
      get { return XMLStateSave(new XmlDocument()).OuterXml; }
      // With XmlResolver set to null, the parser resolves no external entities; malformed text
      // makes LoadXml throw.
      set { XmlDocument doc = new XmlDocument(); doc.XmlResolver = null; doc.LoadXml(value); XMLStateLoad(doc.DocumentElement); }
    }

    /// <summary>
    /// Saves the columns' order, widths and sort orders and the grouped columns.
    /// </summary>
    public XmlElement XMLStateSave(XmlDocument doc)
    {
      XmlElement root = doc.CreateElement("ColumnStates");
      // The names are joined with commas, for example "Dept,Region", which SetGroupedColumns
      // splits back; no grouping writes an empty attribute.
      root.SetAttribute("GroupedColumns", string.Join(",", _Grouped.ToArray()));
      foreach (Column c in _Columns)
      {
        XmlElement el = doc.CreateElement("ColumnState");
        el.SetAttribute("Name", c.Name);
        el.SetAttribute("Width", c.Width.ToString());
        // Written as the enum name (None, Ascending or Descending) so that Enum.Parse can read it
        // back on load.
        el.SetAttribute("SortOrder", c.SortOrder.ToString());
        root.AppendChild(el);
      }
      return root;
    }

    /// <summary>
    /// Applies a layout that XMLStateSave wrote; columns it does not name keep their place at the end.
    /// </summary>
    public void XMLStateLoad(XmlElement root)
    {
      // Each saved column that is found moves to position index, so the saved columns come first,
      // in their saved order.
      int index = 0;
      foreach (XmlElement el in root.SelectNodes("ColumnState"))
      {
        // The ColumnList lookup ignores case, and a saved name with no column is skipped.
        Column c = _Columns[el.GetAttribute("Name")];
        if (c == null) { continue; }
        // Neither value is checked, so a missing or bad attribute throws from int.Parse or
        // Enum.Parse.
        c.Width = int.Parse(el.GetAttribute("Width"));
        c.SortOrder = (SortOrder)Enum.Parse(typeof(SortOrder), el.GetAttribute("SortOrder"));
        // Remove and Insert each rebuild the headers through ColumnList and mark the rows dirty.
        // For example, saved B,A over columns A,B,C gives B,A,C after B moves, and A then moves to
        // index 1.
        _Columns.Remove(c);
        _Columns.Insert(index++, c);
      }
      // Without the attribute, the current grouping stays.
      if (root.HasAttribute("GroupedColumns"))
      {
        SetGroupedColumns(root.GetAttribute("GroupedColumns"));
      }
      // Rebuilds at once so that the loaded sort orders show.
      BuildRows();
    }

    /// <summary>
    /// Groups the rows by the values of the comma separated columns.
    /// </summary>
    public void SetGroupedColumns(string groupBy)
    {
      _Grouped.Clear();
      // For example, " Dept , ,Year" gives Dept and Year; blank parts are dropped, so "" clears
      // the grouping.
      foreach (string s in groupBy.Split(','))
      {
        if (s.Trim().Length > 0) { _Grouped.Add(s.Trim()); }
      }
      BuildRows();
    }

    public void SizeColumnsToFit()
    {
      for (int i = 0; i < _Columns.Count; i++)
      {
        if (!_Columns[i].IsFixedWidth)
        {
          // Sizes each column to its content and keeps that width, then sizes it to the caption
          // and takes the larger width, so neither the cells nor the caption are cut off.
          _List.AutoResizeColumn(i, ColumnHeaderAutoResizeStyle.ColumnContent);
          // With no rows the content width counts as 0, so the caption alone decides.
          int width = _List.Items.Count > 0 ? _List.Columns[i].Width : 0;
          _List.AutoResizeColumn(i, ColumnHeaderAutoResizeStyle.HeaderSize);
          // The width goes into both the header and the Column, as the width-changed handler also
          // does.
          _List.Columns[i].Width = _Columns[i].Width = Math.Max(width, _List.Columns[i].Width);
        }
      }
    }

    void SortBy(Column column)
    {
      // None or Descending becomes Ascending and Ascending becomes Descending, so repeated clicks
      // toggle the order.
      SortOrder order = column.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
      // Only the clicked column keeps a sort order.
      foreach (Column c in _Columns) { c.SortOrder = SortOrder.None; }
      column.SortOrder = order;
      BuildRows();
    }

    bool OnRow(DragEventArgs e)
    {
      // DragEventArgs gives screen coordinates, so they are converted before the hit test.
      Point p = _List.PointToClient(new Point(e.X, e.Y));
      return _List.GetItemAt(p.X, p.Y) != null;
    }

    /// <summary>
    /// Matches row objects by reference, and a RowIdentifier is reduced to its first object. It
    /// scans only the rows built by the last rebuild, which is why callers run Sync first.
    /// </summary>
    ListViewItem Find(object item)
    {
      RowIdentifier row = item as RowIdentifier;
      if (row != null) { item = row.Items[0]; }
      foreach (ListViewItem lvi in _List.Items)
      {
        if (((RowIdentifier)lvi.Tag).Items[0] == item) { return lvi; }
      }
      return null;
    }

    /// <summary>
    /// Called by ColumnList on every insert, remove or clear.
    /// </summary>
    internal void BuildHeaders()
    {
      // Every header is recreated, so header positions match the column order again.
      _List.Columns.Clear();
      foreach (Column c in _Columns)
      {
        ColumnHeader h = _List.Columns.Add(c.Name, c.Caption, c.Width);
        h.TextAlign = c.Alignment == Alignment.Far ? HorizontalAlignment.Right : (c.Alignment == Alignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left);
      }
      // Cell arrays follow the column order, so the rows must be rebuilt as well.
      Changed();
    }

    /// <summary>
    /// Marks the rows for a rebuild, which runs when the UI next gets to it or at SynchroniseWithUINow.
    /// </summary>
    internal void Changed()
    {
      _blnDirty = true;
      // Before a handle exists, nothing can run the queued call, so OnHandleCreated runs Sync
      // instead. Several changes queue several Syncs, but only the first finds the flag set.
      if (IsHandleCreated) { BeginInvoke(new MethodInvoker(Sync)); }
    }

    internal void Sync()
    {
      if (_blnDirty) { BuildRows(); }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      // Shows rows that were added before the control had a handle.
      Sync();
    }

    /// <summary>
    /// Fills the ListView from the items, in group then sort order, keeping the selected rows selected.
    /// </summary>
    void BuildRows()
    {
      // Clearing the flag first makes any Sync queued before this rebuild do nothing.
      _blnDirty = false;
      List<object> selected = new List<object>();
      // The selection is remembered by row object, because every ListViewItem is recreated below.
      foreach (ListViewItem lvi in _List.SelectedItems) { selected.Add(((RowIdentifier)lvi.Tag).Items[0]); }

      List<Column> groups = new List<Column>();
      foreach (string s in _Grouped) { if (_Columns[s] != null) { groups.Add(_Columns[s]); } }
      Column sort = null;
      // If several columns have a SortOrder, as a loaded layout can give, the last one in column
      // order is used.
      foreach (Column c in _Columns) { if (c.SortOrder != SortOrder.None) { sort = c; } }

      List<object> rows = new List<object>(_Items.ToArray());
      // Compares by each grouped column in turn, then by the sort column, so each group's rows
      // stay together and are sorted inside it; Descending swaps the arguments.
      Comparison<object> compare = delegate(object x, object y)
      {
        foreach (Column g in groups)
        {
          int i = g.Compare(x, y);
          if (i != 0) { return i; }
        }
        if (sort == null) { return 0; }
        return sort.SortOrder == SortOrder.Descending ? sort.Compare(y, x) : sort.Compare(x, y);
      };
      // A stable sort keeps Items order among rows that compare equal, so with no sort and no
      // grouping the rows appear in the order they were added.
      MergeSort(rows, compare);

      // BeginUpdate stops the list from redrawing until EndUpdate while every row is replaced.
      _List.BeginUpdate();
      _List.Items.Clear();
      _List.Groups.Clear();
      _List.ShowGroups = groups.Count > 0;
      Dictionary<string, ListViewGroup> lvgs = new Dictionary<string, ListViewGroup>();
      Dictionary<ListViewGroup, int> counts = new Dictionary<ListViewGroup, int>();
      List<ListViewItem> items = new List<ListViewItem>();
      foreach (object row in rows)
      {
        // At least one cell, because ListViewItem needs a first text even when there are no
        // columns.
        string[] texts = new string[Math.Max(1, _Columns.Count)];
        for (int i = 0; i < _Columns.Count; i++) { texts[i] = _Columns[i].Text(row) ?? ""; }
        ListViewItem lvi = new ListViewItem(texts);
        lvi.Tag = new RowIdentifier(row);
        // items.Count is this row's position in sorted order, so the second, fourth and later
        // even-numbered rows get the colour.
        if (!AlternatingRowColor.IsEmpty && items.Count % 2 == 1) { lvi.BackColor = AlternatingRowColor; }
        if (groups.Count > 0)
        {
          List<string> keys = new List<string>();
          foreach (Column g in groups) { keys.Add(g.Text(row)); }
          // The key joins the grouped columns' texts, for example "Sales / North"; rows with the
          // same texts share one group.
          string key = string.Join(" / ", keys.ToArray());
          ListViewGroup lvg;
          // Groups are created in the order they are first seen, which after the sort is the group
          // order.
          if (!lvgs.TryGetValue(key, out lvg))
          {
            lvg = new ListViewGroup(key);
            lvgs.Add(key, lvg);
            counts.Add(lvg, 0);
            _List.Groups.Add(lvg);
          }
          counts[lvg]++;
          lvi.Group = lvg;
        }
        items.Add(lvi);
      }
      foreach (KeyValuePair<ListViewGroup, int> kv in counts)
      {
        // Appends the row count to each header, for example "Sales / North (3 Items)".
        kv.Key.Header = string.Format("{0} ({1} {2})", kv.Key.Header, kv.Value, kv.Value == 1 ? GroupSectionTextSingular : GroupSectionTextPlural);
      }
      // All items are added at once, after the groups and their headers are final.
      _List.Items.AddRange(items.ToArray());
      foreach (ListViewItem lvi in items)
      {
        // Contains compares with Equals, so a row whose object equals a previously selected one is
        // selected again; removed objects drop out of the selection.
        if (selected.Contains(((RowIdentifier)lvi.Tag).Items[0])) { lvi.Selected = true; }
      }
      _List.EndUpdate();
    }

    /// <summary>
    /// A stable sort, so rows keep their order within equal keys.
    /// </summary>
    static void MergeSort(List<object> rows, Comparison<object> compare)
    {
      if (rows.Count < 2) { return; }
      // The list is split into halves: for 5 rows, a gets 2 and b gets 3.
      List<object> a = rows.GetRange(0, rows.Count / 2), b = rows.GetRange(rows.Count / 2, rows.Count - rows.Count / 2);
      MergeSort(a, compare);
      MergeSort(b, compare);
      int i = 0, j = 0;
      rows.Clear();
      while (i < a.Count || j < b.Count)
      {
        // On a tie, <= 0 takes from the left half, which keeps the sort stable; once one half runs
        // out, the rest of the other half is copied.
        rows.Add(j >= b.Count || (i < a.Count && compare(a[i], b[j]) <= 0) ? a[i++] : b[j++]);
      }
    }

    /// <summary>
    /// The row objects of the list.
    /// </summary>
    public class ItemList : IEnumerable
    {
      private SuperListView _Owner;
      /// <summary>
      /// Row objects in the order added; duplicates are allowed.
      /// </summary>
      private List<object> _Items = new List<object>();

      internal ItemList(SuperListView Owner)
      {
        _Owner = Owner;
      }

      public int Count { get { return _Items.Count; } }

      /// <summary>
      /// Only marks the list dirty, so the ListView catches up when the queued Sync runs or when a
      /// reader calls Sync.
      /// </summary>
      public void Add(object item) { _Items.Add(item); _Owner.Changed(); }

      public void AddRange(IEnumerable items)
      {
        // One Changed call covers the whole range.
        foreach (object o in items) { _Items.Add(o); }
        _Owner.Changed();
      }

      /// <summary>
      /// Removes a row object, or the row objects of a RowIdentifier.
      /// </summary>
      public void Remove(object item)
      {
        RowIdentifier row = item as RowIdentifier;
        // List.Remove drops only the first entry equal to each object, and objects that are not
        // present are ignored.
        foreach (object o in row != null ? row.Items : new object[] { item }) { _Items.Remove(o); }
        _Owner.Changed();
      }

      public void Clear() { _Items.Clear(); _Owner.Changed(); }

      public object[] ToArray() { return _Items.ToArray(); }

      /// <summary>
      /// Shows the changes in the list now rather than when the UI next gets to them.
      /// </summary>
      public void SynchroniseWithUINow() { _Owner.Sync(); }

      /// <summary>
      /// Enumerates the live list, so changing the items during the loop throws
      /// InvalidOperationException.
      /// </summary>
      public IEnumerator GetEnumerator() { return _Items.GetEnumerator(); }
    }

    /// <summary>
    /// The selected rows, as RowIdentifiers.
    /// </summary>
    public class SelectedItemList : IEnumerable
    {
      private SuperListView _Owner;

      internal SelectedItemList(SuperListView Owner)
      {
        _Owner = Owner;
      }

      /// <summary>
      /// Each member calls Sync first, so it reads rows that match the current items.
      /// </summary>
      public int Count { get { _Owner.Sync(); return _Owner._List.SelectedItems.Count; } }

      public void Clear() { _Owner.Sync(); _Owner._List.SelectedItems.Clear(); }

      /// <summary>
      /// Selects the row of a row object (or RowIdentifier) and brings it into view.
      /// </summary>
      public void Add(object item)
      {
        _Owner.Sync();
        ListViewItem lvi = _Owner.Find(item);
        // An object with no shown row is ignored and the selection stays as it was.
        if (lvi == null) { return; }
        lvi.Selected = true;
        lvi.Focused = true;
        lvi.EnsureVisible();
      }

      public IEnumerator GetEnumerator()
      {
        _Owner.Sync();
        List<RowIdentifier> rows = new List<RowIdentifier>();
        // A copy of the selection is returned, so later selection changes do not disturb an
        // enumeration in progress.
        foreach (ListViewItem lvi in _Owner._List.SelectedItems) { rows.Add((RowIdentifier)lvi.Tag); }
        return rows.GetEnumerator();
      }
    }
  }
}
