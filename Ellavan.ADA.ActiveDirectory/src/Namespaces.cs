// Namespaces that files of this assembly import but that no line of the tree declares, and from
// which no type is used. Declared empty so that the using lines resolve; nothing is added to them.
namespace Ellavan.ADA.Common.ActiveDirectoryModules
{
}

namespace Ellavan.ADA.Common.Changes
{
}

namespace Ellavan.ADA.Common.Settings.Compatibility
{
}

namespace Ellavan.ADA.AuditDataModel.Event.Object
{
}

namespace Ellavan.ADA.AuditDataModel.Reporting
{
}

namespace Ellavan.ADA.Common.Repository.Reporting
{
}

namespace Ellavan.Auditing.Workflow.ConfigurationLoading
{
}
