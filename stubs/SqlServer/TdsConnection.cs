// Part of the stand-in for Microsoft SQL Server, which can't be had here: one client connection speaking TDS 7.4
// (MS-TDS): PRELOGIN, LOGIN7, SQL batches, RPCs, transaction manager requests and attentions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
  sealed class TdsConnection
  {
    // Tokens (MS-TDS 2.2.7).
    const byte TokColMetadata = 0x81, TokTabName = 0xA4, TokColInfo = 0xA5, TokError = 0xAA, TokInfo = 0xAB,
      TokLoginAck = 0xAD, TokFeatureExtAck = 0xAE, TokRow = 0xD1, TokEnvChange = 0xE3, TokReturnStatus = 0x79,
      TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;
    // DONE status bits.
    const int DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    // DONE CurCmd values.
    const int CmdSelect = 0xC1, CmdDml = 0xC3;
    // ENVCHANGE types.
    const byte EnvDatabase = 1, EnvLanguage = 2, EnvPacketSize = 4, EnvCollation = 7,
      EnvBeginTran = 8, EnvCommitTran = 9, EnvRollbackTran = 10;
    // Transaction manager request types (MS-TDS 2.2.6.9).
    const int TmGetDtcAddress = 0, TmBeginXact = 5, TmCommitXact = 7, TmRollbackXact = 8, TmSaveXact = 9;
    // RPC procedure id of sp_executesql.
    const int ProcIdExecuteSql = 10;

    const string ServerName = "SQLSTANDIN";
    const int LoginPacketSize = 4096;

    static readonly IList<SqlParam> NoParams = new SqlParam[0];

    readonly TcpClient client;
    readonly Engine engine;
    readonly ushort spid;
    Stream stream;
    Session session;
    int packetSize = LoginPacketSize;
    long lastTransactionId;
    bool browseMode, fmtOnly;   // SET NO_BROWSETABLE / SET FMTONLY as batches left them on this connection
    byte[] transactionDescriptor = new byte[8];

    public TdsConnection(TcpClient client, Engine engine, ushort spid)
    {
      this.client = client; this.engine = engine; this.spid = spid;
    }

    public void Run()
    {
      try
      {
        client.NoDelay = true;
        stream = client.GetStream();
        while (true)
        {
          TdsMessage m = TdsPacket.Read(stream);
          if (m == null) break;
          if ((m.Status & TdsPacket.StatusIgnore) != 0) continue;
          if (!Handle(m)) break;
        }
      }
      catch (IOException) { }
      catch (SocketException) { }
      catch (Exception e) { Console.Error.WriteLine("connection " + spid + ": " + e); }
      finally
      {
        try { session?.Dispose(); } catch (Exception e) { Console.Error.WriteLine("connection " + spid + ": " + e.Message); }
        client.Close();
      }
    }

    /// <summary>Answers one client message; false closes the connection.</summary>
    bool Handle(TdsMessage m)
    {
      switch (m.Type)
      {
        case TdsPacket.PreLogin:
          if (session != null) return false;
          Send(PreLoginResponse());
          return true;
        case TdsPacket.Login7:
          if (session != null) return false;
          return Login(m.Data);
        // SQL Server stops the request that is running when an attention arrives; here each
        // request is answered in full before the next message is read, so nothing is stopped and
        // the client only gets a DONE with the attention bit.
        case TdsPacket.Attention:
          {
            var o = new TdsBuffer();
            Done(o, TokDone, DoneAttn, 0, 0);
            Send(o);
            return true;
          }
        case TdsPacket.SqlBatch:
        case TdsPacket.Rpc:
        case TdsPacket.TransactionManager:
          if (session == null) return false;
          Send(Request(m));
          return true;
        default:
          return false;
      }
    }

    void Send(TdsBuffer o) => TdsPacket.Write(stream, TdsPacket.Reply, o.ToArray(), packetSize, spid);

    // ---- PRELOGIN (MS-TDS 2.2.6.5) ----

    static TdsBuffer PreLoginResponse()
    {
      // Option table (token, big-endian offset, big-endian length), terminator, then the data.
      byte[][] options =
      {
        new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, // VERSION 15.0.2000.0
        new byte[] { 2 },                       // ENCRYPTION: ENCRYPT_NOT_SUP
        new byte[] { 0 },                       // INSTOPT: the instance matches
        new byte[0],                            // THREADID
        new byte[] { 0 },                       // MARS off
      };
      // Unlike SQL Server, which supports TLS and can require it, this stub always answers
      // ENCRYPT_NOT_SUP, so no TLS handshake follows and the whole session runs over the plain
      // stream.
      byte[] tokens = { 0, 1, 2, 3, 4 };
      var o = new TdsBuffer();
      int offset = options.Length * 5 + 1;
      for (int i = 0; i < options.Length; i++)
      {
        o.U8(tokens[i]);
        o.U8(offset >> 8); o.U8(offset);
        o.U8(options[i].Length >> 8); o.U8(options[i].Length);
        offset += options[i].Length;
      }
      o.U8(0xFF);
      foreach (var data in options) o.Bytes(data);
      return o;
    }

    // ---- LOGIN7 (MS-TDS 2.2.6.4) ----

    bool Login(byte[] d)
    {
      string Field(int at)
      {
        int ib = BitConverter.ToUInt16(d, at), cch = BitConverter.ToUInt16(d, at + 2);
        if (cch == 0 || ib + cch * 2 > d.Length) return "";
        return Encoding.Unicode.GetString(d, ib, cch * 2);
      }
      if (d.Length < 94) return false;
      int requestedPacketSize = BitConverter.ToInt32(d, 8);
      byte optionFlags3 = d[27];
      string user = Field(40);
      string database = Field(68);
      string password;
      {
        int ib = BitConverter.ToUInt16(d, 44), cch = BitConverter.ToUInt16(d, 46);
        var p = new byte[Math.Max(0, Math.Min(cch * 2, d.Length - ib))];
        for (int i = 0; i < p.Length; i++)
        {
          int b = d[ib + i] ^ 0xA5;
          p[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
        }
        password = Encoding.Unicode.GetString(p);
      }

      var o = new TdsBuffer();
      try
      {
        // Only SQL Server authentication is handled: the login name and password fields are read,
        // and any Windows (SSPI) or federated authentication data in the LOGIN7 message is
        // ignored.
        if (!engine.CheckLogin(user, password))
          throw new SqlErrorException(18456, "Login failed for user '" + user + "'.", 14);
        session = engine.OpenSession(user, database);
      }
      catch (Exception e)
      {
        if (!(e is SqlErrorException)) Console.Error.WriteLine("connection " + spid + ": " + e);
        session = null;
        ErrorFrom(o, e);
        Done(o, TokDone, DoneError, 0, 0);
        Send(o);
        return false;
      }

      string db = string.IsNullOrEmpty(session.Database) ? (database.Length > 0 ? database : "master") : session.Database;
      int newPacketSize = requestedPacketSize <= 0 ? LoginPacketSize : Math.Max(512, Math.Min(32767, requestedPacketSize));

      EnvChange(o, EnvDatabase, db, "master");
      Info(o, 5701, 2, 0, "Changed database context to '" + db + "'.");
      EnvChange(o, EnvCollation, TdsTypes.Collation, null);
      EnvChange(o, EnvLanguage, "us_english", "");
      Info(o, 5703, 1, 0, "Changed language setting to us_english.");

      var ack = new TdsBuffer();
      ack.U8(1);                                         // SQL_TSQL
      ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
      ack.BVarChar("Microsoft SQL Server");
      ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });      // 15.0.2000
      o.LengthToken(TokLoginAck, ack);
      if ((optionFlags3 & 0x10) != 0)
      {
        o.U8(TokFeatureExtAck); o.U8(0xFF);                // no features acknowledged
      }
      EnvChange(o, EnvPacketSize, newPacketSize.ToString(), LoginPacketSize.ToString());
      Done(o, TokDone, DoneFinal, 0, 0);
      Send(o);
      packetSize = newPacketSize;
      return true;
    }

    // ---- requests ----

    TdsBuffer Request(TdsMessage m)
    {
      var o = new TdsBuffer();
      bool wasInTransaction = session.InTransaction;
      try
      {
        if ((m.Status & (TdsPacket.StatusResetConnection | TdsPacket.StatusResetConnectionSkipTran)) != 0)
        {
          session.Reset();
          browseMode = fmtOnly = false;
        }
        wasInTransaction = session.InTransaction;
        switch (m.Type)
        {
          case TdsPacket.SqlBatch: Batch(o, m.Data, wasInTransaction); break;
          case TdsPacket.Rpc: Rpc(o, m.Data, wasInTransaction); break;
          case TdsPacket.TransactionManager: TransactionManager(o, m.Data); break;
        }
      }
      catch (Exception e)
      {
        // Whatever was built is dropped; the client gets the error and the connection stays usable.
        if (!(e is SqlErrorException)) Console.Error.WriteLine("connection " + spid + ": " + e);
        o = new TdsBuffer();
        TransactionChange(o, wasInTransaction, false);
        ErrorFrom(o, e);
        Done(o, m.Type == TdsPacket.Rpc ? TokDoneProc : TokDone, DoneError, 0, 0);
      }
      return o;
    }

    void Batch(TdsBuffer o, byte[] data, bool wasInTransaction)
    {
      var r = new TdsReader(data);
      r.SkipAllHeaders();
      string sql = r.Unicode(r.Remaining / 2);
      List<StatementResult> results;
      try
      {
        // If any statement fails, the results of the statements before it are lost and only the
        // error is sent; SQL Server first sends the result sets and counts of the statements that
        // had already run.
        results = session.ExecuteBatch(sql, NoParams);
      }
      catch (SqlErrorException e)
      {
        FollowSets(sql);
        TransactionChange(o, wasInTransaction, Rolledback(sql));
        ErrorFrom(o, e);
        Done(o, TokDone, DoneError, 0, 0);
        return;
      }
      TransactionChange(o, wasInTransaction, Rolledback(sql));
      bool browse = browseMode || BrowseOn.IsMatch(sql);
      FollowSets(sql);
      WriteResults(o, results, false, browse);
    }

    void Rpc(TdsBuffer o, byte[] data, bool wasInTransaction)
    {
      var r = new TdsReader(data);
      r.SkipAllHeaders();
      while (!r.AtEnd)
      {
        // One RPCReqBatch: name or ProcID, option flags, parameters; several are separated by 0xFF (or 0xFE).
        string name = null;
        int procId = 0;
        int nameLength = r.U16();
        if (nameLength == 0xFFFF) procId = r.U16(); else name = r.Unicode(nameLength);
        r.U16(); // option flags
        var parameters = new List<SqlParam>();
        while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0xFE)
        {
          string paramName = r.BVarChar().Trim();
          byte status = r.U8();
          object value = TdsTypes.ReadParamValue(r);
          parameters.Add(new SqlParam { Name = paramName, Value = value, IsOutput = (status & 0x01) != 0 });
        }
        if (!r.AtEnd) r.U8();
        bool last = r.AtEnd;

        try
        {
          List<StatementResult> results;
          string statement = null;
          if (procId == ProcIdExecuteSql || (name != null && IsExecuteSql(name)))
          {
            if (parameters.Count == 0 || !(parameters[0].Value is string))
              throw new SqlErrorException(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
            statement = (string)parameters[0].Value;
            int first = 1;
            if (parameters.Count > 1 && (parameters[1].Name.Length == 0 || parameters[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)))
              first = 2;
            try
            {
              results = session.ExecuteBatch(statement, parameters.GetRange(first, parameters.Count - first));
            }
            finally
            {
              RestoreSets(statement);
            }
          }
          else if (name != null)
          {
            results = session.ExecuteProcedure(name, parameters);
          }
          else
          {
            // SQL Server also accepts other procedure ids, such as those of sp_prepare, sp_execute
            // and the sp_cursor procedures; this stub knows only sp_executesql's id and answers
            // any other with error 2812.
            throw new SqlErrorException(2812, "Could not find stored procedure with id " + procId + ".");
          }
          TransactionChange(o, wasInTransaction, statement != null && Rolledback(statement));
          WriteResults(o, results, true, browseMode || (statement != null && BrowseOn.IsMatch(statement)));
          // SQL Server returns the procedure's own return status and a RETURNVALUE token for each
          // output parameter; this stub always sends status 0 and no RETURNVALUE, although it
          // reads each parameter's output flag.
          o.U8(TokReturnStatus); o.I32(0);
          Done(o, TokDoneProc, last ? DoneFinal : DoneMore, 0, 0);
        }
        catch (SqlErrorException e)
        {
          TransactionChange(o, wasInTransaction, false);
          ErrorFrom(o, e);
          Done(o, TokDoneProc, DoneError | (last ? 0 : DoneMore), 0, 0);
        }
        wasInTransaction = session.InTransaction;
      }
    }

    static bool IsExecuteSql(string name)
    {
      string n = name.Replace("[", "").Replace("]", "");
      return n.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)
        || n.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase);
    }

    void TransactionManager(TdsBuffer o, byte[] data)
    {
      var r = new TdsReader(data);
      r.SkipAllHeaders();
      int request = r.U16();
      switch (request)
      {
        case TmBeginXact:
          r.U8(); // isolation level
          if (!r.AtEnd) r.BVarChar();
          session.BeginTransaction();
          BeginTransactionChange(o);
          break;
        case TmCommitXact:
        case TmRollbackXact:
          {
            if (!r.AtEnd) r.BVarChar(); // transaction name
            bool beginNew = !r.AtEnd && (r.U8() & 0x01) != 0;
            if (request == TmCommitXact) session.Commit(); else session.Rollback();
            EnvChange(o, request == TmCommitXact ? EnvCommitTran : EnvRollbackTran, null, transactionDescriptor);
            if (beginNew)
            {
              if (!r.AtEnd) r.U8();
              session.BeginTransaction();
              BeginTransactionChange(o);
            }
            break;
          }
        case TmSaveXact:
          {
            string name = r.AtEnd ? "" : r.BVarChar();
            session.ExecuteBatch("SAVE TRANSACTION [" + name.Replace("]", "]]") + "]", NoParams);
            break;
          }
        case TmGetDtcAddress:
          throw new SqlErrorException(8501, "MSDTC is not available on this server.");
        default:
          throw new SqlErrorException(3997, "A transaction manager request of type " + request + " is not supported.");
      }
      Done(o, TokDone, DoneFinal, 0, 0);
    }

    // ---- responses ----

    /// <summary>COLMETADATA, (TABNAME, COLINFO,) ROWs and a DONE for each result; DONEINPROC inside an RPC.</summary>
    void WriteResults(TdsBuffer o, List<StatementResult> results, bool inProc, bool browse)
    {
      byte doneToken = inProc ? TokDoneInProc : TokDone;
      for (int i = 0; i < results.Count; i++)
      {
        StatementResult result = results[i];
        int status = inProc || i < results.Count - 1 ? DoneMore : DoneFinal;
        long count = 0;
        int curCmd = 0;
        if (result.Columns != null && result.Columns.Count > 0)
        {
          ColMetadata(o, result.Columns);
          if (browse || result.Browse) BrowseInfo(o, result.Columns);
          int rows = 0;
          if (result.Rows != null)
          {
            foreach (object[] row in result.Rows)
            {
              o.U8(TokRow);
              for (int c = 0; c < result.Columns.Count; c++)
                TdsTypes.WriteValue(o, result.Columns[c], c < row.Length ? row[c] : null);
              rows++;
            }
          }
          curCmd = CmdSelect;
          status |= DoneCount;
          count = result.RowCount ?? rows;
        }
        else if (result.RowCount.HasValue)
        {
          curCmd = CmdDml;
          status |= DoneCount;
          count = result.RowCount.Value;
        }
        Done(o, doneToken, status, curCmd, count);
      }
      if (results.Count == 0 && !inProc) Done(o, TokDone, DoneFinal, 0, 0);
    }

    static void ColMetadata(TdsBuffer o, List<ResultColumn> columns)
    {
      o.U8(TokColMetadata);
      o.U16(columns.Count);
      foreach (ResultColumn c in columns)
      {
        o.I32(0);                                   // user type
        int flags = 0x0008;                         // updateable: unknown
        if (c.Nullable && !c.IsKey) flags |= 0x0001;  // a primary key column is never null
        if (c.IsIdentity) flags |= 0x0010;
        o.U16(flags);
        TdsTypes.WriteTypeInfo(o, c);
        o.BVarChar(c.Name);
      }
    }

    /// <summary>TABNAME and COLINFO (MS-TDS 2.2.7.21, 2.2.7.3): base tables, base columns and keys for browse mode.</summary>
    static void BrowseInfo(TdsBuffer o, List<ResultColumn> columns)
    {
      var tables = new List<string>();
      foreach (ResultColumn c in columns)
        if (!string.IsNullOrEmpty(c.BaseTable) && !tables.Contains(c.BaseTable)) tables.Add(c.BaseTable);

      var tab = new TdsBuffer();
      foreach (string table in tables)
      {
        string[] parts = table.Split('.');
        tab.U8(parts.Length);
        foreach (string part in parts) tab.UsVarChar(part.Trim('[', ']'));
      }
      o.LengthToken(TokTabName, tab);

      var info = new TdsBuffer();
      for (int i = 0; i < columns.Count; i++)
      {
        ResultColumn c = columns[i];
        bool expression = string.IsNullOrEmpty(c.BaseTable) || string.IsNullOrEmpty(c.BaseColumn);
        bool differentName = !expression && c.BaseColumn != c.Name;
        int status = (expression ? 0x04 : 0) | (c.IsKey && !expression ? 0x08 : 0) | (differentName ? 0x20 : 0);
        info.U8(i + 1);
        info.U8(expression ? 0 : tables.IndexOf(c.BaseTable) + 1);
        info.U8(status);
        if (differentName) info.BVarChar(c.BaseColumn);
      }
      o.LengthToken(TokColInfo, info);
    }

    /// <summary>
    /// Browse mode (CommandBehavior.KeyInfo): the client puts "SET NO_BROWSETABLE ON" in the very batch, or in
    /// sp_executesql's statement, and "SET NO_BROWSETABLE OFF" at the batch's end. A SET inside sp_executesql lasts
    /// only for that call, as in SQL Server, so this is followed here from the text rather than from Session.BrowseMode.
    /// </summary>
    static readonly Regex BrowseOn = new Regex(@"\bSET\s+NO_BROWSETABLE\s+ON\b", RegexOptions.IgnoreCase);
    /// <summary>
    /// These patterns match the text anywhere, also inside comments and string literals, whereas
    /// SQL Server applies only the SET statements that it parses and runs.
    /// </summary>
    static readonly Regex ScopedSet = new Regex(@"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\b", RegexOptions.IgnoreCase);

    /// <summary>Notes SET FMTONLY / SET NO_BROWSETABLE of a batch: they last for the connection.</summary>
    void FollowSets(string sql)
    {
      foreach (Match m in ScopedSet.Matches(sql))
      {
        bool on = m.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
        if (m.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase)) fmtOnly = on; else browseMode = on;
      }
    }

    /// <summary>
    /// A SET inside sp_executesql lasts only for that call, as in SQL Server (the client sends
    /// "SET FMTONLY ON" or "SET NO_BROWSETABLE ON" inside @stmt for SchemaOnly and KeyInfo): the session is given back
    /// the values the connection had.
    /// </summary>
    void RestoreSets(string statement)
    {
      bool fmt = false, browse = false;
      foreach (Match m in ScopedSet.Matches(statement))
      {
        if (m.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase)) fmt = true; else browse = true;
      }
      try
      {
        if (fmt) session.ExecuteBatch("SET FMTONLY " + (fmtOnly ? "ON" : "OFF"), NoParams);
        if (browse) session.ExecuteBatch("SET NO_BROWSETABLE " + (browseMode ? "ON" : "OFF"), NoParams);
      }
      catch (Exception e)
      {
        Console.Error.WriteLine("connection " + spid + ": restoring SET options: " + e.Message);
      }
    }

    /// <summary>
    /// SQL Server reports what the batch actually did; this stub calls a transaction's end a
    /// rollback whenever the text contains ROLLBACK anywhere, and a commit otherwise.
    /// </summary>
    static bool Rolledback(string sql) =>
      sql.IndexOf("ROLLBACK", StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>ENVCHANGE for a transaction begun or ended by the statements themselves (BEGIN TRAN, COMMIT, ROLLBACK).</summary>
    void TransactionChange(TdsBuffer o, bool wasInTransaction, bool rolledBack)
    {
      bool now = session.InTransaction;
      if (now == wasInTransaction) return;
      if (now) BeginTransactionChange(o);
      else EnvChange(o, rolledBack ? EnvRollbackTran : EnvCommitTran, null, transactionDescriptor);
    }

    void BeginTransactionChange(TdsBuffer o)
    {
      transactionDescriptor = BitConverter.GetBytes(++lastTransactionId);
      EnvChange(o, EnvBeginTran, transactionDescriptor, null);
    }

    static void Done(TdsBuffer o, byte token, int status, int curCmd, long count)
    {
      o.U8(token); o.U16(status); o.U16(curCmd); o.I64(count);
    }

    static void EnvChange(TdsBuffer o, byte type, string newValue, string oldValue)
    {
      var b = new TdsBuffer();
      b.U8(type); b.BVarChar(newValue); b.BVarChar(oldValue);
      o.LengthToken(TokEnvChange, b);
    }

    static void EnvChange(TdsBuffer o, byte type, byte[] newValue, byte[] oldValue)
    {
      var b = new TdsBuffer();
      b.U8(type); b.BVarByte(newValue); b.BVarByte(oldValue);
      o.LengthToken(TokEnvChange, b);
    }

    static void ErrorFrom(TdsBuffer o, Exception e)
    {
      // Unlike SQL Server, which gives each engine error its own number, any exception that is not
      // a SqlErrorException is sent as error 50000, state 1, severity 16, with the exception's
      // message.
      if (e is SqlErrorException se) Error(o, se.Number, 1, se.Class, se.Message);
      else Error(o, 50000, 1, 16, e.Message);
    }

    static void Error(TdsBuffer o, int number, byte state, byte severity, string message) =>
      Message(o, TokError, number, state, severity, message);

    static void Info(TdsBuffer o, int number, byte state, byte severity, string message) =>
      Message(o, TokInfo, number, state, severity, message);

    static void Message(TdsBuffer o, byte token, int number, byte state, byte severity, string message)
    {
      var b = new TdsBuffer();
      b.I32(number); b.U8(state); b.U8(severity);
      b.UsVarChar(message ?? ""); b.BVarChar(ServerName); b.BVarChar(""); b.I32(1);
      o.LengthToken(token, b);
    }
  }
}
