/*
 * Tests record detail windows and metadata-built form pages against a live database. Each test
 * instance creates its own uniquely named table and an MDTables row for it. Each test then
 * registers MDFields rows through Field before a form is shown and bound with Select on a new
 * MetadataCache, so the form reads those rows when it loads. Insert seeds a row with Qty 3 and
 * Price 2.5, and the equation tests depend on those numbers. Answer clicks a modal prompt's button
 * from a timer while a blocking call runs.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.DataUI;
using SYTAREX.DataUI.Base;
using SYTAREX.DataUI.FormPageFields;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Jobs F1 and F2: record detail windows and the metadata-built form page.</summary>
  public class RecordFormTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own connection and its own
    /// table.
    /// </summary>
    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();
    readonly string _table = Server.UniqueName("Ord");
    /// <summary>
    /// Joined with a short type name to give the full type name stored in FormFieldType, so
    /// "FieldNumeric" is stored as P + "FieldNumeric".
    /// </summary>
    const string P = "SYTAREX.DataUI.FormPageFields.";

    public RecordFormTests()
    {
      // The columns cover every field type exercised below. UUID is the primary key that
      // OpenRecord and Select look rows up by.
      _engine.ExecuteNonQuery("create table " + _table + " (UUID nvarchar(48) primary key, Name nvarchar(50), Qty int, Price float, Total float, Paid bit, Note nvarchar(200), Due datetime, Kind nvarchar(20), Tags nvarchar(50), Pic varbinary(max), Ref nvarchar(50), Owner nvarchar(48))");
      // Parameters bind by position, so @T, @C and @S take the table name, "Orders" and "Order" in
      // that order.
      _engine.ExecuteNonQuery("insert into MDTables (TableName, Caption, Singular) values (@T, @C, @S)", _table, "Orders", "Order");
    }

    /// <summary>
    /// The caption is the field name plus a colon, which is the text the page layout test expects.
    /// A null Type stores a null FormFieldType. In the page test, such a field (Note) is left off
    /// the page.
    /// </summary>
    void Field(string Name, int Ordinal, string Type, string Equation = null, bool ReadOnly = false, string Ext = null, string PickList = null)
    {
      _engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName, Ordinal, Caption, FormFieldType, Equation, ReadOnly, ExtMetadata, PickList) values (@T, @F, @O, @C, @Y, @E, @R, @X, @L)",
                              _table, Name, Ordinal, Name + ":", Type == null ? null : P + Type, Equation, ReadOnly, Ext, PickList);
    }

    string Insert(string Name)
    {
      string uuid = DataEngine.NewUUID();
      // Qty and Price are fixed, so {Qty} * {Price} gives 3 × 2.5 = 7.5 and {Qty} * {Qty} + {Qty}
      // gives 3 × 3 + 3 = 12.
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID, Name, Qty, Price) values (@U, @N, 3, 2.5)", uuid, Name);
      return uuid;
    }

    /// <summary>
    /// The box is bound to Name through SetDataField, so the field row needs no form type. Select
    /// must return true for an existing UUID, and it fills the box with the stored name.
    /// </summary>
    RecordDetailForm DetailForm(string uuid, TextBox name)
    {
      Field("Name", 1, null);
      var frm = new RecordDetailForm();
      frm.Controls.Add(name);
      frm.DataBinder.SetDataField(name, "Name");
      frm.DataBinder.TableName = _table;
      frm.Show();
      Assert.True(frm.Select(new MetadataCache(_engine), uuid));
      return frm;
    }

    [Fact]
    public void F1_DetailFormSavesAndNotifies()
    {
      string uuid = Insert("Bolts"), notified = null;
      var name = new TextBox();
      var frm = DetailForm(uuid, name);
      // The handler is attached after Select, so only the save can set notified.
      frm.UpdateDelegate += u => notified = u;
      Assert.Equal("Bolts", name.Text);
      name.Text = "Nuts";
      // SaveRecord writes the edited name, passes the record's UUID to UpdateDelegate and closes
      // the form, as the next three asserts check.
      frm.SaveRecord();
      Assert.Equal(uuid, notified);
      Assert.Equal("Nuts", _engine.OpenRecord(_table, uuid)["Name"]);
      Assert.True(frm.IsDisposed);
    }

    /// <summary>Clicks a button of the Save/Discard/Cancel box when it opens.</summary>
    static int Answer(string Button, Action call)
    {
      // Every 200 ms while call blocks, each open modal form gets its "cmd" + Button control
      // clicked and is counted. The returned count shows how many times a prompt appeared.
      int asked = 0;
      using (var timer = new Timer { Interval = 200 })
      {
        timer.Tick += delegate
        {
          // The open forms are copied first because clicking a button closes the form, which
          // changes Application.OpenForms during the loop.
          foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            if (f.Modal) { asked++; ((Button)f.Controls.Find("cmd" + Button, true)[0]).PerformClick(); }
        };
        timer.Start();
        call();
      }
      return asked;
    }

    [Fact]
    public void ClosingWithChangesAsks_DiscardKeepsRow_CancelKeepsForm()
    {
      string uuid = Insert("Bolts");
      var name = new TextBox();
      var frm = DetailForm(uuid, name);
      name.Text = "Nuts";
      // Answering Cancel aborts the close, so the form stays open with its unsaved edit.
      Answer("Cancel", frm.Close);
      Assert.False(frm.IsDisposed);
      // The Discard toolbar item raises the prompt exactly once. Answering Discard closes the form
      // with DialogResult.Cancel and leaves the stored name unchanged.
      Assert.Equal(1, Answer("Discard", frm.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).First(i => i.Text == "Discard").PerformClick));
      Assert.True(frm.IsDisposed);
      Assert.Equal(DialogResult.Cancel, frm.DialogResult);
      Assert.Equal("Bolts", _engine.OpenRecord(_table, uuid)["Name"]);
    }

    [Fact]
    public void F2_PageFormLaysOutSavesAndComputes()
    {
      // Fields are registered in the order 4, 1, 3, 2, 5, which shows that the page lays them out
      // by Ordinal and not by insertion order. Total carries an equation.
      Field("Total", 4, "FieldNumeric", "{Qty} * {Price}");
      Field("Name", 1, "FieldText");
      Field("Price", 3, "FieldNumericAlignRight");
      Field("Qty", 2, "FieldNumeric");
      Field("Note", 5, null);
      string uuid = Insert("Bolts");
      var frm = new baseRecordPageForm(_table);
      frm.Show();
      Assert.True(frm.Select(new MetadataCache(_engine), uuid));
      FormPage page = frm.Controls.OfType<FormPage>().Single();
      // Reversed so the array reads in ordinal order: Name, Qty, Price, Total.
      var fields = page.Controls.Cast<FieldBase>().Reverse().ToArray();
      Assert.Equal(new[] { "Name:", "Qty:", "Price:", "Total:" }, fields.Select(f => f.Text));
      // 3 × 2.5 = 7.5, returned as a decimal.
      Assert.Equal(7.5m, page.Field("Total").Value);
      Assert.True(page.Field("Total").ReadOnly);

      ((TextBox)fields[0].Controls[0]).Text = "Nuts";
      ((TextBox)fields[1].Controls[0]).Text = "";
      // An empty Qty leaves the equation without an operand, so Total becomes DBNull rather than
      // 0.
      Assert.Equal(DBNull.Value, page.Field("Total").Value);
      ((TextBox)fields[1].Controls[0]).Text = "4";
      // 4 × 2.5 = 10.
      Assert.Equal(10m, page.Field("Total").Value);
      frm.SaveRecord();
      DataRow row = _engine.OpenRecord(_table, uuid);
      // Qty reads back as the int 4. Total, stored in a float column, reads back as the double
      // 10.0.
      Assert.Equal(new object[] { "Nuts", 4, 10.0 }, new[] { row["Name"], row["Qty"], row["Total"] });
    }

    /// <summary>
    /// Encodes a 2×2 bitmap as PNG so the image field round-trips real image bytes.
    /// </summary>
    static byte[] Png()
    {
      using (var bmp = new System.Drawing.Bitmap(2, 2))
      using (var ms = new System.IO.MemoryStream())
      {
        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        return ms.ToArray();
      }
    }

    [Fact]
    public void EveryFieldTypeKeepsItsValueThroughSelectAndUpdate()
    {
      string user = DataEngine.NewUUID();
      // The Contacts row gives the user field a UUID to resolve. The cache is flushed so that the
      // new contact is found.
      _engine.ExecuteNonQuery("insert into Contacts (UUID, FullName, UserName) values (@U, @N, @L)", user, "Ann Lee", Server.UniqueName("ann"));
      _engine.FlushInMemoryCache();
      Field("Paid", 1, "FieldTrueFalse");
      Field("Note", 2, "FieldMemo");
      Field("Due", 3, "FieldDate");
      Field("Kind", 4, "FieldList", PickList: "Retail,Trade");
      Field("Tags", 5, "FieldCheckList", PickList: "A,B,C");
      Field("Pic", 6, "FieldImage");
      Field("Ref", 7, "FieldCustomPicker", Ext: "Source=Parts");
      Field("Owner", 8, "FieldUserInfoUUID");
      Field("Name", 9, "FieldCombo", PickList: "Bolts,Nuts");
      // The values array runs parallel to names, item by item. Ref is skipped in the loop because
      // the picker handler sets it.
      object[] values = { true, "long\r\ntext", new DateTime(2024, 5, 6), "Trade", "A,C", Png(), "P-7", user, "Washers" };
      string[] names = { "Paid", "Note", "Due", "Kind", "Tags", "Pic", "Ref", "Owner", "Name" };
      string uuid = Insert("Bolts");

      var frm = new baseRecordPageForm(_table);
      frm.Show();
      frm.Select(new MetadataCache(_engine), uuid);
      FormPage page = frm.Controls.OfType<FormPage>().Single();
      string picked = null;
      // The picker button raises FieldMessage with "CustomPicker" and the field's ExtMetadata. The
      // handler then sets the value, as a host would.
      page.FieldMessage += (f, msg, args) => { picked = msg + " " + args; f.Value = "P-7"; };
      ((Button)((Control)page.Field("Ref")).Controls.Find("cmdPick", true)[0]).PerformClick();
      Assert.Equal("CustomPicker Source=Parts", picked);
      for (int i = 0; i < names.Length; i++) { if (names[i] != "Ref") page.Field(names[i]).Value = values[i]; }
      frm.SaveRecord();

      var again = new baseRecordPageForm(_table);
      again.Show();
      again.Select(new MetadataCache(_engine), uuid);
      page = again.Controls.OfType<FormPage>().Single();
      // A second form loads from the database, so matching values show that every field type
      // survived the save and the reload.
      Assert.Equal(values, names.Select(n => page.Field(n).Value));
      // DisplayValue turns the stored Owner UUID into the contact's full name.
      Assert.Equal("Ann Lee", ((IDataBinderColumn)page.Field("Owner")).DisplayValue());
      // An empty check list value unchecks every item.
      page.Field("Tags").Value = DBNull.Value;
      Assert.Equal("", page.Field("Tags").Value);
      // Entering a combo field paints its caption blue, as the focused field's.
      Control combo = (Control)page.Field("Name");
      combo.Controls[0].Focus();
      using (var bmp = new System.Drawing.Bitmap(combo.Width, combo.Height))
      {
        combo.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
        // Searches the top-left 60×15 pixels for one strongly blue pixel, with blue over 150 and
        // red under 120.
        Assert.Contains(Enumerable.Range(0, 60 * 15).Select(i => bmp.GetPixel(i % 60, i / 60)), c => c.B > 150 && c.R < 120);
      }
      again.Dispose();
    }

    [Fact]
    public void EquationNamingAFieldTwiceStaysReadOnlyAndExtMetadataArrives()
    {
      // ExtMetadata on Qty should reach the field's ExtMetadata property unchanged.
      Field("Qty", 1, "FieldNumeric", Ext: "Unit=pcs");
      // Qty appears three times in the equation, and Total must still be read-only and evaluate to
      // 3 × 3 + 3 = 12.
      Field("Total", 2, "FieldNumeric", "{Qty} * {Qty} + {Qty}");
      string uuid = Insert("Bolts");
      var frm = new baseRecordPageForm(_table);
      frm.Show();
      frm.Select(new MetadataCache(_engine), uuid);
      FormPage page = frm.Controls.OfType<FormPage>().Single();
      Assert.Equal(12m, page.Field("Total").Value);
      Assert.True(page.Field("Total").ReadOnly);
      Assert.Equal("Unit=pcs", page.Field("Qty").ExtMetadata);
      frm.Dispose();
    }
  }
}
