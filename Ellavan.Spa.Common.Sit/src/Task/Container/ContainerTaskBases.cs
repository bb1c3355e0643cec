// Written from their subclasses in 126 (Container/CollectFailedItems, CollectItem,
// CollectUsageStatistics, Synchronize), which name them in these namespaces: the base tasks of these
// container jobs, lost from this assembly (their Arguments and Report stand beside them; their
// shape follows Task/Container/Collect/Task.cs). They only tie each job's Arguments and Report to
// FullTask; the work is the subclass's TaskAction. (147 holds its own copy, see its
// common/Sit/Task/ContainerTaskBases.cs.)
namespace Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems
{
    internal abstract class Task : FullTask<Arguments, Report>
    {
    }
}

namespace Ellavan.Spa.Common.Sit.Task.Container.CollectItem
{
    internal abstract class Task : FullTask<Arguments, Report>
    {
    }
}

namespace Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics
{
    internal abstract class Task : FullTask<Arguments, Report>
    {
    }
}

namespace Ellavan.Spa.Common.Sit.Task.Container.Synchronize
{
    internal abstract class Task : FullTask<Arguments, Report>
    {
    }
}
