// The namespace SYTAREX.UI.Popups is imported by src/Data/frmActionRoleEditor.cs; nothing from it is used there.
namespace SYTAREX.UI.Popups
{
}
