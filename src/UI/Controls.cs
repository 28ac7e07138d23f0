// The namespace SYTAREX.UI.Controls is imported by src/Data/DataBinderColumn.cs, IDataBinderNestedColumns.cs and IDataBinderRelatedRecords.cs; nothing from it is used there.
namespace SYTAREX.UI.Controls
{
}
