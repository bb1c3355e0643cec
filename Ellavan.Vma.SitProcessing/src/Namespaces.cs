// Namespaces that files of this assembly import but that no line of the tree declares, and from
// which no type is used. Declared empty so that the using lines resolve; nothing is added to them.
namespace Ellavan.AuditCore.ConfigServer.SqlData
{
}

namespace Ellavan.Common.SitLib.Upload.Search
{
}

namespace Ellavan.Vma.AuditCore.Helpers
{
}

namespace Ellavan.VMA.Common.SitLib.Management
{
}
