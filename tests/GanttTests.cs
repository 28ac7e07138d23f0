/*
 * Drives the Gantt control on a shown form against the database. The constructor seeds two
 * allocation categories with colours, syncs the ResourceAllocation metadata and builds three
 * resources in two groups, with the van flagged in the fourth column. Each test fills an events
 * table and loads it, then reads bar geometry only after a Paint at the current scroll and zoom.
 * Input is simulated by invoking the control's protected mouse and scroll handlers by reflection.
 * Modal booking forms are answered from a timer while the call that opened them blocks. Dispose
 * deletes the seeded categories and every allocation for the three resources.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SYTAREX.Data;
using SYTAREX.DataUI.GanttChart;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Job F7: the Gantt chart and its booking form, on the SQL Server stand-in under Xvfb.</summary>
  public class GanttTests : IDisposable
  {
    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();
    readonly Form _form = new Form { ClientSize = new Size(807, 472) };
    readonly Gantt _gantt = new Gantt();
    /// <summary>
    /// Category names for the two colours; Dispose deletes by exactly these names.
    /// </summary>
    readonly string _booked = Server.UniqueName("Booked"), _hold = Server.UniqueName("Hold");
    /// <summary>
    /// These are fresh UUIDs for the three resources. They have no ResourceAllocation rows until a
    /// test saves one, and Dispose deletes by them.
    /// </summary>
    readonly string _roomA = DataEngine.NewUUID(), _roomB = DataEngine.NewUUID(), _van = DataEngine.NewUUID();
    readonly DataTable _resources;
    readonly Date _today = Date.Today;

    public GanttTests()
    {
      // Each category row stores its colour as an ARGB integer. A booking whose Color field names
      // the category is drawn in that colour: Booked is red, Hold is lime.
      _engine.ExecuteNonQuery("insert into REFResourceAllocation (UUID, Category, Color) values (@U, @C, @K)", DataEngine.NewUUID(), _booked, Color.Red.ToArgb());
      _engine.ExecuteNonQuery("insert into REFResourceAllocation (UUID, Category, Color) values (@U, @C, @K)", DataEngine.NewUUID(), _hold, Color.Lime.ToArgb());
      MetadataCache metadata = new MetadataCache(_engine);
      // Init takes the metadata cache, so the ResourceAllocation metadata is synced first.
      metadata.SyncTableMetadata("ResourceAllocation", false);
      _form.Controls.Add(_gantt);
      _form.Show();
      _gantt.Init(metadata);
      _resources = _gantt.BlankResourcesDataTable();
      // The columns as these tests use them are group, UUID, name, lock flag and the table that a
      // double click opens. Room B's null table makes the double click fall back to a quick find
      // by UUID.
      _resources.Rows.Add("Rooms", _roomA, "Room A", "0", "Rooms");
      _resources.Rows.Add("Rooms", _roomB, "Room B", "0", null);
      _resources.Rows.Add("Vans", _van, "Van 1", "1", null);
    }

    public void Dispose()
    {
      _form.Dispose();
      // Categories are deleted by name and bookings by resource, so rows that the booking form
      // saved during a test go too.
      _engine.ExecuteNonQuery("delete from REFResourceAllocation where Category in (@A, @B)", _booked, _hold);
      _engine.ExecuteNonQuery("delete from ResourceAllocation where UUIDResource in (@A, @B, @C)", _roomA, _roomB, _van);
    }

    static object Call(object target, string method, params object[] args)
    {
      // Reaches non-public handlers such as OnMouseUp and OnDoubleClick, so input can be raised
      // without a real mouse.
      return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    static T Field<T>(object target, string name)
    {
      return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>Runs act on the modal form that call opens.</summary>
    static void OnDialog(Action<frmEditEvent> act, Action call)
    {
      // The timer ticks inside the modal loop that call() enters, so act runs while the dialog is
      // open. The timer is stopped first so act runs at most once. If no dialog opens, the timer
      // is disposed when call returns.
      using (Timer timer = new Timer { Interval = 200 })
      {
        timer.Tick += delegate
        {
          frmEditEvent f = Application.OpenForms.OfType<frmEditEvent>().FirstOrDefault(x => x.Modal && x.Visible);
          if (f != null) { timer.Stop(); act(f); }
        };
        timer.Start();
        call();
      }
    }

    static void Command(Form f, string text)
    {
      // Single() requires the form to have exactly one ToolStrip, and the item is matched by its
      // caption, not its name.
      f.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick();
    }

    static void PickCategory(frmEditEvent f, string category)
    {
      // The category list of the colour picker is a private menu; clicking the entry named after a
      // category picks that category, whose colour the bar then takes.
      Field<ContextMenuStrip>(f.CboColor, "mnuColors").Items.Cast<ToolStripItem>().First(i => i.Text == category).PerformClick();
    }

    DataRow Event(DataTable events, string resource, string summary, int start, int end, Color color, bool tentative = false)
    {
      // The columns are UUID, resource UUID, summary, start, end, colour, tentative flag and an
      // empty text. Start and end are day offsets from today and both are inclusive, so 1 to 3
      // gives a three-day bar.
      return events.Rows.Add(DataEngine.NewUUID(), resource, summary, DateTime.Today.AddDays(start), DateTime.Today.AddDays(end), color, tentative, "");
    }

    Bitmap Paint()
    {
      // Drawing into a bitmap runs the control's painting, after which the bars' Bounds match the
      // current scroll and zoom.
      Bitmap bmp = new Bitmap(_gantt.Width, _gantt.Height);
      _gantt.DrawToBitmap(bmp, new Rectangle(Point.Empty, _gantt.Size));
      return bmp;
    }

    /// <summary>
    /// The chart area begins at the right edge of the vertical scrollbar, and every expected bar X
    /// below is measured from here.
    /// </summary>
    int ChartLeft { get { return _gantt.Controls["VScroll"].Right; } }

    void Click(MouseButtons button, Point at)
    {
      // The control acts on mouse-up for both selection and the right-click menu, so no mouse-down
      // is raised.
      Call(_gantt, "OnMouseUp", new MouseEventArgs(button, 1, at.X, at.Y, 0));
    }

    static Point Centre(Rectangle r) { return new Point(r.X + r.Width / 2, r.Y + r.Height / 2); }

    [Fact]
    public void F7_BarsPerBookingAndAddEditDeleteThroughTheBookingForm()
    {
      DataTable events = _gantt.BlankEventsDataTable();
      Event(events, _roomA, "Meeting", 1, 3, Color.Orange);
      Event(events, _van, "Trip", 0, 0, Color.Gray);
      Event(events, _roomB, "Old", -4, -3, Color.Blue, true);
      // This booking names a resource that is not loaded and is dropped, which is why each of the
      // three resources ends with exactly one event.
      Event(events, DataEngine.NewUUID(), "Nobody's", 0, 1, Color.Black);
      _gantt.LoadResources(_resources);
      _gantt.LoadEvents(events);
      ResourceItem roomA = _gantt.GetResource(_roomA), roomB = _gantt.GetResource(_roomB), van = _gantt.GetResource(_van);
      Assert.Equal(new[] { 1, 1, 1 }, new[] { roomA.Events.Count, roomB.Events.Count, van.Events.Count });
      // Rows under their group headers from 40 px down, 20 px each; today at the chart's left.
      Assert.Equal(new[] { 60, 80, 120 }, new[] { roomA.Bounds.Top, roomB.Bounds.Top, van.Bounds.Top });
      using (Bitmap bmp = Paint())
      {
        ResourceEvent meeting = roomA.Events[0];
        // Meeting runs from day 1 to day 3. X is one 20-px day past the chart's left plus a 2-px
        // inset. The width is 3×20−4 = 56 and the height is 16, inside Room A's row at 60.
        Assert.Equal(new Rectangle(ChartLeft + 20 + 2, 62, 3 * 20 - 4, 16), meeting.Bounds);
        // A point three pixels inside the bar is fill rather than outline, so it carries the
        // booking colour.
        Assert.Equal(Color.Orange.ToArgb(), bmp.GetPixel(meeting.Bounds.X + 3, meeting.Bounds.Y + 3).ToArgb());
      }

      // Add: the selected resource gets a booking from today, saved in ResourceAllocation. A
      // handler hands in its own form, asked for by group.
      string group = "";
      // The form is opened four times (add, edit, discard, delete), so the handler adds "Rooms;"
      // to the group string once per opening.
      _gantt.ResourceAllocationOpening += (g, a) => { group += a.GroupName + ";"; a.AllocationDetailForm = new frmEditEvent(); };
      // Selecting Room B's row decides which resource AddEvent books.
      Click(MouseButtons.Left, Centre(roomB.Bounds));
      OnDialog(f =>
      {
        f.Controls["txtSummary"].Text = "Workshop";
        PickCategory(f, _booked);
        ((DateTimePicker)f.Controls["dtpEnd"]).Value = DateTime.Today.AddDays(2);
        Command(f, "Save");
      }, _gantt.AddEvent);
      // Single() also proves that exactly one row was saved for Room B.
      DataRow row = _engine.ExecuteTableReader("select * from ResourceAllocation where UUIDResource=@R", "ResourceAllocation", _roomB).Rows.Cast<DataRow>().Single();
      // The Color column stores the category name, not a colour; the bar's red comes from the
      // category row.
      Assert.Equal(new object[] { "Workshop", _booked, DateTime.Today, DateTime.Today.AddDays(2) }, new[] { row["Summary"], row["Color"], row["DateStart"], row["DateEnd"] });
      ResourceEvent added = roomB.Events.Single(e => e.UUID == (string)row["UUID"]);
      Assert.Equal(new object[] { "Workshop", Color.Red.ToArgb(), 3 }, new object[] { added.Caption, added.Color.ToArgb(), added.Days });
      Paint().Dispose();
      // Starting today puts the bar at the chart's left plus the 2-px inset. Room B's row at 80
      // gives Y 82, and today to today+2 is 3 days, so the width is 56.
      Assert.Equal(new Rectangle(ChartLeft + 2, 82, 3 * 20 - 4, 16), added.Bounds);

      // Edit: a double click on the bar opens it.
      Call(_gantt, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, Centre(added.Bounds).X, Centre(added.Bounds).Y, 0));
      // The preceding mouse move over the bar made it the current event, which OnDoubleClick then
      // opens.
      OnDialog(f =>
      {
        f.Controls["txtSummary"].Text = "Workshop II";
        PickCategory(f, _hold);
        Command(f, "Save");
      }, () => Call(_gantt, "OnDoubleClick", EventArgs.Empty));
      Assert.Equal(new object[] { "Workshop II", Color.Lime.ToArgb() }, new object[] { added.Caption, added.Color.ToArgb() });
      // The edit is written through to the database, not only to the bar.
      Assert.Equal(_hold, _engine.OpenRecord("ResourceAllocation", added.UUID)["Color"]);

      // Discard on a changed booking asks once, answered Discard, and the row keeps its summary.
      int asked = 0;
      // A second timer, started inside the booking dialog, answers the confirmation box that
      // Discard raises. It counts every modal box that is not the booking form and presses
      // cmdDiscard on it.
      OnDialog(f =>
      {
        f.Controls["txtSummary"].Text = "Scrapped";
        using (Timer answer = new Timer { Interval = 200 })
        {
          answer.Tick += delegate
          {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x.Modal && !(x is frmEditEvent)).ToArray())
            { asked++; ((Button)box.Controls.Find("cmdDiscard", true)[0]).PerformClick(); }
          };
          answer.Start();
          Command(f, "Discard");
        }
      }, () => Call(_gantt, "OnDoubleClick", EventArgs.Empty));
      // One question was asked, and the stored summary is still the saved one, not "Scrapped".
      Assert.Equal(new object[] { 1, "Workshop II" }, new[] { asked, _engine.OpenRecord("ResourceAllocation", added.UUID)["Summary"] });

      // Delete: from the bar's right-click menu, the form's Delete removes the row and the bar.
      Click(MouseButtons.Right, Centre(added.Bounds));
      // The right-click menu lists the bookings under the pointer by caption; choosing one opens
      // it in the booking form.
      ContextMenuStrip menu = Field<ContextMenuStrip>(_gantt, "mnuSelect");
      Assert.Equal(new[] { "Workshop II" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
      OnDialog(f => Command(f, "Delete"), menu.Items[0].PerformClick);
      menu.Close();
      Assert.Null(_engine.OpenRecord("ResourceAllocation", added.UUID));
      Assert.DoesNotContain(added, roomB.Events);
      // Four entries, one per opening of the booking form, each for Room B's group.
      Assert.Equal("Rooms;Rooms;Rooms;Rooms;", group);
    }

    [Fact]
    public void ScrollZoomCollapseLockedBarsOpenResourceDiscardAndFilter()
    {
      DataTable events = _gantt.BlankEventsDataTable();
      Event(events, _roomA, "Meeting", 1, 3, Color.Orange);
      Event(events, _roomB, "Old", -4, -3, Color.Blue, true);
      Event(events, _van, "Trip", 0, 0, Color.Gray);
      _gantt.LoadResources(_resources);
      _gantt.LoadEvents(events);
      ResourceEvent meeting = _gantt.GetResource(_roomA).Events[0], old = _gantt.GetResource(_roomB).Events[0], trip = _gantt.GetResource(_van).Events[0];

      // The scroll range spans the bookings (4 days back to 3 ahead) and opens at today.
      HScrollBar scroll = (HScrollBar)_gantt.Controls["HScroll"];
      // The bookings run from day −4 to day +3, a range of 7 days. A value of 4 is today, four
      // days from the start.
      Assert.Equal(new[] { 7, 4 }, new[] { scroll.Maximum, scroll.Value });
      scroll.Value = 0;
      Call(scroll, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
      Paint().Dispose();
      // Scrolled to the start, day −4 is at the chart's left. Old (days −4 to −3) sits at inset 2
      // with width 2×20−4 = 36, and Meeting's day 1 is five days in.
      Assert.Equal(new[] { ChartLeft + 2, 36, ChartLeft + 5 * 20 + 2 }, new[] { old.Bounds.X, old.Bounds.Width, meeting.Bounds.X });

      // Zoom steps 5 px a day and never below 20.
      _gantt.ZoomIn();
      Paint().Dispose();
      // At 25 px a day, Meeting starts 5×25+2 = 127 px in and is 3×25−4 = 71 wide.
      Assert.Equal(new[] { ChartLeft + 5 * 25 + 2, 3 * 25 - 4 }, new[] { meeting.Bounds.X, meeting.Bounds.Width });
      _gantt.ZoomOut();
      // Two steps out from 25 would reach 15; the 56-px width shows the scale stopped at 20.
      _gantt.ZoomOut();
      Paint().Dispose();
      Assert.Equal(3 * 20 - 4, meeting.Bounds.Width);

      // A locked resource's bookings are left out of the right-click menu.
      Click(MouseButtons.Right, Centre(trip.Bounds));
      // The van's flag is "1", so the menu opens with no items instead of listing Trip.
      Assert.Empty(Field<ContextMenuStrip>(_gantt, "mnuSelect").Items);

      // A click on a group header collapses it: the next group moves up, the hidden bookings take
      // no hover and the 5 rows shrink to 3, which fit the 70 px scrollbar.
      _gantt.Height = 127;
      // At 127 px the five rows (two headers, three resources) overflow, so the vertical scrollbar
      // is enabled.
      Assert.True(_gantt.Controls["VScroll"].Enabled);
      // The point (5, 45) lies in the Rooms header, which spans 40 to 60.
      Click(MouseButtons.Left, new Point(5, 45));
      Paint().Dispose();
      // With Rooms folded, the Vans header moves to 60, the van row to 80 and its bar to 82.
      Assert.Equal(new[] { 80, 82 }, new[] { _gantt.GetResource(_van).Bounds.Top, trip.Bounds.Top });
      Call(_gantt, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, Centre(meeting.Bounds).X, Centre(meeting.Bounds).Y, 0));
      // Meeting is folded away, so hovering where it was drawn sets no current event.
      Assert.Null(Field<ResourceEvent>(_gantt, "_eventCurrent"));
      Assert.False(_gantt.Controls["VScroll"].Enabled);
      // A second click on the header unfolds Rooms, and the height is restored for the rest of the
      // test.
      Click(MouseButtons.Left, new Point(5, 45));
      _gantt.Height = 472;

      // A double click off the bars opens the selected resource's record, or finds one without.
      string sent = "";
      // Records each message name with the table name for an open-record request, or with the key
      // for a quick find.
      _engine.ComponentMessage += (o, m, a) => sent += m + ":" + (a is SYTAREX.Data.OpenRecordEventArgs ? ((SYTAREX.Data.OpenRecordEventArgs)a).TableName : ((SYTAREX.Data.SecondaryKeyEventArgs)a).SecondaryKey) + " ";
      foreach (string r in new[] { _roomA, _roomB })
      {
        Click(MouseButtons.Left, Centre(_gantt.GetResource(r).Bounds));
        // The point (5, 5) is off every bar, so the double click targets the selected resource
        // rather than a booking.
        Call(_gantt, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0));
        Call(_gantt, "OnDoubleClick", EventArgs.Empty);
      }
      // Room A has a table, Rooms, so its record is opened. Room B has none, so its UUID goes out
      // as the key for a quick find.
      Assert.Equal("OpenRecord:Rooms DoQuickFind:" + _roomB + " ", sent);

      // Anything but OK discards a new booking.
      Click(MouseButtons.Left, Centre(_gantt.GetResource(_roomA).Bounds));
      // No step answers a confirmation here; the new booking is dropped straight away on Discard.
      OnDialog(f => { f.Controls["txtSummary"].Text = "Maybe"; Command(f, "Discard"); }, _gantt.AddEvent);
      Assert.Single(_gantt.GetResource(_roomA).Events);
      // Neither the chart nor the table gains a row.
      Assert.Equal(0, _engine.ExecuteTableReader("select * from ResourceAllocation where UUIDResource=@R", "ResourceAllocation", _roomA).Rows.Count);

      // The filter box gives the host a Where for the resources on Enter.
      _gantt.ShowFilter = true;
      // The control only builds the filter text; the host applies it, here by reloading the
      // resources through a DataView.
      _gantt.FilterChanged += s => _gantt.LoadResources(new DataView(_resources, _gantt.Filter, "", DataViewRowState.CurrentRows));
      TextBox box = (TextBox)_gantt.Controls["FilterBox"].Controls["txtValue"];
      box.Text = "Room A&&Van";
      // Enter on key-up applies the text and raises FilterChanged.
      Call(box, "OnKeyUp", new KeyEventArgs(Keys.Enter));
      // "&&" separates the terms, and each term becomes a like on Name, joined by or.
      Assert.Equal("[Name] like '%Room A%' or [Name] like '%Van%'", _gantt.Filter);
      // Room B matches neither term, so it is left out of the reload.
      Assert.Equal(new[] { true, false, true }, new[] { _roomA, _roomB, _van }.Select(u => _gantt.GetResource(u) != null));
      _gantt.ClearFilter();
      Assert.Equal("", _gantt.Filter);
    }
  }
}
