/*
 * Builds the two analyzer workflows for a group policy scope: a real-time one that writes AD
 * changes into pockets, and a full collection one that can run continuously and also takes a
 * policy snapshot. Both first add a collector work item that feeds a conveyor from
 * GpAnalyzerConveyorFactory, built through a LazyHandler. Both end with an action that stamps
 * LastFullDataCollectionTime and saves the collector settings. The collector settings object is
 * loaded once in the constructor and shared by the change providers and that final action, so the
 * save writes the same instance the providers were given. GpAuditDataDumpInfoUpdater fills in
 * missing item names on dumped group policy changes.
 */
namespace Ellavan.ADA.GroupPolicy.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Logging;
    using Ellavan.ADA.Common.Registry;
    using Ellavan.ADA.Common.Repository;
    using Ellavan.ADA.Common.Resources;
    using Ellavan.ADA.Common.Settings;
    using Ellavan.ADA.Common.SyncConfiguration;
    using Ellavan.ADA.DirSyncMatcher;
    using Ellavan.ADA.DirSyncMatcher.Pockets;
    using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
    using Ellavan.ADA.GroupPolicy.Snapshot;
    using Ellavan.ADA.Workflow;
    using Ellavan.ADA.Workflow.Common;
    using Ellavan.Auditing.Services;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Auditing.Workflow;
    using Ellavan.AuditStorage;
    using Ellavan.Common.Services.Threading;

    public class GpAnalyzerWorkflowManager
    {
        private readonly GroupPolicySettings _groupPolicySettings;

        private readonly AdCollectorSettings _adCollectorSettings;

        private readonly Repository _repository;
        private readonly string _errorFileName;
        private readonly ILogger _logger;
        private readonly CollectorSettingsManager _collectorSettingsManager;
        private readonly CollectorSettings _collectorSettings;
        /// <summary>
        /// UTC time of construction; this value, not the time the workflow finishes, is what gets
        /// saved as LastFullDataCollectionTime.
        /// </summary>
        private readonly DateTime _adOnDateTime;
        private readonly ICancellationTokenSource _cancellationToken;
        private readonly DataCollectionType _dataCollectionType;

        public GpAnalyzerWorkflowManager(GroupPolicySettings settings, AdCollectorSettings adcollectorSettings, ILogger logger, DataCollectionType dataCollectionType, ICancellationTokenSource cancellationToken = null, string errorFileName = null)
        {
            this._adOnDateTime = DateTime.UtcNow;

            this._groupPolicySettings = settings;
            this._repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
            this._errorFileName = errorFileName;
            this._logger = logger;

            // Collector settings live in the repository's real-time directory; they are loaded
            // here once and saved back by the final action work item of either workflow.
            this._collectorSettingsManager = new CollectorSettingsManager(this._repository.RealTimeDirectory);
            this._collectorSettings = this._collectorSettingsManager.LoadCollectorSettings();
            this._adCollectorSettings = adcollectorSettings;
            this._dataCollectionType = dataCollectionType;
            this._cancellationToken = cancellationToken;
        }

        public IWorkflow CreateRealTimeWorkflow()
        {
            var workflow = new Workflow(true);
            var pocketFactory = new AdAnalyzerPocketFactory(this._repository);
            
            // The same data pocket and backward pocket writers go both to the native change
            // provider and to the real-time analyzer collector, and the provider reads through a
            // reader from the same pocket factory.
            var dataPocket = pocketFactory.CreatePocketWriter();
            var backadDataPocket = new BackwardPocketFactory(this._repository).CreatePocketWriter();
            var changeProvider = new GpAdNativeChangeProvider(this._collectorSettings, this._groupPolicySettings.ScopeSettings, this._repository, pocketFactory.CreatePocketReader(), new List<IPocketWriter<ADChangeElem>> { dataPocket, backadDataPocket });
            IProviderChangeCollector collector = this.PutAdChangeProvider(dataPocket, backadDataPocket, changeProvider);

            var conveyorFactory = new GpAnalyzerConveyorFactory(_groupPolicySettings, this._logger);
            // GetConveyor runs only when LazyHandler invokes this delegate, so the conveyor, with
            // its repository and membership setup, is not built here.
            Ellavan.ADA.Workflow.IChangeHandler conveyor = new LazyHandler(() => conveyorFactory.GetConveyor());

            var collectorWorkitem = new CollectorWorkItem(collector, conveyor);
            // DisposableWorkitem pairs the change provider with the collector work item that uses
            // it.
            workflow.AddWorkItem(new DisposableWorkitem(changeProvider, collectorWorkitem));
            workflow.AddWorkItem(new ActionWorkItem(() =>
            {
                // TimeOfSnapshot is copied from the shared AD snapshot information only when no
                // full collection was ever recorded and a real snapshot time exists. Example: with
                // LastFullDataCollectionTime at MinValue and a snapshot time T, TimeOfSnapshot
                // becomes T; on a later run the stamp is already set, so TimeOfSnapshot stays
                // untouched.
                if (this._collectorSettings.LastFullDataCollectionTime <= DateTime.MinValue && SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation!=null && SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue)
                {
                    Trace.TraceInformation(@"Set current snapshot time to value {0}", SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot);
                    this._collectorSettings.TimeOfSnapshot = SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                }
                Trace.TraceInformation("Setting LastFullDataCollectionTime = " + this._adOnDateTime);
                // This is set on every run, whether or not the snapshot time was copied.
                this._collectorSettings.LastFullDataCollectionTime = this._adOnDateTime;
                this._collectorSettingsManager.SaveCollectorSettings(this._collectorSettings);
            }));

            // Status reporting and service-records retention are added only when an error file
            // name was supplied.
            if (!string.IsNullOrEmpty(this._errorFileName))
            {
                // Precondition: the logger must implement ILoggerReader here, otherwise the cast
                // throws InvalidCastException.
                var statusWorkitem = StatusActionFactory.CreateStatusWorkItem(
                    (ILoggerReader)this._logger,
                    this._errorFileName,
                    this._groupPolicySettings.ScopeSettings.Name,
                    ChangeProviderType.GroupPolicyCollector,
                    null,
                    true);
                workflow.AddWorkItem(statusWorkitem);

                var serviceRecordsCleanupWorkitem = ServiceRecordsRetentionFactory.CreateWorkItem(
                    this._groupPolicySettings,
                    this._repository.ServiceRecordsDirectory,
                    UntranslatableRes.ServiceRecordsFileAdAnalyzer);
                workflow.AddWorkItem(serviceRecordsCleanupWorkitem);
            }

            return workflow;
        }

        public IWorkflow CreateFullCollectionWorkflow()
        {
            var workflow = new Workflow(true);
            var pocketFactory = new AdAnalyzerPocketFactory(this._repository);

            // Unlike the real-time path, the provider gets no pocket writers, only a pocket
            // reader.
            var changeProvider = new GpAdNativeChangeProvider(this._collectorSettings, this._groupPolicySettings.ScopeSettings, this._repository, pocketFactory.CreatePocketReader());
            IGpContiniousProviderChangeCollector collector = this.PutAdChangeProvider(changeProvider);

            var conveyorFactory = new GpAnalyzerConveyorFactory(_groupPolicySettings, this._logger);
            Ellavan.ADA.Workflow.IChangeHandler conveyor = new LazyHandler(() => conveyorFactory.GetConveyor());

            IWorkItem collectorWorkitem;
            // The null check guards the read of _cancellationToken.Token below; without both the
            // setting and a token, the collector runs once as an ordinary CollectorWorkItem.
            if (this._adCollectorSettings.EventsAnalyzeContinuous && this._cancellationToken != null)
            {
                // AnalyzeDelayMs is handed to the continuous work item together with the token.
                collectorWorkitem = new CollectorContinuousWorkItem(collector, conveyor, this._adCollectorSettings.AnalyzeDelayMs, _cancellationToken.Token);
            }
            else
            {
                collectorWorkitem = new CollectorWorkItem(collector, conveyor);
            }

            workflow.AddWorkItem(new DisposableWorkitem(changeProvider, collectorWorkitem));
            var policyHistoryCacheSettingsManager = new GpPolicyHistoryCacheSettingsManager(this._groupPolicySettings.CommonSettings.AuditArchive.ShortTermArchivePath, this._groupPolicySettings.ScopeSettings.Name);
            // The snapshot work item is given the same collector as the collection work item, plus
            // a policy history cache settings manager for the scope's short-term archive.
            workflow.AddWorkItem(new GpFullSnapshotCollectorWorkItem(collector, this._groupPolicySettings, new GPSnapshotCollector(this._groupPolicySettings.TaskInfo, this._dataCollectionType), policyHistoryCacheSettingsManager, this._logger));

            // This is the same settings stamp as in the real-time workflow; this workflow adds no
            // status or retention work items.
            workflow.AddWorkItem(new ActionWorkItem(() =>
            {
                if (this._collectorSettings.LastFullDataCollectionTime <= DateTime.MinValue 
                    && SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation != null 
                    && SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue)
                {
                    Trace.TraceInformation(@"Set current snapshot time to value {0}", SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot);
                    this._collectorSettings.TimeOfSnapshot = SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                }

                Trace.TraceInformation($@"Setting LastFullDataCollectionTime = {this._adOnDateTime}");
                this._collectorSettings.LastFullDataCollectionTime = this._adOnDateTime;
                this._collectorSettingsManager.SaveCollectorSettings(this._collectorSettings);
            }));
            return workflow;
        }

        /// <summary>
        /// Real-time variant: besides the native provider, the analyzer collector receives both
        /// pocket writers.
        /// </summary>
        private IProviderChangeCollector PutAdChangeProvider(IPocketWriter<ADChangeElem> pocket, IPocketWriter<ADChangeElem> backadPocket, NativeChangeProvider changeProvider)
        {
            return new GpRealTimeAnalyzerChangeProvider(this._collectorSettings, this._groupPolicySettings, this._adCollectorSettings, this._repository, changeProvider, this._logger, this._dataCollectionType, this._cancellationToken, pocket, backadPocket);
        }

        /// <summary>
        /// Full collection variant: it receives no pocket writers and returns the
        /// continuous-capable collector interface.
        /// </summary>
        private IGpContiniousProviderChangeCollector PutAdChangeProvider(NativeChangeProvider changeProvider)
        {
            return new GpFullCollectionChangeProvider(this._collectorSettings, this._groupPolicySettings, this._adCollectorSettings, this._repository, changeProvider, this._logger, this._dataCollectionType, this._cancellationToken);
        }
    }

    class GpAuditDataDumpInfoUpdater : IAuditDataDumpInfoUpdater<GPChangeElem>
    {
        /// <summary>
        /// Fills ItemName from dumpInfo.ItemSettings.Name only when it is null or empty; for
        /// example, an empty name becomes the item settings name, while an existing name is kept.
        /// </summary>
        public void Update(DumpInfo dumpInfo, GPChangeElem changeObject)
        {
            if (string.IsNullOrEmpty(changeObject.ItemName))
            {
                changeObject.ItemName = dumpInfo.ItemSettings.Name;
            }
        }
    }
}
