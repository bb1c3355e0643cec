/*
 * Builds every container and background task object once and hands the same instances out through
 * read-only properties, so that one object can serve both BackgroundTaskManager.ITasks and
 * ContainerTaskManager.ITasks. Several tasks come from this product's own namespaces (Synchronize,
 * Collect, CollectItem, CollectFailedItems, ClearAic and others), while the rest come from the
 * shared CommonTasks namespace. Even the product-specific tasks are typed by the common Arguments
 * and Report classes, so the task managers can drive both kinds the same way. Each field pairs one
 * task with its argument and report types, and no state is shared between tasks here.
 */
namespace Ellavan.O365.Spa.Sit.Container
{
    using Ellavan.Spa.Common.Sit.Task;
    using Ellavan.Spa.Common.Sit.Task.Container;
    using Ellavan.Spa.Common.Sit.Task.EventBroker;

    using Ellavan.O365.Spa.Sit.Container.Collect;
    using Ellavan.O365.Spa.Sit.Container.CollectItem;
    using Ellavan.O365.Spa.Sit.Container.CollectFailedItems;
    using Ellavan.O365.Spa.Sit.Container.Synchronize;
    using System.Security.Cryptography;
    using Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics;
    using Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession;
    using Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession;
    using Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore;
    using Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage;
    using Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase;
    using Ellavan.O365.Spa.Sit.Container.CollectAic;
    using Ellavan.O365.Spa.Sit.Container.UploadToAic;
    using Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession;
    using Ellavan.O365.Spa.Sit.Container.RemoveFromAicSession;
    using Ellavan.O365.Spa.Sit.Container.ClearAic;
    using Ellavan.O365.Spa.Sit.Container.ClearCaches;
    using Ellavan.O365.Spa.Sit.Container.ClearSessions;
    using Ellavan.O365.Spa.Sit.Container.CreateTeamsReport;
    using Ellavan.O365.Spa.Sit.Container.CollectIxdevoData;

    using CommonTasks = Ellavan.Spa.Common.Sit.Task.Container;


    /// <summary>
    /// Implementing both manager interfaces on one class means both managers see the same task
    /// instances, not separate copies per manager.
    /// </summary>
    internal class Tasks : BackgroundTaskManager.ITasks, ContainerTaskManager.ITasks
    {
        /// <summary>
        /// Each field is readonly and set only in the constructor, so the task a property returns
        /// is fixed for the life of this object.
        /// </summary>
        private readonly ITask<CommonTasks.Synchronize.Arguments, CommonTasks.Synchronize.Report> synchronizeTask;
        private readonly ITask<CommonTasks.Collect.Arguments, CommonTasks.Collect.Report> startCollectTask;
        private readonly ITask<CollectAic.Arguments, CollectAic.Report> startCollectAicTask;
        private readonly ITask<CommonTasks.CollectItem.Arguments, CommonTasks.CollectItem.Report> startCollectItemTask;
        private readonly ITask<CommonTasks.CollectFailedItems.Arguments, CommonTasks.CollectFailedItems.Report> startCollectFailedItemsTask;
        private readonly ITask<CommonTasks.CollectUsageStatistics.Arguments, CommonTasks.CollectUsageStatistics.Report> collectUsageStatisticsTask;
        private readonly ITask<CommonTasks.UploadToZeroSession.Arguments, CommonTasks.UploadToZeroSession.Report> uploadToZeroSessionTask;
        private readonly ITask<UploadToAic.Arguments, UploadToAic.Report> uploadToAicTask;
        private readonly ITask<CommonTasks.RemoveFromZeroSession.Arguments, CommonTasks.RemoveFromZeroSession.Report> clearZeroSessionTask;
        private readonly ITask<CommonTasks.UploadZeroSessionToDatabase.Arguments, CommonTasks.UploadZeroSessionToDatabase.Report> uploadZeroSessionToDatabaseTask;
        private readonly ITask<CommonTasks.CreateHistoricalSession.Arguments, CommonTasks.CreateHistoricalSession.Report> copyToHistoricalSessionTask;
        private readonly ITask<CommonTasks.UploadToRemoteStorage.Arguments, CommonTasks.UploadToRemoteStorage.Report> uploadHistoricalSessionTask;
        private readonly ITask<CommonTasks.ClearRemoteStorage.Arguments, CommonTasks.ClearRemoteStorage.Report> deleteHistoricalSessionTask;
        /// <summary>
        /// These tasks produce no data for the caller and report through EmptyReport instead of a
        /// task-specific report type.
        /// </summary>
        private readonly ITask<CommonTasks.UploadMetricsToAuditCore.Arguments, EmptyReport> uploadMetricsTask;
        private readonly ITask<RemoveFromAicSession.Arguments, EmptyReport> removeFromAicSessionTask;
        private readonly ITask<ClearAic.Arguments, EmptyReport> clearAicTask;
        private readonly ITask<ClearCaches.Arguments, EmptyReport> clearCachesTask;
        private readonly ITask<ClearSessions.Arguments, EmptyReport> clearSessionsTask;
        private readonly ITask<CreateTeamsReport.Arguments, EmptyReport> createTeamsReportTask;
        private readonly ITask<CollectIxdevoData.Arguments, EmptyReport> collectIxdevoDataTask;
        /// <summary>
        /// The constructor creates all twenty tasks eagerly with parameterless constructors, so
        /// nothing here takes outside dependencies. The order of assignment does not match the
        /// field order and carries no meaning.
        /// </summary>
        public Tasks()
        {
            // Synchronize here resolves to this product's
            // Ellavan.O365.Spa.Sit.Container.Synchronize namespace, yet the field is typed with
            // CommonTasks.Synchronize arguments and report, so the local task must accept the
            // common contract.
            this.synchronizeTask = new Synchronize.Task();
            this.startCollectTask = new Collect.Task();
            // The Container prefix selects this product's CollectAic namespace explicitly, and
            // that namespace also supplies the field's own Arguments and Report types.
            this.startCollectAicTask = new Container.CollectAic.Task();
            this.startCollectItemTask = new CollectItem.Task();
            this.startCollectFailedItemsTask = new CollectFailedItems.Task();
            // From here the zero-session, historical-session and remote-storage tasks are all
            // taken directly from the shared CommonTasks namespace.
            this.uploadToZeroSessionTask = new CommonTasks.UploadToZeroSession.Task();
            this.clearZeroSessionTask = new CommonTasks.RemoveFromZeroSession.Task();
            this.uploadZeroSessionToDatabaseTask = new CommonTasks.UploadZeroSessionToDatabase.Task();
            this.uploadToAicTask = new Container.UploadToAic.Task();
            this.copyToHistoricalSessionTask = new CommonTasks.CreateHistoricalSession.Task();
            this.uploadHistoricalSessionTask = new CommonTasks.UploadToRemoteStorage.Task();
            this.deleteHistoricalSessionTask = new CommonTasks.ClearRemoteStorage.Task();
            this.uploadMetricsTask = new CommonTasks.UploadMetricsToAuditCore.Task();
            this.removeFromAicSessionTask = new Container.RemoveFromAicSession.Task();
            this.clearAicTask = new ClearAic.Task();
            this.clearCachesTask = new ClearCaches.Task();
            this.clearSessionsTask = new ClearSessions.Task();
            this.createTeamsReportTask = new CreateTeamsReport.Task();
            // The usage statistics task is assigned late in the constructor, though its field is
            // declared earlier. Its place in the order has no effect because no assignment depends
            // on another.
            this.collectUsageStatisticsTask = new CollectUsageStatistics.Task();
            this.collectIxdevoDataTask = new CollectIxdevoData.Task();
        }

