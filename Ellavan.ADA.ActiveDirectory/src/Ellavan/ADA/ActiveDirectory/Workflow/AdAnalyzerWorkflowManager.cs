/*
 * Builds the two workflows that analyse Active Directory changes for one scope: a real-time one
 * and a full-collection one. Both take the scope's archive repository and the collector settings
 * that the constructor loads. In each, a NativeChangeProvider reads the scope's main pocket and
 * feeds a collector, and the collector passes changes to a membership change handler. After the
 * collector's work item, each workflow adds an action that stores the construction time as the
 * last full collection time. The real-time workflow also writes every change to both the main
 * pocket and the backward pocket, which the backward analyzer workflow reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.ActiveDirectory.ChangeProviders;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryModules;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Changes;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Settings.Compatibility;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.Pockets;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
// Ellavan.ADA.Common (011) has an IChangeHandler too (the LDAP entry handlers); the change handlers here are 026's.
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class AdAnalyzerWorkflowManager
    {
        private readonly ActiveDirectorySettings settings;
        private readonly AdCollectorSettings adCollectorSettings;
        private readonly Repository repository;
        private readonly string errorFileName;
        private readonly ILogger logger;
        /// <summary>
        /// Kept so the save action in either workflow can write back the same collectorSettings
        /// instance that the collectors were given.
        /// </summary>
        private readonly CollectorSettingsManager collectorSettingsManager;
        private readonly CollectorSettings collectorSettings;
        /// <summary>
        /// Taken when the manager is built, not when a workflow runs, so the saved
        /// LastFullDataCollectionTime is this instance's creation time in UTC.
        /// </summary>
        private readonly DateTime startTime;
        /// <summary>
        /// May be null; the full-collection workflow then falls back to a one-shot work item.
        /// </summary>
        private readonly ICancellationTokenSource cancellationToken;

        public AdAnalyzerWorkflowManager(ActiveDirectorySettings settings, AdCollectorSettings adcollectorSettings, ILogger logger, ICancellationTokenSource cancellationToken = null, string errorFileName = null)
        {
            startTime = DateTime.UtcNow;

            this.settings = settings;
            // The repository and the collector settings are created once here and shared by every
            // workflow this instance builds.
            repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
            this.errorFileName = errorFileName;
            this.logger = logger;

            collectorSettingsManager = new CollectorSettingsManager(repository.RealTimeDirectory);
            // Loaded from the repository's real-time directory; the save actions write the same
            // object back through collectorSettingsManager.
            collectorSettings = collectorSettingsManager.LoadCollectorSettings();
            adCollectorSettings = adcollectorSettings;

            this.cancellationToken = cancellationToken;

        }

        /// <summary>
        /// The returned workflow holds the collector work item, then the snapshot-time action,
        /// then, only when an error file name was given, a status item and a service-records
        /// retention item.
        /// </summary>
        public IWorkflow CreateRealTimeWorkflow()
        {
            var result = new Ellavan.Auditing.Workflow.Workflow(true);

            var mainPocket = new AdAnalyzerPocketFactory(repository);

            // Pocket writer for the main pocket; the provider below reads that same pocket.
            IPocketWriter<ADChangeElem> firstWriter = mainPocket.CreatePocketWriter();

            // Second writer, into the backward pocket; AdBackwardAnalyzerWorkflowManager builds
            // its reader from the same repository.
            var nextWriter = (new BackwardPocketFactory(repository)).CreatePocketWriter();

            // The provider receives the main pocket's reader together with both writers, so what
            // it reads and what it writes use the same pocket factories.
            var providerWrapper = new NativeChangeProvider(
                collectorSettings,
                settings.ScopeSettings,
                repository,
                mainPocket.CreatePocketReader(),
                new List<IPocketWriter<ADChangeElem>> { firstWriter, nextWriter },
                CreateUpdatedEntriesOnlyFilter());

            // The collector gets the same two writers and also wraps the provider.
            var collector = CreateContiniousCollector(firstWriter, nextWriter, providerWrapper);

 
            var dataHandlerImpl = new MembershipChangeHandlerFactory(settings, logger);

            // The membership change handler is only created when LazyHandler's factory delegate is
            // invoked, not while the workflow is being built.
            IChangeHandler lazyDataHandler = new LazyHandler(() => dataHandlerImpl.CreateChangeHandler());
            var workItem = new CollectorWorkItem(collector, lazyDataHandler);

            // DisposableWorkitem pairs the provider with its work item, so the provider's lifetime
            // follows that item.
            result.AddWorkItem(new DisposableWorkitem(providerWrapper, workItem));

            result.AddWorkItem(new ActionWorkItem(()=>
                                                      {
                                                          // A value at or below DateTime.MinValue means no
                                                          // full collection time has been saved yet; only then
                                                          // is a snapshot time taken from the shared data.
                                                          if (collectorSettings.LastFullDataCollectionTime <= DateTime.MinValue)
                                                          {
                                                              // Both a snapshot record and a time other than
                                                              // DateTime.MinValue are needed; otherwise
                                                              // TimeOfSnapshot keeps its loaded value.
                                                              if (SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation != null && SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue)
                                                              {
                                                                  Trace.TraceInformation("Using Data Collector snapshot time {0}", SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot);

                                                                  collectorSettings.TimeOfSnapshot = SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                                                              }
                                                          }

                                                          Trace.TraceInformation("Save snapshot time {0}", startTime);
                                                          // Overwritten on every run, so the next load sees a
                                                          // value above MinValue and skips the snapshot
                                                          // branch.
                                                          collectorSettings.LastFullDataCollectionTime = startTime;
                                                          collectorSettingsManager.SaveCollectorSettings(collectorSettings);
                                                      }));

            if (!string.IsNullOrEmpty(errorFileName))
            {
                // The logger must also implement ILoggerReader; any other ILogger makes this cast
                // throw InvalidCastException.
                var updateStatusWorkItem = StatusActionFactory.CreateStatusWorkItem((ILoggerReader)logger, errorFileName, settings.ScopeSettings.Name, ChangeProviderType.ActiveDirectoryAnalyzer);
                result.AddWorkItem(updateStatusWorkItem);

                var serviceRecordsWorkItem = ServiceRecordsRetentionFactory.CreateWorkItem(settings, repository.ServiceRecordsDirectory, UntranslatableRes.ServiceRecordsFileAdAnalyzer);
                result.AddWorkItem(serviceRecordsWorkItem);
            }

            return result;
        }

        /// <summary>
        /// Both filters are built with the scope name and joined in a CompositeListFilter; the two
        /// workflows share this same filter setup.
        /// </summary>
        private IListFilter<ADChangeElem> CreateUpdatedEntriesOnlyFilter()
        {
            var filters = new List<IListFilter<ADChangeElem>>();

            filters.Add(new ExchangeChangesFilter(settings.ScopeSettings.Name));
            filters.Add(new AdDirSyncNativeChangeFilter(settings.ScopeSettings.Name));

            return new CompositeListFilter<ADChangeElem>(filters);
        }

        /// <summary>
        /// Differs from the real-time workflow: the provider gets no pocket writers, the work item
        /// can be continuous, and no status or service-records items are added.
        /// </summary>
        public IWorkflow CreateFullCollectionWorkflow()
        {
            var result = new Ellavan.Auditing.Workflow.Workflow(true);

            // Only a reader of the main pocket is needed here; null is passed for the writer list.
            var mainPocket = new AdAnalyzerPocketFactory(repository).CreatePocketReader();

            var providerWrapper = new NativeChangeProvider(
                collectorSettings,
                settings.ScopeSettings,
                repository,
                mainPocket,
                null,
                CreateUpdatedEntriesOnlyFilter());

            var collector = CreateFullCollector(providerWrapper);

            var dataHandlerImpl = new MembershipChangeHandlerFactory(settings, logger);

            IChangeHandler lazyDataHandler = new LazyHandler(() => dataHandlerImpl.CreateChangeHandler());
            IWorkItem workItem;
            // A continuous item needs both the EventsAnalyzeContinuous setting and a cancellation
            // token source. For example, with the setting on but no token, a plain
            // CollectorWorkItem is used.
            if (adCollectorSettings.EventsAnalyzeContinuous && cancellationToken != null)
            {
                // AnalyzeDelayMs and the token are passed straight on; the token is what stops the
                // continuous work item.
                workItem = new CollectorContinuousWorkItem(collector, lazyDataHandler, adCollectorSettings.AnalyzeDelayMs, cancellationToken.Token);
            }
            else
            {
                workItem = new CollectorWorkItem(collector, lazyDataHandler);
            }

            result.AddWorkItem(new DisposableWorkitem(providerWrapper, workItem));

            // Same logic as the real-time workflow's save action, so a full collection also
            // records startTime.
            result.AddWorkItem(new ActionWorkItem(() =>
            {
                if (collectorSettings.LastFullDataCollectionTime <= DateTime.MinValue)
                {
                    if (SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation != null && SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue)
                    {
                        Trace.TraceInformation("Using Data Collector snapshot time {0}", SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot);

                        collectorSettings.TimeOfSnapshot = SuperSettings.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                    }
                }

                Trace.TraceInformation("Save snapshot time {0}", startTime);
                collectorSettings.LastFullDataCollectionTime = startTime;
                collectorSettingsManager.SaveCollectorSettings(collectorSettings);
            }));

            return result;
        }


        /// <summary>
        /// Gives the continuous collector the same writers and provider that the real-time workflow
        /// uses.
        /// </summary>
        private AdAnalyzerChangeProvider CreateContiniousCollector(IPocketWriter<ADChangeElem> firstWriter, IPocketWriter<ADChangeElem> nextWriter, NativeChangeProvider providerWrapper)
        {
            return new AdAnalyzerChangeProvider(collectorSettings, settings, adCollectorSettings, repository, logger, firstWriter, nextWriter, providerWrapper, cancellationToken);
        }

        private FullCollectionChangeProvider CreateFullCollector(NativeChangeProvider providerWrapper)
        {
            return new FullCollectionChangeProvider(collectorSettings, settings, adCollectorSettings, repository, providerWrapper, logger, cancellationToken);
        }
    }
}
