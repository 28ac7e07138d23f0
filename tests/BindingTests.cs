/*
 * Drives a DataBinder and a Notification against a live database reached through Server.Connect.
 * DataBinderTests builds a table for each test instance and registers its fields in MDTables and
 * MDFields, with captions, a required field, edit logging and defaults. It then binds four form
 * controls plus a related-records child, shows the form and initialises the binder from a
 * MetadataCache. The binder test takes one record through select, validation, change tracking, a
 * failed save, a good save, add, clone and delete. NotificationTests writes SMTP settings into
 * MDParameters, sends one mail and looks for it in a Maildir.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SYTAREX.Data;
using Xunit;

namespace SYTAREX.Data.Tests
{
  /// <summary>Job B1: a DataBinder over a form's controls, on the SQL Server stand-in.</summary>
  public class DataBinderTests : IDisposable
  {
    /// <summary>A related-records child as a detail form would hold one.</summary>
    class Lines : Control, IDataBinderRelatedRecords
    {
      /// <summary>
      /// Selected records that the binder called Select on this child, and Result is what Update
      /// returns, so a test can make the child fail a save.
      /// </summary>
      public bool Selected, Result = true;
      public void Select(DataBinder Binder) { Selected = true; }
      public void IsValid(DataBinderIsValidArgs e) { }
      public void LazySelect(DataBinderLazySelectArgs e) { }
      /// <summary>
      /// This child always reports itself dirty, which is why "Lines" is listed among the changed
      /// fields even though nothing in it was edited.
      /// </summary>
      public void IsDirty(DataBinderIsDirtyArgs e) { e.Dirty = true; }
      public bool Update(DataBinder Binder, IDbTransaction Transaction) { return Result; }
    }

    readonly AdvancedDataEngine _engine = Server.Connect<AdvancedDataEngine>();
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own table name.
    /// </summary>
    readonly string _table = Server.UniqueName("Job");
    readonly Form _form = new Form();
    readonly TextBox _title = new TextBox(), _note = new TextBox();
    readonly CheckBox _done = new CheckBox();
    readonly DateTimePicker _due = new DateTimePicker();
    readonly Lines _lines = new Lines { Name = "Lines" };
    readonly DataBinder _binder = new DataBinder();

    public DataBinderTests()
    {
      _engine.ExecuteNonQuery("create table " + _table + " (UUID nvarchar(48) primary key, Title nvarchar(50), Note nvarchar(50), Done bit, Due datetime)");
      _engine.ExecuteNonQuery("insert into MDTables (TableName, Caption) values (@T, @C)", _table, "Jobs");
      // Each caption is the field name plus "!", which shows up later in the event log text. Title
      // is required and defaults to "New job", Title and Note log their edits, and Done defaults
      // to "1".
      foreach (string f in new[] { "Title", "Note", "Done", "Due" })
        _engine.ExecuteNonQuery("insert into MDFields (TableName, FieldName, Caption, Required, LogEdits, DefaultValue) values (@T, @F, @C, @R, @L, @D)",
                                _table, f, f + "!", f == "Title", f == "Title" || f == "Note", f == "Title" ? "New job" : f == "Done" ? "1" : null);
      _form.Controls.AddRange(new Control[] { _title, _note, _done, _due, _lines });
      _binder.SetDataField(_title, "Title"); _binder.SetDataField(_note, "Note");
      _binder.SetDataField(_done, "Done"); _binder.SetDataField(_due, "Due");
      _binder.TableName = _table;
      _binder.ParentControl = _form;
      _form.Show();
      _binder.Init(new MetadataCache(_engine));
    }

    public void Dispose()
    {
      _form.Dispose();
    }

    [Fact]
    public void B1_SelectValidateUpdateAddCloneDelete()
    {
      string uuid = DataEngine.NewUUID();
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID, Title, Note, Done, Due) values (@U, @T, @N, @D, @Due)", uuid, "Paint", "blue", true, new DateTime(2024, 5, 6));
      _binder.Select(uuid);
      // Selected being true shows that the binder found the related-records child among the form's
      // controls and selected it along with the record.
      Assert.Equal(new object[] { "Paint", "blue", true, new DateTime(2024, 5, 6), true }, new object[] { _title.Text, _note.Text, _done.Checked, _due.Value, _lines.Selected });

      _title.Text = "";
      // Title is marked Required, so an empty title has to fail validation.
      Assert.False(_binder.Validate(false));
      _title.Text = "Paint walls";
      _done.Checked = false;
      List<string> changed;
      Assert.True(_binder.Changes(out changed));
      // Note kept its stored value and is left out, while the child comes last because it reports
      // itself dirty.
      Assert.Equal(new[] { "Title", "Done", "Lines" }, changed);
      _binder.ParentControl = null;
      Assert.True(_binder.Changes(out changed));
      _binder.ParentControl = _form;
      // The placeholder takes the edited text in the control, not the stored "Paint".
      Assert.Equal("Job: Paint walls", _binder.ReplaceFieldValues("Job: {Title}"));

      // A child that fails rolls the whole save back.
      _lines.Result = false;
      Assert.False(_binder.Update());
      Assert.Equal("Paint", _engine.OpenRecord(_table, uuid)["Title"]);

      // Reselecting reloads the stored values, so the same edits are made again before the save
      // that should succeed.
      _binder.Select(uuid);
      _title.Text = "Paint walls";
      _done.Checked = false;
      _lines.Result = true;
      Assert.True(_binder.Update());
      DataRow saved = _engine.OpenRecord(_table, uuid);
      Assert.Equal(new object[] { "Paint walls", "blue", false }, new[] { saved["Title"], saved["Note"], saved["Done"] });
      // Only Title both changed and has LogEdits set, and its log entry uses the caption "Title!"
      // rather than the field name.
      Assert.Equal("Title! changed to Paint walls", _engine.ExecuteRowReader("select Comment from EventLog where RecordUUID=@U", "EventLog", uuid)["Comment"]);

      DataRow added = _binder.AddNew();
      // These values come from the MDFields defaults, with Done's "1" read back as true.
      Assert.Equal(new object[] { "New job", true }, new[] { added["Title"], added["Done"] });
      DataRow clone = _binder.CloneRecord();
      Assert.Equal("Paint walls", clone["Title"]);
      // The clone copies the field values but has to get a UUID of its own.
      Assert.NotEqual(uuid, clone["UUID"]);

      _binder.DeleteRecord();
      Assert.Null(_engine.OpenRecord(_table, uuid));

      // An empty date stays empty through a save.
      _engine.ExecuteNonQuery("insert into " + _table + " (UUID, Title) values (@U, @T)", uuid, "Sweep");
      _binder.Select(uuid);
      Assert.True(_binder.Update());
      // A DateTimePicker always holds some date, so this checks that the binder writes DBNull back
      // instead of the picker's value.
      Assert.Equal(DBNull.Value, _engine.OpenRecord(_table, uuid)["Due"]);
    }
  }

  /// <summary>
  /// Job B2: notification mail to the SMTP server in SYTAREX_SMTP (host:port), which stores what
  /// it receives in the Maildir SYTAREX_MAILBOX.
  /// </summary>
  public class NotificationTests
  {
    [Fact]
    public void B2_SendDeliversToSmtpServer()
    {
      AdvancedDataEngine engine = Server.Connect<AdvancedDataEngine>();
      // The variable is expected as host:port. If it is missing, Split throws on null, and if it
      // has no colon, reading the port index fails.
      string[] smtp = Environment.GetEnvironmentVariable("SYTAREX_SMTP").Split(':');
      string[,] settings = { { "NotificationSTMPServer", smtp[0] }, { "NotificationSTMPPort", smtp[1] }, { "NotificationMailFrom", "desk@example.com" } };
      for (int i = 0; i < 3; i++)
      {
        // Each setting is deleted before it is inserted, so repeated runs leave exactly one row
        // per name.
        engine.ExecuteNonQuery("delete from MDParameters where Name=@N", settings[i, 0]);
        engine.ExecuteNonQuery("insert into MDParameters (Name, Value) values (@N, @V)", settings[i, 0], settings[i, 1]);
      }
      // The unique subject lets Single pick this run's message out of a mailbox that may still
      // hold mail from earlier runs.
      string subject = Server.UniqueName("Job done ");

      Assert.True(new Notification(engine).Send("ann@example.com", subject, "All walls painted."));

      // A Maildir places fully delivered messages under "new". Single throws if no message or more
      // than one message carries the subject.
      string mail = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("SYTAREX_MAILBOX"), "new"))
                             .Select(File.ReadAllText).Single(m => m.Contains(subject));
      Assert.Contains("To: ann@example.com", mail);
      Assert.Contains("desk@example.com", mail);
      Assert.Contains("All walls painted.", mail);
      // Ordinary markup is expected to pass through unchanged, and an image with an http source is
      // expected to keep its src as written.
      Assert.Contains("<b>low</b>", new StreamReader(Notification.ReplaceResources("<p>Stock <b>low</b></p>").ContentStream).ReadToEnd());
      Assert.Contains("src='http://example.com/a.png'", new StreamReader(Notification.ReplaceResources("<img src='http://example.com/a.png'>").ContentStream).ReadToEnd());
    }
  }
}
