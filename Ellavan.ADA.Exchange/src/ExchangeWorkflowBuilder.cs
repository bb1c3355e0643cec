/*
 * Builds a one-step workflow that turns the per-scope summary dumps left by Exchange collection
 * into a summary report. BuildWorkflow merges the scope results to set the logger status and the
 * collection state. It then gathers every file in each scope's summary dump directory and wires
 * them into a data provider that reads them ordered by modification time. The single work item,
 * run only when the workflow executes, collects that data and passes it to the Exchange summary
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Activity;
using Ellavan.ADA.Common.ActivitySummaryContainer;
using Ellavan.ADA.Common.HTML;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.ScopeAndTarget;
using Ellavan.ADA.Common.Settings;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel.LicenseModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ScopeNodePropertiesHelper;
using Ellavan.ADA.Workflow;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Reporting;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Time;

internal sealed class ExchangeWorkflowBuilder
{
    public ExchangeWorkflowBuilder(AuditSystemCommonSettings auditSystemCommonSettings,
                                   CommonSettings commonSettings)
    {
        _auditSystemCommonSettings = auditSystemCommonSettings;
        _commonSettings = commonSettings;
    }
    public IWorkflow BuildWorkflow(IEnumerable<ScopeItemWorkflowExecutionResult> taskResults,
                                   ICollectorEventLogger reportingConveyorLogger)
    {
        // The scope results are merged into one result; its status is reported to the conveyor
        // logger right away, and it later decides the collection state given to the summary
        // handler.
        WorkflowComponentExecutionResult reportingResults = ComponentsExecutionResultHelper.AggregateResults(taskResults
            .Select(scopeItemResult => scopeItemResult.ExecutionResult)
            .ToList());

        reportingConveyorLogger.UpdateStatus(SummaryContainerHelper.GetLoggerStatus(reportingResults.Status));

        List<DumpInfo> dumps;
        Repository changesRepository;
        var changesPaths = new List<string>();

        dumps = new List<DumpInfo>();
        Trace.TraceInformation("Files in summary dump directories:");
       
        // Dumps are gathered eagerly while building, so files written after this loop are not
        // included; a missing dump directory makes Directory.GetFiles throw.
        foreach (var taskResult in taskResults)
        {
            changesRepository = RepositoryFactory.CreateStaRepository(_commonSettings.AuditArchive,
                                                                      taskResult.ScopeItem.Name,
                                                                      taskResult.ScopeItem.Id);
            changesPaths.Add(changesRepository.ExchSummaryDumpsDirectory);

            foreach (var summaryDumpFilePath in Directory.GetFiles(changesRepository.ExchSummaryDumpsDirectory))
            {
                Trace.TraceInformation(summaryDumpFilePath);
                dumps.Add(new DumpInfo
                    {
                        DumpPath = summaryDumpFilePath,
                        ItemSettings = taskResult.ScopeItem
                    });
            }
        }

        // Records are read with a retrying binary reader and ordered by ModificationTime under
        // DateTimeComparer; DumpInfoServices.SafeDelete is handed in as the dump removal step, and
        // the binder governs type resolution during deserialization.
        var provider = new SortedDumpsCompletedAuditDataProvider<ADChangeElem, DateTime>(
                            dumps
                          , SerializableCollectionStorageReaderFactory<ADChangeElem>.CreateRetryBinaryReader
                          , item => item.ModificationTime
                          , new DateTimeComparer()
                          , new AdAuditDataDumpInfoUpdater()
                          , DumpInfoServices.SafeDelete
                          , new ADCRDeserializationBinder()
                            );

        // Summary data is handled as a non-initial collection, with the short-term archive path
        // built from the audit archive settings.
        IChangeHandler handler = new ExchangeSummaryHandlerCreator()
              .CreateSummaryHandler(_auditSystemCommonSettings,
                                    SummaryContainerHelper.GetCollectionState(reportingResults),
                                    initialDataCollection: false,
                                    RepositoryHelper.ConstructStaPath(_commonSettings.AuditArchive));

        // Reading and handling are deferred inside the lambda, so no dump is read until the
        // workflow runs this item.
        IWorkItem createSummaryWorkItem = new ActionWorkItem(() =>
                                                            {
                                                                var changes = provider.CollectAuditData();
                                                                handler.Process(changes.Cast<IChange>());
                                                            });

        var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
        workflow.AddWorkItem(createSummaryWorkItem);

        return workflow;
    }
    readonly AuditSystemCommonSettings _auditSystemCommonSettings;
    readonly CommonSettings _commonSettings;
}
