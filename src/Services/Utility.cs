using System;

namespace SYTAREX.Services
{
  public static class Utility
  {
    /// <summary>
    /// Splits "Key=Value" at the first separator; both parts are trimmed. Without a separator the
    /// whole text is the key and the value is empty.
    /// </summary>
    public static void ParseKey(string Text, string Separator, out string Key, out string Value)
    {
      int intPos = (Text ?? "").IndexOf(Separator, StringComparison.Ordinal);
      if (intPos < 0)
      {
        Key = (Text ?? "").Trim();
        Value = "";
        return;
      }
      Key = Text.Substring(0, intPos).Trim();
      Value = Text.Substring(intPos + Separator.Length).Trim();
    }
  }
}
