/*
 * Builds one instance of each container task and hands them out through a single object that
 * serves both the background task manager and the container task manager interfaces. The
 * constructor creates every task once, and each property returns the same instance on every read,
 * so all callers share those task objects. Most tasks come from the common Sit library through the
 * Sit-prefixed aliases. The collect, collect-item, collect-failed-items, check-snapshots,
 * synchronize and usage-statistics tasks are built from types named without those aliases. Several
 * property names differ from the field or type behind them, so match by type when tracing a call.
 */
using Ellavan.Spa.Sit.Container.Collect;
using Ellavan.Spa.Sit.Container.CheckSnapshots;
using Ellavan.Spa.Sit.Container.CollectFailedItems;
using Ellavan.Spa.Sit.Container.CollectItem;
using Ellavan.Spa.Sit.Container.Synchronize;
using SitSync = Ellavan.Spa.Common.Sit.Task.Container.Synchronize;
using SitCollect = Ellavan.Spa.Common.Sit.Task.Container.Collect;
using SitCollectItem = Ellavan.Spa.Common.Sit.Task.Container.CollectItem;
using SitUploadToZeroSession = Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession;
using SitRemoveFromZeroSession = Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession;
using SitUploadZeroSessionToDatabase = Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase;
using SitCreateHistoricalSession = Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession;
using SitUploadToRemoteStorage = Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage;
using SitCollectUsageStatistics = Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics;
using SitCollectFailedItems = Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems;
using Ellavan.Spa.Sit.Container.CollectUsageStatistics;
using SitUploadMetricsToAuditCore = Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore;
using SitClearRemoteStorage = Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage;

