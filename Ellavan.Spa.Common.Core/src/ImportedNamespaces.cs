// Lost from the decompiled tree: files of this part import these namespaces but use no type of
// them, and no assembly in the build declares them, so they are declared here and no type is
// written for them (as 161 does).
namespace Ellavan.AuditCore.Common
{
}

namespace Ellavan.AuditCore.Node
{
}

namespace Ellavan.AuditCore.Interfaces
{
}

namespace Ellavan.Spa.Common.Configurations.Intrfaces
{
}

namespace Ellavan.Spa.Common.Core.Configurations.Models
{
}
namespace Ellavan.Spa.Common.Saver
{
}
