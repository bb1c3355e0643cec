/*
 * Builds the summary workflow that replays stored AzureAD change dumps into reporting.
 * CreateWorkflow gathers the dump list once and then chains four steps into one composite
 * workflow: cleanup of leftover buffer files, a buffered pass that reads the dumps ordered by
 * modification time and feeds a reporting handler, deletion of the loaded dumps, and a status
 * record. The dump folder and the buffer folder are both derived from the scope id and the
 * short-term archive path.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAd.Workflow.Managers;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAdResources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class SummaryWorkflowManager
    {
        private readonly AzureAdSettings configuration;
        private readonly ILogger logger;
        private readonly RepositoryPathManager _repositoryPath;
        private readonly WorkflowResultStatusManager statusManager;

        public SummaryWorkflowManager(
            AzureAdSettings configuration,
            ILogger logger,
            WorkflowResultStatusManager statusManager)
        {
            this.configuration = configuration;
            this.logger = logger;
            this.statusManager = statusManager;
            // Data folder keyed by scope id under the short-term archive path; dump discovery and
            // the reporting handler both use it.
            _repositoryPath = new RepositoryPathManager(configuration.ScopeSettings.Id, configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
        }

        public IWorkflow CreateWorkflow()
        {
            // Public entry point: binds the real dump source and an exception handler tagged with
            // the scope name and event source.
            var handler = new AzureAdExceptionHandler(logger, configuration.ScopeSettings.Name, CollectorResources.EventSource);
            return CreateWorkflow(GetAzureAdDumps, handler);
        }

        /// <summary>
        /// Wraps each file found by ChangeDumpRepositoryManager in a DumpInfo that carries the
        /// scope settings; an empty folder yields an empty list.
        /// </summary>
        protected IEnumerable<DumpInfo> GetAzureAdDumps()
        {
            var manager = new ChangeDumpRepositoryManager(_repositoryPath.GetDataPath());
            var result = new List<DumpInfo>();
            manager
                .GetFiles()
                .ToList()
                .ForEach(f => result.Add(new DumpInfo { DumpPath = f, ItemSettings = configuration.ScopeSettings }));
            return result;
        }

        /// <summary>
        /// Takes the dump source and exception handler as parameters, so a caller can supply a
        /// different dump list or handler.
        /// </summary>
        internal IWorkflow CreateWorkflow(Func<IEnumerable<DumpInfo>> dumpCollector, IWorkflowExceptionHandler exceptionHandler)
        {
            Trace.TraceInformation("Starting to create summary workflow.");

            // Taken once at build time; it names the new buffer file.
            var startingTime = DateTime.UtcNow;

            var dumpsInfoList = new List<DumpInfo>();

            // Dumps are listed now, while building, so the processing pass and the final deletion
            // act on the same set.
            dumpsInfoList.AddRange(dumpCollector());

            Trace.TraceInformation("Loaded dumps ready to process");

            dumpsInfoList.ForEach(dump => Trace.TraceInformation(dump.DumpPath));

            var workflow = new CompositeWorkflow();

            var bufferPath = new RepositoryPathManager(
                    configuration.ScopeSettings.Id,
                    configuration.CommonSettings.AuditArchive.ShortTermArchivePath)
                .GetDataPath();

            var bufferRepository = new BufferRepositoryManager(bufferPath, RegistryConstants.SummaryWorkflowBufferPrefix);

            var bufferContextPathCreator = new BufferContextPathCreator(bufferPath);

            // Cleanup is added before the buffered pass, so leftover buffers go before new ones
            // are written.
            var cleanupBuffersWorkflow = CreateCleanupBuffersWorkflow(bufferRepository, bufferContextPathCreator, RegistryConstants.SummaryWorkflowDumpDeserializationPath);
            workflow.AddWorkflow(cleanupBuffersWorkflow);

            var bufferDumpPath = bufferRepository.CreateFilePath(startingTime);
            // Reads each dump with a retrying binary reader and orders changes by
            // Subject.ModificationTime through DateTimeComparer; the updater and SafeDelete handle
            // per-dump bookkeeping and removal.
            var dataProvider = new SortedDumpsCompletedAuditDataProvider<AzureAdChange, DateTime>(
                dumpsInfoList,
                SerializableCollectionStorageReaderFactory<AzureAdChange>.CreateRetryBinaryReader,
                crt => crt.Subject.ModificationTime,
                new DateTimeComparer(),
                new AzureAuditDataDumpInfoUpdater(),
                DumpInfoServices.SafeDelete);

            var externalWorkflowBuilder = new BinaryBufferedWorkflowBuilder<AzureAdChange>(
                bufferDumpPath,
                bufferContextPathCreator,
                dataProvider,
                exceptionHandler);

            var containerSettings = AzureAdContainerSettingsManager.GetSettings(
                configuration.AuditSystemSettings.ContainerId,
                configuration.CommonSettings.AuditArchive.ShortTermArchivePath);

            var nodeConverter = new AzureADChangeToNodeConverter(configuration.CommonSettings.Meta.ProductId,
                                            new AzureAdConverterOptions
                                            {
                                                IncludeOrigination = containerSettings.IncludeOrigination
                                            });

            // The logger must also implement ILoggerReader, or this cast throws
            // InvalidCastException. Whether any Success or Failure record exists becomes the
            // factory's last argument.
            var wfIds = ((ILoggerReader)logger).GetRecords(status => status.Status == Status.Failure || status.Status == Status.Success)
                .Select(status => status.Message);
            var handler = (new Reporting.ReportingHandlerFactory()).CreateReportingHandler(configuration.AuditSystemSettings, configuration.CommonSettings,
                nodeConverter, RegistryConstants.SummaryWorkflowDumpDeserializationPath, _repositoryPath.GetDataPath(), wfIds.Any());
            externalWorkflowBuilder.Handlers.Add(handler);

            workflow.AddWorkflow(externalWorkflowBuilder.CreateWorkflow());

            Trace.TraceInformation("Loaded dumps deleted in case of FAILURE.");
            dumpsInfoList.ForEach(dump => Trace.TraceInformation(dump.DumpPath));

            // Deletes every dump listed at build time, then records a status whose technical
            // message uses local time.
            workflow.AddWorkflow(new Auditing.Workflow.Workflow(new ActionWorkItem(() => dumpsInfoList.SafeDelete())));
            workflow.AddWorkflow(new Auditing.Workflow.Workflow(CompositeExecutorHelper.CreateStatusWorkItem(statusManager, (ILoggerReader)logger,
                () => string.Format(CollectorResources.SummaryWorkflowTechMessageFormat, DateTime.Now))));

            return workflow;
        }

        /// <summary>
        /// Builds a workflow, constructed with true, that deletes the buffer files present at build
        /// time and the deserialization context file.
        /// </summary>
        private static Auditing.Workflow.Workflow CreateCleanupBuffersWorkflow(
            BufferRepositoryManager bufferManager,
            IBufferContextPathCreator bufferContextPathCreator,
            string bufferDeserializationPath)
        {
            var cleanupBuffersWorkflow = new Auditing.Workflow.Workflow(true);

            var bufferFiles = bufferManager.GetFiles();
            // The file list is a snapshot taken while building; buffer files created later are not
            // deleted by this step.
            if (bufferFiles.Count > 0)
            {
                Trace.TraceInformation(@"Deleting existing buffer files");
                bufferFiles.ToList().ForEach(file => Trace.TraceInformation(file));
                cleanupBuffersWorkflow.AddWorkItem(new ActionWorkItem(
                    () => bufferFiles.ToList().ForEach(FileHelper.DeleteFileSafe)));
            }

            // The context file delete is always queued, even when no buffer files were found.
            cleanupBuffersWorkflow.AddWorkItem(new ActionWorkItem(
                () => FileHelper.DeleteFileSafe(bufferContextPathCreator.CreatePath(bufferDeserializationPath))));

            return cleanupBuffersWorkflow;
        }
    }
}
