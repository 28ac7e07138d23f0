// Part of the stand-in for Microsoft SQL Server, which can't be had here: TDS data types (MS-TDS 2.2.5.4-2.2.5.5),
// written for result columns and read from RPC parameters.
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
  static class TdsTypes
  {
    // Type tokens (MS-TDS 2.2.5.4).
    const byte NULLTYPE = 0x1F, INT1 = 0x30, BIT = 0x32, INT2 = 0x34, INT4 = 0x38, DATETIM4 = 0x3A, FLT4 = 0x3B,
      MONEY = 0x3C, DATETIME = 0x3D, FLT8 = 0x3E, MONEY4 = 0x7A, INT8 = 0x7F,
      GUIDTYPE = 0x24, INTN = 0x26, DATEN = 0x28, TIMEN = 0x29, DATETIME2N = 0x2A, DATETIMEOFFSETN = 0x2B,
      BITN = 0x68, DECIMALN = 0x6A, NUMERICN = 0x6C, FLTN = 0x6D, MONEYN = 0x6E, DATETIMN = 0x6F,
      BIGVARBINARY = 0xA5, BIGVARCHAR = 0xA7, BIGBINARY = 0xAD, BIGCHAR = 0xAF, NVARCHAR = 0xE7, NCHAR = 0xEF,
      XML = 0xF1, TEXT = 0x23, IMAGE = 0x22, NTEXT = 0x63;

    /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 0x409, ignore case, kana and width; sort id 52.</summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    const ulong PlpNull = 0xFFFFFFFFFFFFFFFF;
    static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

    static bool IsMaxNVarChar(ResultColumn c) => c.MaxLength <= 0 || c.MaxLength > 4000;
    static bool IsMaxVarBinary(ResultColumn c) => c.MaxLength <= 0 || c.MaxLength > 8000;

    static byte Precision(ResultColumn c) => (byte)Math.Max(1, Math.Min(38, (int)c.Precision));
    /// <summary>
    /// SQL Server allows a scale up to the precision, at most 38; this stub caps the scale at 28,
    /// the most System.Decimal holds, so a decimal(38,30) column is described and sent with scale
    /// 28.
    /// </summary>
    static byte Scale(ResultColumn c) => (byte)Math.Min(Precision(c), Math.Min((byte)28, c.Scale));
    static int DecimalBytes(int precision) => precision <= 9 ? 4 : precision <= 19 ? 8 : precision <= 28 ? 12 : 16;

    // ---- result columns ----

    /// <summary>A column sent as not nullable (ColMetadata: a NOT NULL or key column).</summary>
    public static bool NotNull(ResultColumn c) => !c.Nullable || c.IsKey;

    /// <summary>
    /// SQL Server sends a NOT NULL int, bit, datetime or float column as a fixed-length type (MS-TDS 2.2.5.4.1),
    /// whose values carry no length byte; the client rejects the nullable types for such a column.
    /// </summary>
    static byte FixedType(ResultColumn c)
    {
      if (!NotNull(c)) return 0;
      switch (c.Type)
      {
        case ColumnType.Int: return 0x38;        // INT4
        case ColumnType.BigInt: return 0x7F;     // INT8
        case ColumnType.SmallInt: return 0x34;   // INT2
        case ColumnType.TinyInt: return 0x30;    // INT1
        case ColumnType.Bit: return 0x32;        // BIT
        case ColumnType.DateTime: return 0x3D;   // DATETIME
        case ColumnType.Float: return 0x3E;      // FLT8
        default: return 0;
      }
    }

    /// <summary>TYPE_INFO of a result column.</summary>
    public static void WriteTypeInfo(TdsBuffer o, ResultColumn c)
    {
      byte fixedType = FixedType(c);
      if (fixedType != 0) { o.U8(fixedType); return; }
      switch (c.Type)
      {
        case ColumnType.NVarChar:
          // SQL Server sends each column's own collation; this stub sends
          // SQL_Latin1_General_CP1_CI_AS for every nvarchar column.
          o.U8(NVARCHAR); o.U16(IsMaxNVarChar(c) ? 0xFFFF : c.MaxLength * 2); o.Bytes(Collation); break;
        case ColumnType.Int: o.U8(INTN); o.U8(4); break;
        case ColumnType.BigInt: o.U8(INTN); o.U8(8); break;
        case ColumnType.SmallInt: o.U8(INTN); o.U8(2); break;
        case ColumnType.TinyInt: o.U8(INTN); o.U8(1); break;
        case ColumnType.Bit: o.U8(BITN); o.U8(1); break;
        case ColumnType.DateTime: o.U8(DATETIMN); o.U8(8); break;
        case ColumnType.Float: o.U8(FLTN); o.U8(8); break;
        case ColumnType.Decimal:
          o.U8(DECIMALN); o.U8(1 + DecimalBytes(Precision(c))); o.U8(Precision(c)); o.U8(Scale(c)); break;
        case ColumnType.VarBinary:
          o.U8(BIGVARBINARY); o.U16(IsMaxVarBinary(c) ? 0xFFFF : c.MaxLength); break;
        case ColumnType.UniqueIdentifier: o.U8(GUIDTYPE); o.U8(16); break;
        default: throw new NotSupportedException("column type " + c.Type);
      }
    }

    /// <summary>One value of a ROW token, converted to the column's type.</summary>
    public static void WriteValue(TdsBuffer o, ResultColumn c, object v)
    {
      bool isNull = v == null || v is DBNull;
      var inv = CultureInfo.InvariantCulture;
      if (FixedType(c) != 0)
      {
        // The value without its length byte: write it as the nullable type would, then drop that byte.
        var value = new TdsBuffer();
        // A null in a column sent as NOT NULL, which includes a nullable key column, is written as
        // 0, or 1900-01-01 for datetime, since the fixed types have no null; SQL Server never puts
        // a null in such a column.
        WriteValue(value, new ResultColumn { Type = c.Type, Nullable = true }, !isNull ? v : c.Type == ColumnType.DateTime ? (object)new DateTime(1900, 1, 1) : 0);
        byte[] bytes = value.ToArray();
        o.Bytes(bytes, 1, bytes.Length - 1);
        return;
      }
      switch (c.Type)
      {
        case ColumnType.NVarChar:
          {
            byte[] data = isNull ? null : Encoding.Unicode.GetBytes(ToText(v));
            if (IsMaxNVarChar(c)) WritePlp(o, data); else WriteUShortLen(o, data);
            break;
          }
        case ColumnType.VarBinary:
          {
            byte[] data = isNull ? null : ToBytes(v);
            if (IsMaxVarBinary(c)) WritePlp(o, data); else WriteUShortLen(o, data);
            break;
          }
        case ColumnType.Int:
          if (isNull) o.U8(0); else { o.U8(4); o.I32(Convert.ToInt32(Number(v), inv)); }
          break;
        case ColumnType.BigInt:
          if (isNull) o.U8(0); else { o.U8(8); o.I64(Convert.ToInt64(Number(v), inv)); }
          break;
        case ColumnType.SmallInt:
          if (isNull) o.U8(0); else { o.U8(2); o.U16(Convert.ToInt16(Number(v), inv)); }
          break;
        case ColumnType.TinyInt:
          if (isNull) o.U8(0); else { o.U8(1); o.U8(Convert.ToByte(Number(v), inv)); }
          break;
        case ColumnType.Bit:
          if (isNull) o.U8(0); else { o.U8(1); o.U8(ToBool(v) ? 1 : 0); }
          break;
        case ColumnType.Float:
          if (isNull) o.U8(0); else { o.U8(8); o.I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(Number(v), inv))); }
          break;
        case ColumnType.DateTime:
          if (isNull) o.U8(0); else { o.U8(8); WriteDateTime(o, ToDateTime(v)); }
          break;
        case ColumnType.Decimal:
          if (isNull) o.U8(0); else WriteDecimal(o, Convert.ToDecimal(Number(v), inv), Precision(c), Scale(c));
          break;
        case ColumnType.UniqueIdentifier:
          if (isNull) o.U8(0); else { o.U8(16); o.Bytes(ToGuid(v).ToByteArray()); }
          break;
        default: throw new NotSupportedException("column type " + c.Type);
      }
    }

    static void WriteUShortLen(TdsBuffer o, byte[] data)
    {
      if (data == null) { o.U16(0xFFFF); return; }
      if (data.Length > 0xFFFE) throw new InvalidDataException("value longer than its column");
      o.U16(data.Length); o.Bytes(data);
    }

    /// <summary>PLP (MS-TDS 2.2.5.2.3): total length, chunks, a zero-length terminator.</summary>
    static void WritePlp(TdsBuffer o, byte[] data)
    {
      if (data == null) { o.I64(unchecked((long)PlpNull)); return; }
      o.I64(data.Length);
      const int chunk = 0x10000;
      for (int i = 0; i < data.Length; i += chunk)
      {
        int n = Math.Min(chunk, data.Length - i);
        o.I32(n); o.Bytes(data, i, n);
      }
      o.I32(0);
    }

    static void WriteDateTime(TdsBuffer o, DateTime dt)
    {
      int days = (int)Math.Floor((dt.Date - Base1900).TotalDays);
      long ticks300 = (dt.TimeOfDay.Ticks * 3 + 50000) / 100000;
      if (ticks300 >= 300L * 86400) { ticks300 = 0; days++; }
      o.I32(days); o.I32((int)ticks300);
    }

    static void WriteDecimal(TdsBuffer o, decimal d, int precision, int scale)
    {
      d = Math.Round(d, scale, MidpointRounding.AwayFromZero);
      int[] bits = decimal.GetBits(d);
      bool negative = bits[3] < 0;
      int s = (bits[3] >> 16) & 0xFF;
      var m = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
      if (s < scale) m *= BigInteger.Pow(10, scale - s);
      byte[] mag = m.ToByteArray(isUnsigned: true, isBigEndian: false);
      int size = DecimalBytes(precision);
      if (mag.Length > size) size = 16;
      o.U8(1 + size);
      o.U8(negative && !m.IsZero ? 0 : 1);
      var padded = new byte[size];
      Buffer.BlockCopy(mag, 0, padded, 0, Math.Min(mag.Length, size));
      o.Bytes(padded);
    }

    static object Number(object v)
    {
      if (v is bool b) return b ? 1 : 0;
      if (v is string s) return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
      return v;
    }

    static string ToText(object v)
    {
      switch (v)
      {
        case string s: return s;
        case DateTime dt: return dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        case byte[] b: return Encoding.UTF8.GetString(b);
        case bool b2: return b2 ? "1" : "0";
        default: return Convert.ToString(v, CultureInfo.InvariantCulture);
      }
    }

    static byte[] ToBytes(object v)
    {
      switch (v)
      {
        case byte[] b: return b;
        case Guid g: return g.ToByteArray();
        case string s: return Encoding.UTF8.GetBytes(s);
        default: throw new InvalidCastException("cannot send " + v.GetType().Name + " as varbinary");
      }
    }

    static bool ToBool(object v)
    {
      switch (v)
      {
        case bool b: return b;
        case string s:
          if (bool.TryParse(s, out bool r)) return r;
          return decimal.Parse(s, CultureInfo.InvariantCulture) != 0;
        default: return Convert.ToDecimal(v, CultureInfo.InvariantCulture) != 0;
      }
    }

    static DateTime ToDateTime(object v)
    {
      switch (v)
      {
        case DateTime dt: return dt;
        case DateTimeOffset dto: return dto.DateTime;
        case string s: return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        default: return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
      }
    }

    static Guid ToGuid(object v)
    {
      switch (v)
      {
        case Guid g: return g;
        case string s: return Guid.Parse(s);
        case byte[] b: return new Guid(b);
        default: throw new InvalidCastException("cannot send " + v.GetType().Name + " as uniqueidentifier");
      }
    }

    // ---- RPC parameters ----

    /// <summary>TYPE_INFO as read from an RPC parameter.</summary>
    sealed class ParamType
    {
      public byte Token;
      public int MaxLength;     // for length-prefixed types
      public byte Precision, Scale;
      public bool Plp;
    }

    /// <summary>Reads one parameter's TYPE_INFO and value (MS-TDS 2.2.6.6, ParameterData).</summary>
    public static object ReadParamValue(TdsReader r)
    {
      return ReadValue(r, ReadTypeInfo(r));
    }

    static ParamType ReadTypeInfo(TdsReader r)
    {
      var t = new ParamType { Token = r.U8() };
      switch (t.Token)
      {
        case NULLTYPE: case INT1: case BIT: case INT2: case INT4: case INT8: case FLT4: case FLT8:
        case DATETIME: case DATETIM4: case MONEY: case MONEY4:
          break;
        case INTN: case BITN: case FLTN: case DATETIMN: case MONEYN: case GUIDTYPE:
          t.MaxLength = r.U8(); break;
        case DECIMALN: case NUMERICN:
          t.MaxLength = r.U8(); t.Precision = r.U8(); t.Scale = r.U8(); break;
        case DATEN:
          break;
        case TIMEN: case DATETIME2N: case DATETIMEOFFSETN:
          t.Scale = r.U8(); break;
        case BIGVARBINARY: case BIGBINARY:
          t.MaxLength = r.U16(); t.Plp = t.MaxLength == 0xFFFF; break;
        case BIGVARCHAR: case BIGCHAR: case NVARCHAR: case NCHAR:
          t.MaxLength = r.U16(); t.Plp = t.MaxLength == 0xFFFF; r.Bytes(5); break;
        case TEXT: case NTEXT:
          t.MaxLength = r.I32(); r.Bytes(5); break;
        case IMAGE:
          t.MaxLength = r.I32(); break;
        case XML:
          if (r.U8() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); }
          t.Plp = true; break;
        default:
          // SQL Server also accepts parameters of other types, such as table-valued parameters and
          // sql_variant; this stub throws NotSupportedException for them, which Request turns into
          // error 50000 for the whole RPC message.
          throw new NotSupportedException(string.Format("parameter type 0x{0:X2} is not supported", t.Token));
      }
      return t;
    }

    static object ReadValue(TdsReader r, ParamType t)
    {
      switch (t.Token)
      {
        case NULLTYPE: return DBNull.Value;
        case INT1: return r.U8();
        case BIT: return r.U8() != 0;
        case INT2: return (short)r.U16();
        case INT4: return r.I32();
        case INT8: return r.I64();
        case FLT4: return (double)BitConverter.Int32BitsToSingle(r.I32());
        case FLT8: return BitConverter.Int64BitsToDouble(r.I64());
        case DATETIME: return ReadDateTime(r, 8);
        case DATETIM4: return ReadDateTime(r, 4);
        case MONEY: return ReadMoney(r, 8);
        case MONEY4: return ReadMoney(r, 4);
      }

      if (t.Plp) return ReadPlpValue(r, t);

      int length;
      switch (t.Token)
      {
        case BIGVARBINARY: case BIGBINARY: case BIGVARCHAR: case BIGCHAR: case NVARCHAR: case NCHAR:
          length = r.U16();
          if (length == 0xFFFF) return DBNull.Value;
          return Decode(t.Token, r.Bytes(length));
        case TEXT: case NTEXT: case IMAGE:
          length = r.I32();
          if (length < 0) return DBNull.Value;
          return Decode(t.Token, r.Bytes(length));
      }

      length = r.U8();
      if (length == 0) return DBNull.Value;
      switch (t.Token)
      {
        case INTN:
          switch (length)
          {
            case 1: return r.U8();
            case 2: return (short)r.U16();
            case 4: return r.I32();
            case 8: return r.I64();
          }
          break;
        case BITN: return r.Bytes(length)[0] != 0;
        case FLTN:
          if (length == 4) return (double)BitConverter.Int32BitsToSingle(r.I32());
          if (length == 8) return BitConverter.Int64BitsToDouble(r.I64());
          break;
        case DATETIMN:
          if (length == 4 || length == 8) return ReadDateTime(r, length);
          break;
        case MONEYN:
          if (length == 4 || length == 8) return ReadMoney(r, length);
          break;
        case GUIDTYPE:
          if (length == 16) return new Guid(r.Bytes(16));
          break;
        case DECIMALN: case NUMERICN:
          return ReadDecimal(r.Bytes(length), t.Scale);
        case DATEN:
          if (length == 3) return new DateTime(ReadUInt24(r) * TimeSpan.TicksPerDay);
          break;
        case TIMEN:
          return new TimeSpan(ReadTimeTicks(r, length, t.Scale));
        case DATETIME2N:
          {
            long time = ReadTimeTicks(r, length - 3, t.Scale);
            return new DateTime(ReadUInt24(r) * TimeSpan.TicksPerDay + time);
          }
        case DATETIMEOFFSETN:
          {
            long time = ReadTimeTicks(r, length - 5, t.Scale);
            long utc = ReadUInt24(r) * TimeSpan.TicksPerDay + time;
            short offset = (short)r.U16();
            // SQL Server keeps the offset of a datetimeoffset parameter; this stub returns only
            // the clock time at that offset as a DateTime and drops the offset itself.
            return new DateTimeOffset(utc, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(offset)).DateTime;
          }
      }
      throw new InvalidDataException(string.Format("parameter type 0x{0:X2} with length {1}", t.Token, length));
    }

    static object ReadPlpValue(TdsReader r, ParamType t)
    {
      ulong total = r.U64();
      if (total == PlpNull) return DBNull.Value;
      var ms = new MemoryStream();
      while (true)
      {
        int n = r.I32();
        if (n == 0) break;
        ms.Write(r.Bytes(n), 0, n);
      }
      return Decode(t.Token, ms.ToArray());
    }

    static object Decode(byte token, byte[] data)
    {
      switch (token)
      {
        case NVARCHAR: case NCHAR: case NTEXT: case XML: return Encoding.Unicode.GetString(data);
        // SQL Server reads varchar, char and text values in the code page of the collation sent
        // with the parameter; this stub skips that collation and decodes the bytes as Latin-1,
        // which differs from code page 1252 for bytes 0x80 to 0x9F.
        case BIGVARCHAR: case BIGCHAR: case TEXT: return Encoding.Latin1.GetString(data);
        default: return data;
      }
    }

    static DateTime ReadDateTime(TdsReader r, int length)
    {
      if (length == 4)
      {
        int days4 = r.U16(), minutes = r.U16();
        return Base1900.AddDays(days4).AddMinutes(minutes);
      }
      int days = r.I32();
      uint ticks300 = r.U32();
      long ms = (long)(ticks300 / 0.3 + 0.5);
      return Base1900.AddDays(days).AddTicks(ms * TimeSpan.TicksPerMillisecond);
    }

    static decimal ReadMoney(TdsReader r, int length)
    {
      long v;
      if (length == 4) v = r.I32();
      else { long hi = r.I32(); uint lo = r.U32(); v = (hi << 32) | lo; }
      return v / 10000m;
    }

    static long ReadUInt24(TdsReader r)
    {
      var b = r.Bytes(3);
      return b[0] | (b[1] << 8) | (b[2] << 16);
    }

    static long ReadTimeTicks(TdsReader r, int length, int scale)
    {
      var b = r.Bytes(length);
      long v = 0;
      for (int i = length - 1; i >= 0; i--) v = (v << 8) | b[i];
      for (int i = scale; i < 7; i++) v *= 10;
      return v;
    }

    static object ReadDecimal(byte[] b, int scale)
    {
      bool negative = b[0] == 0;
      var mag = new byte[b.Length - 1];
      Buffer.BlockCopy(b, 1, mag, 0, mag.Length);
      var m = new BigInteger(mag, isUnsigned: true, isBigEndian: false);
      if (scale <= 28 && m.GetByteCount(true) <= 12)
      {
        var bytes = new byte[12];
        var mb = m.ToByteArray(isUnsigned: true, isBigEndian: false);
        Buffer.BlockCopy(mb, 0, bytes, 0, mb.Length);
        return new decimal(BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), negative, (byte)scale);
      }
      // SQL Server keeps all 38 digits of a decimal or numeric parameter; a value that does not
      // fit System.Decimal (more than 12 magnitude bytes or a scale above 28) is parsed here as
      // text and, if decimal still fails, returned as a double, which keeps only about 15 to 17
      // significant digits.
      string digits = m.ToString(CultureInfo.InvariantCulture).PadLeft(scale + 1, '0');
      string text = (negative ? "-" : "") + digits.Substring(0, digits.Length - scale) + (scale > 0 ? "." + digits.Substring(digits.Length - scale) : "");
      if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) return d;
      return double.Parse(text, CultureInfo.InvariantCulture);
    }
  }
}