namespace Ellavan.Spa.Sit.Container
{
   /// <summary>
   /// One instance can be given to both managers; each property is public, so it can satisfy a
   /// matching member of either interface.
   /// </summary>
   internal class Tasks :
      BackgroundTaskManager.ITasks,
      Common.Sit.Task.Container.ContainerTaskManager.ITasks
   {
      private readonly Common.Sit.Task.ITask<SitSync.Arguments, SitSync.Report> _synchronizeTask;
      private readonly Common.Sit.Task.ITask<SitCollect.Arguments, SitCollect.Report> _collectTask;
      private readonly Common.Sit.Task.ITask<SitCollectItem.Arguments, SitCollectItem.Report> _collectItemTask;
      private readonly Common.Sit.Task.ITask<SitCollectFailedItems.Arguments, SitCollectFailedItems.Report> _collectFailedItemsTask;
      private readonly Common.Sit.Task.ITask<SitCollectUsageStatistics.Arguments, SitCollectUsageStatistics.Report> _collectUsageStatisticsTask;
      private readonly Common.Sit.Task.ITask<SitUploadToZeroSession.Arguments, SitUploadToZeroSession.Report> _uploadToZeroSessionTask;
      /// <summary>
      /// Held as the clear-zero-session task: the ClearZeroSession property returns this
      /// RemoveFromZeroSession task.
      /// </summary>
      private readonly Common.Sit.Task.ITask<SitRemoveFromZeroSession.Arguments, SitRemoveFromZeroSession.Report> _clearZeroSessionTask;
      private readonly Common.Sit.Task.ITask<SitUploadZeroSessionToDatabase.Arguments, SitUploadZeroSessionToDatabase.Report> _uploadZeroSessionToDatabaseTask;
      private readonly Common.Sit.Task.ITask<SitCreateHistoricalSession.Arguments, SitCreateHistoricalSession.Report> _createHistoricalSessionTask;
      /// <summary>
      /// Exposed as UploadHistoricalSession; the type behind it is the UploadToRemoteStorage task.
      /// </summary>
      private readonly Common.Sit.Task.ITask<SitUploadToRemoteStorage.Arguments, SitUploadToRemoteStorage.Report> _uploadHistoricalSessionTask;
      /// <summary>
      /// Exposed as ClearRemoteStorage, although the field name speaks of the historical session.
      /// </summary>
      private readonly Common.Sit.Task.ITask<SitClearRemoteStorage.Arguments, SitClearRemoteStorage.Report> _clearHistoricalSessionTask;
      /// <summary>
      /// This task and the metrics task report EmptyReport, so their callers get no task-specific
      /// result back.
      /// </summary>
      private readonly Common.Sit.Task.ITask<CheckSnapshots.Arguments, Common.Sit.Task.EmptyReport> _checkCollectedSnapshotsTask;
      private readonly Common.Sit.Task.ITask<SitUploadMetricsToAuditCore.Arguments, Common.Sit.Task.EmptyReport> _uploadMetricsTask;

      /// <summary>
      /// Takes no arguments and no dependencies. Every task is created with its parameterless
      /// constructor, and nothing is replaced later because all fields are readonly.
      /// </summary>
      public Tasks()
      {
         _collectTask = new Collect.Task();
         _collectItemTask = new CollectItem.Task();
         _collectFailedItemsTask = new CollectFailedItems.Task();
         _uploadToZeroSessionTask = new SitUploadToZeroSession.Task();
         _clearZeroSessionTask = new SitRemoveFromZeroSession.Task();
         _uploadZeroSessionToDatabaseTask = new SitUploadZeroSessionToDatabase.Task();
         _createHistoricalSessionTask = new SitCreateHistoricalSession.Task();
         _uploadHistoricalSessionTask = new SitUploadToRemoteStorage.Task();
         _clearHistoricalSessionTask = new SitClearRemoteStorage.Task();
         _uploadMetricsTask = new SitUploadMetricsToAuditCore.Task();

         // This task casts its arguments to the local synchronize Arguments type. Callers of the
         // Synchronize property must therefore pass that subclass, carrying both configuration
         // providers.
         _synchronizeTask = new Synchronize.Task();
         _checkCollectedSnapshotsTask = new CheckSnapshots.Task();
         _collectUsageStatisticsTask = new CollectUsageStatistics.Task();
      }

      /// <summary>
      /// Returns the same shared instance on every read, like each property below.
      /// </summary>
      public Common.Sit.Task.ITask<SitSync.Arguments, SitSync.Report> Synchronize => _synchronizeTask;

      /// <summary>
      /// Exposed as StartCollect, though reading it only returns the task object; nothing is
      /// started here.
      /// </summary>
      public Common.Sit.Task.ITask<SitCollect.Arguments, SitCollect.Report> StartCollect => _collectTask;

      public Common.Sit.Task.ITask<SitCollectItem.Arguments, SitCollectItem.Report> StartCollectItem => _collectItemTask;

      public Common.Sit.Task.ITask<SitCollectFailedItems.Arguments, SitCollectFailedItems.Report> StartCollectFailedItems => _collectFailedItemsTask;

      public Common.Sit.Task.ITask<SitCollectUsageStatistics.Arguments, SitCollectUsageStatistics.Report> CollectUsageStatistics => _collectUsageStatisticsTask;

      public Common.Sit.Task.ITask<SitUploadToZeroSession.Arguments, SitUploadToZeroSession.Report> UploadToZeroSession => _uploadToZeroSessionTask;

      public Common.Sit.Task.ITask<SitRemoveFromZeroSession.Arguments, SitRemoveFromZeroSession.Report> ClearZeroSession => _clearZeroSessionTask;

      public Common.Sit.Task.ITask<SitUploadZeroSessionToDatabase.Arguments, SitUploadZeroSessionToDatabase.Report> UploadZeroSessionToDatabase => _uploadZeroSessionToDatabaseTask;

      public Common.Sit.Task.ITask<SitCreateHistoricalSession.Arguments, SitCreateHistoricalSession.Report> CreateHistoricalSession => _createHistoricalSessionTask;

      public Common.Sit.Task.ITask<SitUploadToRemoteStorage.Arguments, SitUploadToRemoteStorage.Report> UploadHistoricalSession => _uploadHistoricalSessionTask;

      public Common.Sit.Task.ITask<SitClearRemoteStorage.Arguments, SitClearRemoteStorage.Report> ClearRemoteStorage => _clearHistoricalSessionTask;

      /// <summary>
      /// Exposed as CheckCollectedSnapshots for the task built from the CheckSnapshots types.
      /// </summary>
      public Common.Sit.Task.ITask<CheckSnapshots.Arguments, Common.Sit.Task.EmptyReport> CheckCollectedSnapshots => _checkCollectedSnapshotsTask;

      public Common.Sit.Task.ITask<SitUploadMetricsToAuditCore.Arguments, Common.Sit.Task.EmptyReport> UploadMetrics => _uploadMetricsTask;
   }
}
