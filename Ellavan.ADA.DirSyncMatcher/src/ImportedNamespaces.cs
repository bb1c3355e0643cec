// Lost from the decompiled tree: files of this part import these namespaces, but no assembly in the
// build declares one, so they are declared here (an empty namespace resolves only inside the
// assembly that declares it) and no type is written for them.
namespace Ellavan.ADA.Common.ADCollectorEvents
{
}

namespace Ellavan.ADA.Common.Repository.Dumps.AD.Summary
{
}

namespace Ellavan.ADA.Common.PocketDumps
{
}

namespace Ellavan.ADA.Common.IndependentServices.Services
{
}

namespace Ellavan.ADA.Common.Filter
{
}

namespace Ellavan.Auditing.Services.EventCollector
{
}
