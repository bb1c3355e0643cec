/*
 * Holds the host's seven task instances, one per operation, passed in through the constructor and
 * exposed as read-only properties. Every field is readonly, so the set of tasks cannot change
 * after construction. Each property returns the same instance on every call.
 */
namespace Ellavan.Spa.Sit.Host
{
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Sit.Task;
    using Ellavan.Spa.Sit.Host.Refresh;
    using Ellavan.Spa.Sit.Host.CleanSessions;
    using Ellavan.Spa.Sit.Host.CleanCaches;
    using Synchronize;
    using Stop;
    using CollectFailedItems;
    using Ellavan.Spa.Sit.Host.Collect;

    class Tasks
    {
        readonly ITask<Refresh.Arguments, Refresh.Report> refresh;
        readonly ITask<CleanSessions.Arguments, CleanSessions.Report> cleanSessions;
        /// <summary>
        /// The cache-cleaning task reports through EmptyReport rather than a report type of its
        /// own.
        /// </summary>
        readonly ITask<CleanCaches.Arguments, EmptyReport> cleanCaches;
        readonly ITask<Synchronize.Arguments, Synchronize.Report> synchronize;
        readonly ITask<Stop.Arguments, Stop.Report> stop;
        readonly ITask<CollectFailedItems.Arguments, CollectFailedItems.Report> collectFailedItems;
        readonly ITask<Collect.Arguments, Collect.Report> collect;

        /// <summary>
        /// Each argument goes through Throw.IfNullElseReturn together with its own parameter name,
        /// and the returned value is what gets stored.
        /// </summary>
        public Tasks(ITask<Refresh.Arguments, Refresh.Report> refresh,
            ITask<CleanSessions.Arguments, CleanSessions.Report> cleanDbSessions,
            ITask<CleanCaches.Arguments, EmptyReport> cleanCaches,
            ITask<Synchronize.Arguments, Synchronize.Report> synchronize,
            ITask<Stop.Arguments, Stop.Report> stop,
            ITask<CollectFailedItems.Arguments, CollectFailedItems.Report> collectFailedItems,
            ITask<Collect.Arguments, Collect.Report> collect)
        {
            this.refresh = Throw.IfNullElseReturn(refresh, nameof(refresh));
            // The parameter is named cleanDbSessions but is stored in cleanSessions and exposed as
            // CleanSessions. The name passed to the check is the parameter name, cleanDbSessions.
            this.cleanSessions = Throw.IfNullElseReturn(cleanDbSessions, nameof(cleanDbSessions));
            this.cleanCaches = Throw.IfNullElseReturn(cleanCaches, nameof(cleanCaches));
            this.synchronize = Throw.IfNullElseReturn(synchronize, nameof(synchronize));
            this.stop = Throw.IfNullElseReturn(stop, nameof(stop));
            this.collectFailedItems = Throw.IfNullElseReturn(collectFailedItems, nameof(collectFailedItems));
            this.collect = Throw.IfNullElseReturn(collect, nameof(collect));
        }

        public ITask<Refresh.Arguments, Refresh.Report> Refresh => refresh;

        public ITask<CleanSessions.Arguments, CleanSessions.Report> CleanSessions => cleanSessions;

        public ITask<CleanCaches.Arguments, EmptyReport> CleanCaches => cleanCaches;

        public ITask<Synchronize.Arguments, Synchronize.Report> Synchronize => synchronize;

        public ITask<Stop.Arguments, Stop.Report> Stop => stop;

        public ITask<CollectFailedItems.Arguments, CollectFailedItems.Report> CollectFailedItems => collectFailedItems;

        public ITask<Collect.Arguments, Collect.Report> Collect => collect;
    }
}
