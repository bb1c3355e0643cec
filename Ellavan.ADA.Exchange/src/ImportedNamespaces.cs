// Lost from the decompiled tree: files of this part import these namespaces, but no assembly in the
// build declares one, so they are declared here (an empty namespace resolves only inside the
// assembly that declares it) and no type is written for them.
namespace Ellavan.AuditCore.Node
{
}

namespace Ellavan.ADA.Common.ScopeAndTarget
{
}

namespace Ellavan.ADA.Common.Activity
{
}

namespace Ellavan.AuditCore.Settings
{
}

namespace Ellavan.ADA.Common.Services
{
}

namespace Ellavan.AuditCoreHelpers.ScopeNodePropertiesHelper
{
}

namespace Ellavan.ADA.Workflow.Providers
{
}

namespace Ellavan.ADA.Common.ProductConfiguration
{
}

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel.LicenseModel
{
}

namespace Ellavan.ADA.Common.HTML
{
}

namespace Ellavan.ADA.Exchange.Data.ADCollection
{
}

namespace Ellavan.ADA.Common.ConfigurationDataModel
{
}

namespace Ellavan.ADA.Common.ChangeProviders
{
}

namespace Ellavan.ADA.Common.ActivitySummaryContainer
{
}

namespace Ellavan.ADA.Exchange.Activity
{
}

namespace Ellavan.ADA.Common.ADEvents
{
}

