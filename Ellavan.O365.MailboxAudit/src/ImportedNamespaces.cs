// Lost from the decompiled tree: files of this part import these namespaces, and no assembly in
// the build declares them. They are declared here with no type in them (as 102, 106 and 161 do).
namespace Ellavan.AuditCore.Common
{
}

namespace Ellavan.AuditCore.Options
{
}

namespace Ellavan.AuditCoreHelpers.Constants
{
}

namespace Ellavan.Auditing.Services.Arbiters
{
}

namespace Ellavan.Common.Exceptions
{
}

namespace Ellavan.O365.MailboxAudit.Resources.ExchangeOnline
{
}

namespace Ellavan.O365.MailboxAudit.SecurityDescriptor.Exceptions
{
}
