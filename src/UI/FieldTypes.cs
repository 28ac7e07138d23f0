namespace SYTAREX.UI
{
  /// <summary>
  /// The kind of value a field holds, as filters and grids treat it (MetadataField.DataFieldType).
  /// </summary>
  public enum FieldTypes
  {
    String,
    Number,
    Currency,
    Date,
    DateAsNumber,
    Bool
  }
}
