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
  }
}
