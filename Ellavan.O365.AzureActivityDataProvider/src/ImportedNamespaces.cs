// Lost from the decompiled tree: files of this part import these namespaces, and no assembly in
// the build declares them. They are declared here with no type in them (as 102 and 161 do).
namespace Ellavan.AuditCore.Node
{
}

namespace Ellavan.Auditing.Logging
{
}

namespace Ellavan.CoreTransport.Common
{
}

namespace Ellavan.O365.AzureAd.SingleObjectReport
{
}

namespace Ellavan.O365.AzureAd.TeamsMatching
{
}
