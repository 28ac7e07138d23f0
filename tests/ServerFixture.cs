using System;
using System.Windows.Forms;
using SYTAREX.Data;
using Xunit;

// The tests share one database on the stand-in, which runs one transaction at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYTAREX.Data.Tests
{
  /// <summary>
  /// The SQL Server stand-in that .ci/run starts, with db/schema.sql loaded; its connection string
  /// comes in SYTAREX_SQLSERVER.
  /// </summary>
  public static class Server
  {
    public static string ConnectionString
    {
      get
      {
        string cs = Environment.GetEnvironmentVariable("SYTAREX_SQLSERVER");
        if (string.IsNullOrEmpty(cs)) { throw new InvalidOperationException("SYTAREX_SQLSERVER is not set: start the SQL Server stand-in as README.md says."); }
        return cs;
      }
    }

    public static T Connect<T>() where T : DataEngine, new()
    {
      T engine = new T();
      engine.Connect(ConnectionString, true);
      return engine;
    }

    /// <summary>
    /// Runs a call that shows a message box, closing each box that opens on this thread; returns
    /// the text of the last one.
    /// </summary>
    public static string DismissDialogs(Action call)
    {
      string text = null;
      using (Timer timer = new Timer { Interval = 200 })
      {
        timer.Tick += delegate
        {
          foreach (Form f in Application.OpenForms)
          {
            if (f.Modal) { text = f.Text; f.Close(); return; }
          }
        };
        timer.Start();
        call();
      }
      return text;
    }

    /// <summary>A table name no other test uses.</summary>
    public static string UniqueName(string prefix)
    {
      return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
  }
}
