// Namespaces that files of this assembly import but that no line of the tree declares, and from
// which no type is used. Declared empty so that the using lines resolve; nothing is added to them.
namespace Ellavan.ADA.Common.ActiveDirectory.Member
{
}

namespace Ellavan.ADA.Common.Helpers
{
}

namespace Ellavan.ADA.Common.DN
{
}

namespace Ellavan.AuditCoreHelpers.XmlFile
{
}

namespace Ellavan.Auditing.DBReporting.Data
{
}

namespace Ellavan.AuditSystem.StateInTime.Data
{
}

namespace Ellavan.ADA.Services
{
}

namespace Ellavan.Auditing.Services.NetworkTools.ActiveDirectory
{
}

namespace Ellavan.ADA.ActiveDirectory.MembershipProvider
{
}

namespace Ellavan.ADA.Workflow.Common.Logging
{
}
