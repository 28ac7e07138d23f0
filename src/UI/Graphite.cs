// The namespace SYTAREX.UI.Graphite is imported by src/Data/EventArgs.cs; nothing from it is used there.
namespace SYTAREX.UI.Graphite
{
}
