// Namespaces that files of this assembly import but that no line of the tree declares, and from
// which no type is used. Declared empty so that the using lines resolve; nothing is added to them.
namespace Ellavan.AuditCore.Common
{
}

namespace Ellavan.AuditCore.Configuration
{
}

namespace Ellavan.AuditCore.ConfigurationManager
{
}

namespace Ellavan.CommonAPI.Common.Extensions
{
}

namespace Ellavan.DataClassification.CoreConfiguration
{
}

namespace Ellavan.DataClassification.Database.SearchResultsDataSets
{
}

namespace Ellavan.DataClassification.Model
{
}

namespace Ellavan.DataClassification.Model.ConfigModel
{
}

namespace Ellavan.DataClassification.Resources
{
}

namespace Ellavan.DataClassification.Settings
{
}

namespace Ellavan.DataDiscovery.Utils
{
}

namespace Ellavan.Utilities
{
}
