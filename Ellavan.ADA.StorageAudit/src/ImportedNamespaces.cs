// Lost from the decompiled tree: StateInTimeManager imports these namespaces of the product's AD
// assemblies (database schema, models), which no assembly in the build declares; they are
// declared here, empty, so the imports resolve (an empty namespace resolves only inside this
// assembly).
namespace Ellavan.ADA.DBSchema
{
}

namespace Ellavan.ADA.ActiveDirectory.Models
{
}