        /// <summary>
        /// Each property returns the stored field and creates nothing, so repeated reads always
        /// give the same task object.
        /// </summary>
        public ITask<CommonTasks.Synchronize.Arguments, CommonTasks.Synchronize.Report> Synchronize => this.synchronizeTask;
        public ITask<CommonTasks.Collect.Arguments, CommonTasks.Collect.Report> StartCollect => this.startCollectTask;
        public ITask<CollectAic.Arguments, CollectAic.Report> StartCollectAic => this.startCollectAicTask;
        public ITask<CommonTasks.CollectItem.Arguments, CommonTasks.CollectItem.Report> StartCollectItem => this.startCollectItemTask;
        public ITask<CommonTasks.CollectFailedItems.Arguments, CommonTasks.CollectFailedItems.Report> StartCollectFailedItems => this.startCollectFailedItemsTask;
        public ITask<CommonTasks.CollectUsageStatistics.Arguments, CommonTasks.CollectUsageStatistics.Report> CollectUsageStatistics => this.collectUsageStatisticsTask;
        public ITask<CommonTasks.UploadToZeroSession.Arguments, CommonTasks.UploadToZeroSession.Report> UploadToZeroSession => this.uploadToZeroSessionTask;
        /// <summary>
        /// The property name UploadToAicDb differs from both its field name and its namespace name;
        /// callers must use this name.
        /// </summary>
        public ITask<UploadToAic.Arguments, UploadToAic.Report> UploadToAicDb => this.uploadToAicTask;
        public ITask<CommonTasks.RemoveFromZeroSession.Arguments, CommonTasks.RemoveFromZeroSession.Report> ClearZeroSession => this.clearZeroSessionTask;
        public ITask<CommonTasks.UploadZeroSessionToDatabase.Arguments, CommonTasks.UploadZeroSessionToDatabase.Report> UploadZeroSessionToDatabase => this.uploadZeroSessionToDatabaseTask;
        /// <summary>
        /// The field copyToHistoricalSessionTask backs CreateHistoricalSession, so a search by
        /// field name will not find the property.
        /// </summary>
        public ITask<CommonTasks.CreateHistoricalSession.Arguments, CommonTasks.CreateHistoricalSession.Report> CreateHistoricalSession => this.copyToHistoricalSessionTask;
        public ITask<CommonTasks.UploadToRemoteStorage.Arguments, CommonTasks.UploadToRemoteStorage.Report> UploadHistoricalSession => this.uploadHistoricalSessionTask;
        /// <summary>
        /// ClearRemoteStorage is backed by the field deleteHistoricalSessionTask, which holds a
        /// CommonTasks.ClearRemoteStorage task.
        /// </summary>
        public ITask<CommonTasks.ClearRemoteStorage.Arguments, CommonTasks.ClearRemoteStorage.Report> ClearRemoteStorage => this.deleteHistoricalSessionTask;
        public ITask<CommonTasks.UploadMetricsToAuditCore.Arguments, EmptyReport> UploadMetrics => this.uploadMetricsTask;
        public ITask<RemoveFromAicSession.Arguments, EmptyReport> RemoveFromAicSession => this.removeFromAicSessionTask;
        public ITask<ClearAic.Arguments, EmptyReport> ClearAicTask => this.clearAicTask;
        public ITask<ClearCaches.Arguments, EmptyReport> ClearCachesTask => this.clearCachesTask;
        public ITask<ClearSessions.Arguments, EmptyReport> ClearSessionsTask => this.clearSessionsTask;
        public ITask<CreateTeamsReport.Arguments, EmptyReport> CreateTeamsReportTask => this.createTeamsReportTask;
        public ITask<CollectIxdevoData.Arguments, EmptyReport> CollectIxdevoDataTask => this.collectIxdevoDataTask;
    }
}
