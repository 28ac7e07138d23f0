using System;
using System.Data;

namespace SYTAREX.Services
{
  public static class ExpressionEvaluator
  {
    /// <summary>
    /// Works out the arithmetic of an equation whose fields are already replaced by their values,
    /// e.g. "3 * 2.5" gives "7.5", using the expression language of DataTable.Compute. An expression
    /// that can't be computed, such as " * 2.5" from an empty field, gives "" (no value).
    /// </summary>
    public static string EvaluateExpression(string Expression)
    {
      using (DataTable dt = new DataTable())
      {
        try { return Convert.ToString(dt.Compute(Expression, "")); }
        catch (InvalidExpressionException) { return ""; }
      }
    }
  }
}
