using System;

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
  }
}
