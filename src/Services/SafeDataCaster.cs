using System;
using System.Globalization;

namespace SYTAREX.Services
{
  /// <summary>
  /// Converts database values (which may be null or DBNull) to plain .NET values without throwing.
  /// </summary>
  public static class SafeDataCaster
  {
    public static string ToString(object Value)
    {
      return ToString(Value, "");
    }

    public static string ToString(object Value, string Default)
    {
      if (Value == null || Value is DBNull) { return Default; }
      return Value.ToString();
    }

    /// <summary>
    /// A bool as it is, "true"/"false" in any case, or a number (non-zero is true); anything else
    /// gives Default.
    /// </summary>
    public static bool ToBool(object Value, bool Default)
    {
      if (Value == null || Value is DBNull) { return Default; }
      if (Value is bool) { return (bool)Value; }
      string strValue = Value.ToString().Trim();
      bool blnValue;
      if (bool.TryParse(strValue, out blnValue)) { return blnValue; }
      double dblValue;
      if (double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue)) { return dblValue != 0; }
      return Default;
    }

    /// <summary>
    /// A whole number, or its text; anything else gives 0.
    /// </summary>
    public static int ToInt(object Value)
    {
      if (Value is int) { return (int)Value; }
      int intValue;
      int.TryParse(ToString(Value, "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue);
      return intValue;
    }

    public static bool IsInt(Type DataType)
    {
      return DataType == typeof(short) || DataType == typeof(int) || DataType == typeof(long);
    }

    /// <summary>
    /// A date kept in a whole-number column, as yyyyMMdd (31 January 2024 is 20240131).
    /// </summary>
    public static int DateToValue(DateTime Date)
    {
      return Date.Year * 10000 + Date.Month * 100 + Date.Day;
    }

    public static DateTime DateFromValue(int Value)
    {
      return new DateTime(Value / 10000, Value / 100 % 100, Value % 100);
    }
  }
}
