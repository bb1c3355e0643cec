// Lost from the decompiled tree: files of this part import these namespaces, and no assembly in
// the build declares them. They are declared here with no type in them (as 102 and 161 do).
namespace Ellavan.AuditCore.Common
{
}

namespace Ellavan.AuditCore.ConfigServer.Options
{
}

namespace Ellavan.AuditCore.Enums
{
}

namespace Ellavan.AuditCore.Extensions
{
}

namespace Ellavan.AuditCore.Node
{
}

namespace Ellavan.AuditCore.Node.Attributes
{
}

namespace Ellavan.AuditCore.Services.State.Azure
{
}

namespace Ellavan.Common.Services.ExtensionMethods
{
}
