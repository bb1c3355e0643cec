// Types that using-aliases of MailReportData and StartServiceTask name but that nothing in the
// tree uses; declared (empty) so that the aliases resolve. Their libraries are not in the tree.
namespace Ellavan.Common.Impersonation
{
    internal static class Impersonator { }
    internal static class ImpersonatorFactory { }
}

namespace Ellavan.UAVR.ServerLib.Helpers
{
    internal static class InstancesHelper { }
}

namespace Ellavan.UAVR.AuditArchive.Helper
{
    internal static class AuditArchiveAccessHelper { }
}

namespace Ellavan.Pelvevo.SessionInterfaces
{
    internal static class ComponentsFactory { }
}
