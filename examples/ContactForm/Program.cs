// The README's example: a WinForms program that edits one contact through a DataBinder.
// Usage: ContactForm.exe "<connection string>"
using System;
using System.Drawing;
using System.Windows.Forms;
using SYTAREX.Data;

static class Program
{
  [STAThread]
  static void Main(string[] args)
  {
    AdvancedDataEngine engine = new AdvancedDataEngine();
    // args[0] is read without a length check, so starting with no argument throws before any
    // connection is tried, and a failed Connect ends the program before any form exists.
    if (!engine.Connect(args[0])) { return; }
    MetadataCache metadata = new MetadataCache(engine);
    // The cache filled here is the one handed to binder.Init, and it names the same table the
    // binder is given as TableName.
    metadata.SyncTableMetadata("Contacts", false);

    Form form = new Form { Text = "Contact - " + engine.CatalogFullName, ClientSize = new Size(360, 150) };
    TextBox name = new TextBox { Left = 100, Top = 15, Width = 240 };
    TextBox email = new TextBox { Left = 100, Top = 45, Width = 240 };
    Button save = new Button { Text = "Save", Left = 265, Top = 100 };
    form.Controls.Add(new Label { Text = "Full name", Left = 10, Top = 18 });
    form.Controls.Add(new Label { Text = "E-mail", Left = 10, Top = 48 });
    form.Controls.AddRange(new Control[] { name, email, save });

    DataBinder binder = new DataBinder();
    binder.SetDataField(name, "FullName");
    binder.SetDataField(email, "EMail");
    binder.TableName = "Contacts";
    binder.ParentControl = form;
    // Field bindings, table name and parent control are all set before Init, which receives the
    // metadata cache.
    binder.Init(metadata);
    // The form opens on the record that AddNew returns.
    binder.Select(binder.AddNew());
    // The && stops Update from running when Validate fails; only a successful Update shows the
    // record's UUID in the title.
    save.Click += delegate { if (binder.Validate() && binder.Update()) { form.Text = "Saved " + binder.UUID; } };

    Application.Run(form);
  }
}
