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

    /// <summary>
    /// A number, or its invariant text; anything else gives 0.
    /// </summary>
    public static float ToFloat(object Value)
    {
      if (Value == null || Value is DBNull) { return 0; }
      if (Value is IConvertible && !(Value is string)) { return Convert.ToSingle(Value, CultureInfo.InvariantCulture); }
      float fltValue;
      float.TryParse(Value.ToString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out fltValue);
      return fltValue;
    }

    /// <summary>
    /// A DateTime as it is, or its text; anything else gives DateTime.MinValue.
    /// </summary>
    public static DateTime ToDateTime(object Value)
    {
      if (Value is DateTime) { return (DateTime)Value; }
      DateTime dtmValue;
      DateTime.TryParse(ToString(Value, "").Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dtmValue);
      return dtmValue;
    }

    /// <summary>
    /// A colour kept as its ARGB whole number (REFResourceAllocation.Color); anything else gives Color.Empty.
    /// </summary>
    public static System.Drawing.Color ToColor(object Value)
    {
      if (Value == null || Value is DBNull) { return System.Drawing.Color.Empty; }
      return System.Drawing.Color.FromArgb(ToInt(Value));
    }

    /// <summary>
    /// The row's value of the column, or null when the row's table has no such column.
    /// </summary>
    public static object GetColumnValue(System.Data.DataRow Row, string ColumnName)
    {
      return Row.Table.Columns.Contains(ColumnName) ? Row[ColumnName] : null;
    }

    public static object GetColumnValue(System.Data.DataRowView Row, string ColumnName)
    {
      return GetColumnValue(Row.Row, ColumnName);
    }
  }
}
