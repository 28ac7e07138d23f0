// Part of the stand-in for Microsoft SQL Server, which can't be had here: the command line and the listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      int port = 0;
      string db = null, login = null, password = null;
      var scripts = new List<string>();
      for (int i = 0; i + 1 < args.Length; i += 2)
      {
        switch (args[i])
        {
          case "--port": port = int.Parse(args[i + 1]); break;
          case "--db": db = args[i + 1]; break;
          case "--login": login = args[i + 1]; break;
          case "--password": password = args[i + 1]; break;
          case "--load": scripts.Add(args[i + 1]); break;
          default: return Usage("unknown option " + args[i]);
        }
      }
      if (args.Length % 2 != 0) return Usage("missing value for " + args[args.Length - 1]);
      if (port <= 0 || port > 65535 || string.IsNullOrEmpty(db) || string.IsNullOrEmpty(login) || password == null)
        return Usage("--port, --db, --login and --password are required");

      var engine = new Engine(db, login, password);
      foreach (string script in scripts)
        if (!Load(engine, login, script)) return 1;
      // Listens only on the loopback address and starts one background thread per client; SQL
      // Server can also listen on other addresses.
      var listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      Console.WriteLine("listening on 127.0.0.1:" + port);
      Console.Out.Flush();

      int spid = 51;
      while (true)
      {
        TcpClient client = listener.AcceptTcpClient();
        var connection = new TdsConnection(client, engine, (ushort)Interlocked.Increment(ref spid));
        new Thread(connection.Run) { IsBackground = true, Name = "tds-" + spid }.Start();
      }
    }

    /// <summary>Runs a T-SQL script whose batches are separated by GO lines, as the first login.</summary>
    static bool Load(Engine engine, string login, string path)
    {
      var batches = new List<string>();
      var current = new System.Text.StringBuilder();
      foreach (string line in File.ReadAllLines(path))
      {
        if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
        {
          batches.Add(current.ToString());
          current.Clear();
        }
        else current.AppendLine(line);
      }
      batches.Add(current.ToString());

      using (Session session = engine.OpenSession(login, ""))
      {
        int lineNo = 1;
        foreach (string batch in batches)
        {
          try
          {
            if (batch.Trim().Length > 0) session.ExecuteBatch(batch, new SqlParam[0]);
          }
          catch (SqlErrorException e)
          {
            Console.Error.WriteLine(path + ", batch at line " + lineNo + ": error " + e.Number + ": " + e.Message);
            return false;
          }
          lineNo += batch.Split('\n').Length;
        }
      }
      return true;
    }

    static int Usage(string message)
    {
      Console.Error.WriteLine(message);
      Console.Error.WriteLine("usage: SqlServer --port PORT --db FILE.sqlite --login NAME --password SECRET [--load SCRIPT.sql]...");
      return 2;
    }
  }
}
