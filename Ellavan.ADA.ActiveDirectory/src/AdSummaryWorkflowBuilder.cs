/*
 * Builds an ordered two-step workflow that replays the Active Directory summary dumps written
 * since the last run and then applies retention to them. For each scope result it loads that
 * scope's summary settings, which hold the last processed dump time, and collects every dump after
 * that time while tracking the newest file time seen. The first work item passes all dumps, merged
 * in modification-time order, to a summary change handler. In a finally block it then saves each
 * scope's newest time back to its settings store. The second work item runs dump retention using
 * those saved times, so both delegates share the same per-scope state list and handling must run
 * before retention.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
// Ellavan.ADA.Common (011) has an IChangeHandler too (the LDAP entry handlers); the change handlers here are 026's.
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

internal sealed class AdSummaryWorkflowBuilder
{
    private readonly AuditSystemCommonSettings settings;
    private readonly CommonSettings commonSettings;
    private readonly CommonRepository repository;

    public AdSummaryWorkflowBuilder(AuditSystemCommonSettings settings, CommonSettings commonSettings)
    {
        this.settings = settings;
        this.commonSettings = commonSettings;
        // The repository is created once per builder and only its short-term archive path is used,
        // when the summary handler is created.
        repository = RepositoryFactory.CreateCommonRepository(commonSettings.AuditArchive);
    }

    /// <summary>
    /// Gets new workflow changes 
    /// </summary>
    /// <param name="scopeItemsResults">The scope items results</param>
    /// <param name="collectionState">The collection state</param>
    /// <returns>New workflow</returns>
    public IWorkflow CreateWorkflow(IEnumerable<ScopeItemWorkflowExecutionResult> scopeItemsResults, CollectionState collectionState)
    {
        // The workflow is built to keep order and handling is added before retention, because
        // retention reads LastProcessedSummaryDumpTime, which the handling step's finally block
        // updates.
        const bool keepOrder = true;
        var workflow = new Ellavan.Auditing.Workflow.Workflow(keepOrder);

        var adSummaryInfos = new List<ScopeWorkItemState>();

        foreach (ScopeItemWorkflowExecutionResult result in scopeItemsResults)
        {
            var adSummaryInfo = new ScopeWorkItemState();
            adSummaryInfo.SetScopeSettings(result.ScopeItem);
            adSummaryInfo.SetRepository(RepositoryFactory.CreateStaRepository(commonSettings.AuditArchive, result.ScopeItem.Name, result.ScopeItem.Id));
            var adSummaryDumpsStore = new AdSummarySettingsStore(adSummaryInfo.GetRepository().AdSummaryDumpsDirectory);
            adSummaryInfo.SetSummarySettings(adSummaryDumpsStore.Load());
            // Seeding with the last processed time means a scope with no newer dumps saves the
            // same time back. For example, a stored time of 09:00 and no dumps leaves 09:00 in
            // place.
            adSummaryInfo.SetDumpFileInfo(new DumpFileInfo { FileTime = adSummaryInfo.GetSummarySettings().LastProcessedSummaryDumpTime });
            adSummaryInfos.Add(adSummaryInfo);
        }

        List<DumpInfo> allAdSummaryDumps = new List<DumpInfo>();

        foreach (ScopeWorkItemState adSummaryDumpInfo in adSummaryInfos)
        {
            // DateTime.MaxValue as the upper bound means there is no end limit: every dump after
            // the stored time is taken.
            foreach (DumpFileInfo summaryDumpsInfo in
                    SummaryDumpsServices.GetAdSummaryDumpsInfos(adSummaryDumpInfo.GetRepository(),
                                                                adSummaryDumpInfo.GetSummarySettings().LastProcessedSummaryDumpTime,
                                                                DateTime.MaxValue))
            {
                Trace.TraceInformation(summaryDumpsInfo.FilePath);
                allAdSummaryDumps.Add(new DumpInfo { DumpPath = summaryDumpsInfo.FilePath, ItemSettings = adSummaryDumpInfo.GetScopeSettings() });
                // Keeping only strictly newer times leaves the newest dump per scope. With a seed
                // of 09:00 and dumps at 12:00 and 10:00, the 12:00 dump is kept whatever the
                // order.
                if (summaryDumpsInfo.FileTime > adSummaryDumpInfo.GetDumpFileInfo().FileTime)
                {
                    adSummaryDumpInfo.SetDumpFileInfo(summaryDumpsInfo);
                }
            }
        }

        if (CollectionChecks.HasItems(allAdSummaryDumps))
        {
            Trace.TraceInformation(string.Format("Will process {0} AD summary dumps:", allAdSummaryDumps.Count));
            foreach (DumpInfo dumpInfo in allAdSummaryDumps)
            {
                Trace.TraceInformation(dumpInfo.DumpPath);
            }
        }
        else
        {
            Trace.TraceInformation("No AD summary dumps created since last collection found.");
        }

        // Dumps from all scopes are read through one provider, which orders the ADChangeElem
        // records by ModificationTime using DateTimeComparer, reads them with the retrying binary
        // reader and deserializes them through ADCRDeserializationBinder.
        IAuditDataProvider<ADChangeElem> changesEnumerator = new
            SortedDumpsCompletedAuditDataProvider<ADChangeElem, DateTime>(
            allAdSummaryDumps,
            SerializableCollectionStorageReaderFactory<ADChangeElem>.CreateRetryBinaryReader,
            p => p.ModificationTime,
            new DateTimeComparer(),
            new AdAuditDataDumpInfoUpdater(),
            null,
            new ADCRDeserializationBinder());

        AdSummaryHandlerCreator adSummaryHandlerCreator = new AdSummaryHandlerCreator();
        IChangeHandler changesHandler =
            adSummaryHandlerCreator.CreateSummaryHandler(settings, collectionState, false, repository.ShortTermArchivePath);

        IWorkItem handleChanges = new ActionWorkItem(
            delegate
            {
                try
                {
                    // The elements are cast to IChange because the handler takes changes, while
                    // the provider yields ADChangeElem.
                    changesHandler.Process(changesEnumerator.CollectAuditData().Cast<IChange>());
                }
                finally
                {
                    // This runs in finally, so each scope's newest found dump time is saved even
                    // when Process throws, and those dumps count as processed on the next run.
                    foreach (ScopeWorkItemState adSummaryDumpInfo in adSummaryInfos)
                    {
                        adSummaryDumpInfo.GetSummarySettings().LastProcessedSummaryDumpTime = adSummaryDumpInfo.GetDumpFileInfo().FileTime;
                        // A new store is opened on the same dumps directory that the settings were
                        // loaded from, so the save overwrites those settings.
                        var adSummaryDumpsStore = new AdSummarySettingsStore(adSummaryDumpInfo.GetRepository().AdSummaryDumpsDirectory);
                        adSummaryDumpsStore.Save(adSummaryDumpInfo.GetSummarySettings());
                    }
                }
            }, null);

        workflow.AddWorkItem(handleChanges);

        IWorkItem performRetention = new ActionWorkItem(
            delegate
            {
                PerformRetention(adSummaryInfos);
            }, null);

        workflow.AddWorkItem(performRetention);

        return workflow;
    }

    /// <summary>
    /// For each scope, reads the AD collector settings from the short-term archive for that scope
    /// name and passes their finished-changes cache to the retention, with the scope's saved last
    /// processed time as the cutoff.
    /// </summary>
    private void PerformRetention(IEnumerable<ScopeWorkItemState> adSummaryInfos)
    {
        foreach (ScopeWorkItemState adSummaryInfo in adSummaryInfos)
        {
            CollectorSettingsManager<AdCollectorSettings> csMng =
                new AdCollectorSettingsManager(commonSettings.AuditArchive.ShortTermArchivePath, adSummaryInfo.GetScopeSettings().Name);
            AdCollectorSettings pollCollectorSettings = csMng.GetSettings();

            AdSummaryDumpsRetention adSummaryDumpsRetention =
                new AdSummaryDumpsRetention(adSummaryInfo.GetScopeSettings(),
                                            adSummaryInfo.GetRepository(),
                                            pollCollectorSettings.FinishedChangesCache);

            adSummaryDumpsRetention.PerformRetention(adSummaryInfo.GetSummarySettings().LastProcessedSummaryDumpTime);
        }
    }

    /// <summary>
    /// Mutable per-scope record that both work item delegates capture. dumpFileInfo holds the
    /// newest dump found, which becomes the saved last processed time.
    /// </summary>
    private sealed class ScopeWorkItemState
    {
        private ScopeCommonSettings scopeSettings;
        private Repository repository;
        private AdSummarySettings summarySettings;
        private DumpFileInfo dumpFileInfo;

        public ScopeCommonSettings GetScopeSettings()
        {
            return scopeSettings;
        }

        public void SetScopeSettings(ScopeCommonSettings value)
        {
            scopeSettings = value;
        }

        public Repository GetRepository()
        {
            return repository;
        }

        public void SetRepository(Repository value)
        {
            repository = value;
        }

        public AdSummarySettings GetSummarySettings()
        {
            return summarySettings;
        }

        public void SetSummarySettings(AdSummarySettings value)
        {
            summarySettings = value;
        }

        public DumpFileInfo GetDumpFileInfo()
        {
            return dumpFileInfo;
        }

        public void SetDumpFileInfo(DumpFileInfo value)
        {
            dumpFileInfo = value;
        }
    }
}
