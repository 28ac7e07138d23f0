/*
 * Turns rows of field, operator and value that the user edits into an SQL condition, and saves or
 * loads those rows as XML. FilterBuilder holds the field list and hosts FilterBuilderItem rows
 * docked at the top. AddField calls must come before rows are added, because each row copies the
 * list into its field combo when it is created. Each row builds its own condition, converting
 * values through Literal according to its field's type. Adding or removing rows raises
 * FilterHightChanged so a host can resize to FilterHeight, and Enter in a value box raises
 * EnterPressed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace SYTAREX.UI.Graphite
{
  /// <summary>
  /// An advanced filter: rows of field, operator and value (FilterBuilderItem) whose conditions
  /// Where joins with "and". A value of "a;b" under = or != stands for a list.
  /// </summary>
  public class FilterBuilder : UserControl
  {
    internal class FieldInfo
    {
      public string Name, Caption;
      public FieldTypes Type;
      public List<string> Values;
      public override string ToString() { return Caption; }
    }

    /// <summary>
    /// The pixel height of one row and of the add link; FilterHeight multiplies it.
    /// </summary>
    internal const int RowHeight = 26;

    /// <summary>
    /// Enter was pressed in a value.
    /// </summary>
    public event SimpleEventHandler EnterPressed;

    /// <summary>
    /// The rows were added or removed, so FilterHeight changed.
    /// </summary>
    public event SimpleEventHandler FilterHightChanged;

    /// <summary>
    /// Each new FilterBuilderItem copies this list into its field combo, so fields added later
    /// don't reach rows that already exist.
    /// </summary>
    internal List<FieldInfo> _Fields = new List<FieldInfo>();
    private LinkLabel _lnkAdd = new LinkLabel();

    public FilterBuilder()
    {
      _lnkAdd.Text = "Add criteria";
      _lnkAdd.Dock = DockStyle.Top;
      _lnkAdd.Height = RowHeight;
      // A new row starts on the first field; with no fields the click does nothing.
      _lnkAdd.LinkClicked += delegate { if (_Fields.Count > 0) { AddCriteria(_Fields[0].Name); } };
      Controls.Add(_lnkAdd);
    }

    /// <summary>
    /// The height that shows every row.
    /// </summary>
    public int FilterHeight
    {
      // At least one row's height is kept, so the add link still fits when there are no rows. For
      // example, three rows and no padding give 3 * 26 = 78.
      get { return Padding.Vertical + Math.Max(1, Items.Count) * RowHeight; }
    }

    internal List<FilterBuilderItem> Items
    {
      get
      {
        List<FilterBuilderItem> items = new List<FilterBuilderItem>();
        // Walking from the last index gives the rows top to bottom in the order they were added,
        // since each new row is brought to index 0 and docks below the others. The add link is
        // skipped.
        for (int i = Controls.Count - 1; i >= 0; i--)
        {
          if (Controls[i] is FilterBuilderItem) { items.Add((FilterBuilderItem)Controls[i]); }
        }
        return items;
      }
    }

    public void AddField(string Name, FieldTypes Type, string Caption, List<string> Values)
    {
      FieldInfo f = new FieldInfo();
      f.Name = Name;
      f.Type = Type;
      f.Caption = Caption;
      f.Values = Values;
      _Fields.Add(f);
    }

    public void ClearFields()
    {
      _Fields.Clear();
    }

    /// <summary>
    /// Adds a row for the field; null when the field is not one of the builder's.
    /// </summary>
    public FilterBuilderItem AddCriteria(string FieldName)
    {
      // Field names match without regard to case.
      FieldInfo f = _Fields.Find(delegate(FieldInfo x) { return string.Compare(x.Name, FieldName, true) == 0; });
      if (f == null) { return null; }

      FilterBuilderItem item = new FilterBuilderItem(this, f);
      item.Dock = DockStyle.Top;
      Controls.Add(item);
      // Moving the row to index 0 docks it under the existing rows; Items depends on this order.
      item.BringToFront();
      OnRowsChanged();
      return item;
    }

    internal void RemoveCriteria(FilterBuilderItem item)
    {
      Controls.Remove(item);
      item.Dispose();
      OnRowsChanged();
    }

    /// <summary>
    /// Removes every row; AddEmptyRow then adds one for the first field.
    /// </summary>
    public void ClearCriteria(bool AddEmptyRow)
    {
      // Items builds a fresh list, so removing controls while looping over it doesn't disturb the
      // loop.
      foreach (FilterBuilderItem item in Items)
      {
        Controls.Remove(item);
        item.Dispose();
      }
      if (AddEmptyRow && _Fields.Count > 0) { AddCriteria(_Fields[0].Name); }
      OnRowsChanged();
    }

    public void ClearValues()
    {
      foreach (FilterBuilderItem item in Items) { item.Value = ""; item.Value2 = ""; }
    }

    void OnRowsChanged()
    {
      // The link shows only when no row is left, because every row has its own + button.
      _lnkAdd.Visible = Items.Count == 0;
      if (FilterHightChanged != null) { FilterHightChanged(this); }
    }

    internal void OnEnterPressed()
    {
      if (EnterPressed != null) { EnterPressed(this); }
    }

    /// <summary>
    /// The SQL condition of the rows that have a value, or "".
    /// </summary>
    public string Where
    {
      get
      {
        List<string> list = new List<string>();
        foreach (FilterBuilderItem item in Items)
        {
          string s = item.Where;
          // Each condition is wrapped in parentheses before joining, e.g. "([Qty] > 2) and ([Code]
          // in ('a', 'b'))".
          if (s.Length > 0) { list.Add("(" + s + ")"); }
        }
        return string.Join(" and ", list.ToArray());
      }
    }

    public string XML
    {
      get { return XmlNodeSave(new XmlDocument()).OuterXml; }
      set
      {
        XmlDocument doc = new XmlDocument();
        // With no resolver, the parser loads no external resources that the text refers to.
        doc.XmlResolver = null;
        doc.LoadXml(value);
        XmlNodeLoad(doc.DocumentElement);
      }
    }

    /// <summary>
    /// The rows as a FilterBuilderCriteria element of Field (FieldName, Operator, Value1, Value2).
    /// </summary>
    public XmlElement XmlNodeSave(XmlDocument doc)
    {
      // The element is created in doc but not appended to it; the XML getter reads OuterXml of
      // this loose element.
      XmlElement root = doc.CreateElement("FilterBuilderCriteria");
      foreach (FilterBuilderItem item in Items)
      {
        XmlElement el = doc.CreateElement("Field");
        el.SetAttribute("FieldName", item.FieldName);
        el.SetAttribute("Operator", item.Operator);
        el.SetAttribute("Value1", item.Value);
        el.SetAttribute("Value2", item.Value2);
        root.AppendChild(el);
      }
      return root;
    }

    public void XmlNodeLoad(XmlElement root)
    {
      Load(root, "FieldName", "Value1");
    }

    /// <summary>
    /// Loads the rows from a SimpleFilter's Criteria element of Field (Name, Operator, Value).
    /// </summary>
    public void XmlNodeLoadSimpleFilter(XmlElement root)
    {
      Load(root, "Name", "Value");
    }

    /// <summary>
    /// Serves both formats, which differ only in the attribute names of the field and the first
    /// value.
    /// </summary>
    void Load(XmlElement root, string NameAttribute, string ValueAttribute)
    {
      SuspendLayout();
      // No empty row is added, so only the loaded rows remain.
      ClearCriteria(false);
      foreach (XmlElement el in root.SelectNodes("Field"))
      {
        FilterBuilderItem item = AddCriteria(el.GetAttribute(NameAttribute));
        // Field elements whose name isn't one of the builder's fields are skipped.
        if (item == null) { continue; }
        // An operator that isn't in the list is ignored by the setter, so the row keeps "=".
        item.Operator = el.GetAttribute("Operator");
        item.Value = el.GetAttribute(ValueAttribute);
        item.Value2 = el.GetAttribute("Value2");
      }
      ResumeLayout();
    }
  }

  /// <summary>
  /// One row of a FilterBuilder: field, operator, value (and a second value for "between").
  /// </summary>
  public class FilterBuilderItem : UserControl
  {
    /// <summary>
    /// "{}" takes a comma-separated list; the others split on semicolons.
    /// </summary>
    static readonly string[] Operators = { "=", "!=", "<", "<=", ">", ">=", "like", "{}", "between" };

    private FilterBuilder _Owner;
    private ComboBox cboField = new ComboBox();
    private ComboBox cboOperator = new ComboBox();
    private ComboBox cboValue = new ComboBox();
    private TextBox txtValue2 = new TextBox();

    internal FilterBuilderItem(FilterBuilder Owner, FilterBuilder.FieldInfo Field)
    {
      _Owner = Owner;
      Height = FilterBuilder.RowHeight;
      Button cmdAdd = new Button(), cmdRemove = new Button();
      cmdAdd.Text = "+";
      cmdRemove.Text = "-";
      int x = 2;
      // Controls sit left to right from x = 2 with 4-pixel gaps: buttons 24 wide, the operator 70,
      // the others 160. So the field combo starts at 58, the operator at 222, the value at 296 and
      // Value2 at 460.
      foreach (Control c in new Control[] { cmdRemove, cmdAdd, cboField, cboOperator, cboValue, txtValue2 })
      {
        c.Location = new System.Drawing.Point(x, 2);
        c.Width = c is Button ? 24 : (c == cboOperator ? 70 : 160);
        x += c.Width + 4;
        Controls.Add(c);
      }
      cboField.DropDownStyle = ComboBoxStyle.DropDownList;
      cboOperator.DropDownStyle = ComboBoxStyle.DropDownList;
      cboField.Items.AddRange(Owner._Fields.ToArray());
      cboOperator.Items.AddRange(Operators);
      cboOperator.SelectedIndex = 0;
      // The selection is set before the handler is attached, so SetField is called once here to
      // fill the value choices.
      cboField.SelectedItem = Field;
      SetField();
      cboField.SelectedIndexChanged += delegate { SetField(); };
      cboOperator.SelectedIndexChanged += delegate { txtValue2.Visible = Operator == "between"; };
      txtValue2.Visible = false;
      // The new row takes this row's current field.
      cmdAdd.Click += delegate { _Owner.AddCriteria(FieldName); };
      cmdRemove.Click += delegate { _Owner.RemoveCriteria(this); };
      KeyEventHandler enter = delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Enter) { _Owner.OnEnterPressed(); } };
      cboValue.KeyDown += enter;
      txtValue2.KeyDown += enter;
    }

    void SetField()
    {
      cboValue.Items.Clear();
      // The field's own values are offered first; Bool fields also get True and False.
      if (Field.Values != null) { cboValue.Items.AddRange(Field.Values.ToArray()); }
      if (Field.Type == FieldTypes.Bool) { cboValue.Items.AddRange(new object[] { bool.TrueString, bool.FalseString }); }
    }

    FilterBuilder.FieldInfo Field { get { return (FilterBuilder.FieldInfo)cboField.SelectedItem; } }

    internal string FieldName { get { return Field.Name; } }

    public string Operator
    {
      get { return cboOperator.Text; }
      set { if (Array.IndexOf(Operators, value) >= 0) { cboOperator.SelectedItem = value; } }
    }

    public string Value
    {
      get { return cboValue.Text.Trim(); }
      set { cboValue.Text = value; }
    }

    internal string Value2
    {
      get { return txtValue2.Text.Trim(); }
      set { txtValue2.Text = value; }
    }

    /// <summary>
    /// The row's condition, or "" when it has no value or a value its field's type can't take.
    /// </summary>
    internal string Where
    {
      get
      {
        // An empty value gives no condition, so Where leaves the row out.
        if (Value.Length == 0) { return ""; }
        string field = "[" + FieldName + "]";
        string op = Operator;
        // like does no type check and matches anywhere in the text, e.g. O'Brien gives [Name] like
        // '%O''Brien%'.
        if (op == "like") { return string.Format("{0} like '%{1}%'", field, Value.Replace("'", "''")); }

        List<string> values = new List<string>();
        // Blank pieces are dropped. For example, a Number field with "=" and "1;2" gives [F] in
        // (1, 2); with "!=" it gives [F] not in (1, 2).
        foreach (string s in Value.Split(op == "{}" ? ',' : ';'))
        {
          if (s.Trim().Length == 0) { continue; }
          string v = Literal(s.Trim());
          // A single piece that can't be converted drops the condition of the whole row.
          if (v == null) { return ""; }
          values.Add(v);
        }
        if (values.Count == 0) { return ""; }
        if (op == "between")
        {
          // between uses the first piece and Value2; if Value2 can't be converted, the row gives
          // no condition.
          string v2 = Literal(Value2);
          return v2 == null ? "" : string.Format("{0} between {1} and {2}", field, values[0], v2);
        }
        if (values.Count > 1 || op == "{}")
        {
          return string.Format("{0} {1}in ({2})", field, op == "!=" ? "not " : "", string.Join(", ", values.ToArray()));
        }
        // A single value keeps its operator, except that != is written as <>, e.g. [Qty] <> 3.
        return string.Format("{0} {1} {2}", field, op == "!=" ? "<>" : op, values[0]);
      }
    }

    string Literal(string s)
    {
      double d;
      DateTime dt;
      switch (Field.Type)
      {
        case FieldTypes.Bool:
          // Any text is accepted: "True" in any case or "1" gives 1, and everything else gives 0.
          return string.Compare(s, bool.TrueString, true) == 0 || s == "1" ? "1" : "0";
        case FieldTypes.Number:
        case FieldTypes.Currency:
        case FieldTypes.DateAsNumber:
          // Parsed in the current culture and written invariant, so a value typed as "2,5" under a
          // comma-decimal culture becomes 2.5. DateAsNumber values must be typed as the stored
          // number, e.g. 20240131.
          return double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d) ? d.ToString(CultureInfo.InvariantCulture) : null;
        case FieldTypes.Date:
          // A parsed date is written quoted as yyyy-MM-dd HH:mm:ss.
          return DateTime.TryParse(s, out dt) ? "'" + dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'" : null;
        default:
          // Single quotes are doubled inside the quoted text.
          return "'" + s.Replace("'", "''") + "'";
      }
    }
  }
}
