// Lost from the decompiled tree: files of this part import these namespaces but use no type of
// them, and no assembly in the build declares them, so they are declared here and no type is
// written for them (as 161 and 141 do).
namespace Ellavan.AuditCore.Node
{
}

namespace Ellavan.Common.Utils
{
}

namespace Ellavan.Common.DcLib.Core.Pages
{
}
