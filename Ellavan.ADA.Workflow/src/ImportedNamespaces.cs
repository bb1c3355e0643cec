// Lost from the decompiled tree: files of this part import these namespaces, but no assembly in the
// build declares one, so they are declared here (an empty namespace resolves only inside the
// assembly that declares it) and no type is written for them.
namespace Ellavan.Auditing.Upgrade
{
}

namespace Ellavan.Auditing.Properties
{
}

namespace Ellavan.Auditing.Sql
{
}

namespace Ellavan.Auditing.Management
{
}

namespace Ellavan.Auditing.AalFilters.Parameters
{
}

namespace Ellavan.ADA.Properties
{
}

namespace Ellavan.ADA.PermTrack
{
}

namespace Ellavan.ADA.Collector.Graph
{
}

namespace Ellavan.ADA.Collector.ActiveDirectory
{
}

namespace Ellavan.ADA.Common.StringsProcessing
{
}

namespace Ellavan.ADA.Common.AalFilters.Parameters
{
}

namespace Ellavan.AuditCoreHelpers.SetAuditConfiguration
{
}

namespace Ellavan.AuditCoreHelpers.ConfigurationPersistence
{
}

namespace Ellavan.AuditCore.Node.IO
{
}

namespace NodeSrv
{
}
