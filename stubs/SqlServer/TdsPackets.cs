// Part of the stand-in for Microsoft SQL Server, which can't be had here: TDS packets (MS-TDS 2.2.3) and byte buffers.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
  /// <summary>A client message: the type and status of its first packet, and the payload of all its packets.</summary>
  sealed class TdsMessage
  {
    public byte Type, Status;
    public byte[] Data;
  }

  static class TdsPacket
  {
    public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
    public const byte StatusEom = 0x01, StatusIgnore = 0x02, StatusResetConnection = 0x08, StatusResetConnectionSkipTran = 0x10;
    const int HeaderSize = 8;

    /// <summary>Reads packets up to the one marked end of message; null when the client has closed the connection.</summary>
    public static TdsMessage Read(Stream s)
    {
      var header = new byte[HeaderSize];
      var body = new MemoryStream();
      TdsMessage message = null;
      while (true)
      {
        if (!ReadFully(s, header, HeaderSize, message == null)) return null;
        int length = (header[2] << 8) | header[3];
        if (length < HeaderSize) throw new InvalidDataException("TDS packet length " + length);
        if (message == null) message = new TdsMessage { Type = header[0], Status = header[1] };
        var payload = new byte[length - HeaderSize];
        ReadFully(s, payload, payload.Length, false);
        body.Write(payload, 0, payload.Length);
        if ((header[1] & StatusEom) != 0) break;
      }
      message.Data = body.ToArray();
      return message;
    }

    static bool ReadFully(Stream s, byte[] buffer, int count, bool eofAllowed)
    {
      int done = 0;
      while (done < count)
      {
        int n = s.Read(buffer, done, count - done);
        if (n <= 0)
        {
          if (done == 0 && eofAllowed) return false;
          throw new EndOfStreamException();
        }
        done += n;
      }
      return true;
    }

    /// <summary>Sends a message as packets of at most packetSize bytes, the last marked end of message.</summary>
    public static void Write(Stream s, byte type, byte[] data, int packetSize, ushort spid)
    {
      int chunk = packetSize - HeaderSize;
      int offset = 0;
      byte packetId = 1;
      var packet = new byte[packetSize];
      do
      {
        int n = Math.Min(chunk, data.Length - offset);
        bool last = offset + n >= data.Length;
        packet[0] = type;
        packet[1] = last ? StatusEom : (byte)0;
        packet[2] = (byte)((n + HeaderSize) >> 8);
        packet[3] = (byte)(n + HeaderSize);
        packet[4] = (byte)(spid >> 8);
        packet[5] = (byte)spid;
        packet[6] = packetId++;
        packet[7] = 0;
        Buffer.BlockCopy(data, offset, packet, HeaderSize, n);
        s.Write(packet, 0, n + HeaderSize);
        offset += n;
      } while (offset < data.Length);
      s.Flush();
    }
  }

  /// <summary>Builds a message in memory, little-endian as TDS wants it.</summary>
  sealed class TdsBuffer
  {
    readonly MemoryStream ms = new MemoryStream();
    public int Length => (int)ms.Length;
    public byte[] ToArray() => ms.ToArray();

    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) { ms.WriteByte((byte)v); ms.WriteByte((byte)(v >> 8)); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
    public void Bytes(byte[] b, int offset, int count) => ms.Write(b, offset, count);
    public void Unicode(string s) => Bytes(Encoding.Unicode.GetBytes(s));

    /// <summary>B_VARCHAR: a byte of characters, then UCS-2.</summary>
    public void BVarChar(string s)
    {
      s = s ?? "";
      if (s.Length > 255) s = s.Substring(0, 255);
      U8(s.Length); Unicode(s);
    }

    /// <summary>US_VARCHAR: two bytes of characters, then UCS-2.</summary>
    public void UsVarChar(string s)
    {
      s = s ?? "";
      if (s.Length > 32000) s = s.Substring(0, 32000);
      U16(s.Length); Unicode(s);
    }

    /// <summary>B_VARBYTE: a byte of length, then the bytes.</summary>
    public void BVarByte(byte[] b)
    {
      b = b ?? Array.Empty<byte>();
      U8(b.Length); Bytes(b);
    }

    /// <summary>A token whose body starts with a two-byte length (ENVCHANGE, ERROR, LOGINACK, TABNAME, COLINFO).</summary>
    public void LengthToken(byte token, TdsBuffer body)
    {
      U8(token); U16(body.Length); Bytes(body.ToArray());
    }
  }

  /// <summary>Reads a client message, little-endian.</summary>
  sealed class TdsReader
  {
    readonly byte[] b;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
    public int Length => b.Length;
    public bool AtEnd => Pos >= b.Length;
    public int Remaining => b.Length - Pos;

    void Need(int n) { if (n < 0 || Pos + n > b.Length) throw new InvalidDataException("TDS message too short"); }
    public byte U8() { Need(1); return b[Pos++]; }
    public byte Peek() { Need(1); return b[Pos]; }
    public ushort U16() { Need(2); int v = b[Pos] | (b[Pos + 1] << 8); Pos += 2; return (ushort)v; }
    public int I32() { Need(4); int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { Need(8); long v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
    public ulong U64() => (ulong)I64();
    public byte[] Bytes(int n) { Need(n); var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
    public string Unicode(int chars) { Need(chars * 2); string s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Unicode(U8());
    public string UsVarChar() => Unicode(U16());

    /// <summary>Skips ALL_HEADERS (MS-TDS 2.2.5.3), present in batches, RPCs and transaction manager requests since TDS 7.2.</summary>
    public void SkipAllHeaders()
    {
      if (Remaining < 4) return;
      int total = BitConverter.ToInt32(b, Pos);
      if (total >= 4 && total <= Remaining) Pos += total;
    }
  }
}
