// Ellavan.Spa.Common.* namespaces that files of this part import, whose types stand in 055 under
// Ellavan.Common.Sit.* (reached through src/GlobalUsings.cs). Declared empty so that the using lines
// resolve; no type is written for them.
namespace Ellavan.Spa.Common.ReflectionLogger
{
}

namespace Ellavan.Spa.Common.Provider
{
}

namespace Ellavan.Spa.Common.Converter
{
}

// Imported by files of this part, no type of them used, declared nowhere in the build.
namespace Ellavan.Spa.Common.Security.AccountPrivileges
{
}

namespace Ellavan.Spa.Common.Core.Configurations.NodesContainers.Enums
{
}

namespace Ellavan.O365.Spa.Core.Interfaces
{
}
