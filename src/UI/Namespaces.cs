// Namespaces that files of src/DataUI import and from which nothing is used there.
namespace SYTAREX.Data.Controls
{
}

namespace SYTAREX.Data.DAL
{
}

namespace SYTAREX.UI.Core
{
}

namespace SYTAREX.UI.Data
{
}

namespace SYTAREX.UI.Icons
{
}

namespace SYTAREX.UI.Messages
{
}

namespace SYTAREX.UI.TaskPanel
{
}
