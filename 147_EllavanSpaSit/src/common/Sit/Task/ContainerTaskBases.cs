// Written from their subclasses in this part (Container/CollectFailedItems, CollectItem,
// CollectUsageStatistics, Synchronize): the base tasks of these container jobs, lost from
// Ellavan.Spa.Common.Sit (143 holds their Arguments and Report beside where they stood, and shows
// their shape in Task/Container/Collect/Task.cs). They only tie each job's Arguments and Report to
// FullTask; the work is the subclass's TaskAction. They stand here, in the namespaces their
// subclasses name, because 143 is built before this part and nothing there uses them.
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
