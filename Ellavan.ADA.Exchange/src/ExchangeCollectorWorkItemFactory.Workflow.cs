// Added: CreateWorkflow, lost from the tree; both executors (ExchangeWorkflowExecutor and
// ExchangeWorkflowExecutor2) call it. Written from what this class holds and nothing else calls: the
// collect work item (snapshot, then event collection that cancels the token when it ends), the
// conveyor work item and its handler, the licence manager that ChangeHandlerBuilder picks its chain
// by, and the data collection settings that ChangeHandlerBuilder leaves to their owner to save.
// The order follows 017's group policy workflows: collection, then saving, then retention.
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

sealed partial class ExchangeCollectorWorkItemFactory
{
    public IWorkflow CreateWorkflow()
    {
        var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
        var repository = _exchangeSettings.TaskInfo.Repository;
        var cancellationTokenSource = new CancellationTokenSource();

        var snapshotInformationManager = new SnapshotInformationManager(repository.BaseDirectory, ADSnapshot.GetSnapshotFileExt(), SnapshotType.File, true);
        workflow.AddWorkItem(new ExchangeCollectWorkItem(_exchangeSettings, snapshotInformationManager,
            _exchangeDataCollectionSettings, _loggerTaskResult, cancellationTokenSource));

        var dataCollectionSettingsManager = new ExchangeDataCollectionSettingsHelper()
            .CreateSettingsManager(_exchangeSettings.CommonSettings.AuditArchive, _exchangeSettings.ScopeSettings);
        dataCollectionSettingsManager.Load();

        // The handler chain is built when the first changes arrive, after the snapshot step has
        // set the shared snapshot the conveyor settings carry.
        var handler = new LazyHandler(() => new SafeCompositeChangeHandler(new List<IChangeHandler>
            {
                new ChangeHandlerBuilder(_exchangeSettings,
                    _conveyorSettingsCreator.GetProductConveyorSettings().ExchangeServerSettings,
                    dataCollectionSettingsManager, _loggerTaskResult, _licenseManager).CreateChangeHandler(),
                CreateConveyorHandler()
            }, ChangeProviderType.ExchCollector, _loggerTaskResult));

        var snapshotInfoProvider = new DataCollectionSnapshotInfoProvider(repository.BaseDirectory,
            dataCollectionSettingsManager.Settings.SnapshotSettings.TimeOfSnapshot);
        workflow.AddWorkItem(CreateConveyorWorkItem(snapshotInfoProvider, dataCollectionSettingsManager.Settings,
            handler, cancellationTokenSource.Token));

        workflow.AddWorkItem(new ActionWorkItem(dataCollectionSettingsManager.Save));

        var logRetention = new LogFilesRetentionManager(repository.RealTimeChangesDirectory,
            UntranslatableRes.ServiceMessagesLogFileNameExchange,
            UntranslatableRes.ServiceMessagesLogFileNameSearchPattern, false);
        workflow.AddWorkItem(new ActionWorkItem(new ExchangeRetentionPolicy(_exchangeSettings, _loggerTaskResult, logRetention).PerformRetention));

        return workflow;
    }
}
