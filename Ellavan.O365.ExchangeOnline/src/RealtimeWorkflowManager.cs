/*
 * Builds the real-time workflow for one Exchange Online scope as a composite of buffered
 * workflows. The first reads changes from a live audit data provider and buffers them in a new
 * dump file stamped with the current UTC time. It passes them to a cumulative archive handler and
 * a change dump handler. Each dump file already in the data directory gets its own workflow with
 * the same two kinds of handler. Paths come from a RepositoryPathManager built from the scope id
 * and the short-term archive path.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeAuditServices.DomainMetadata;
using Ellavan.O365.ExchangeOnline.Conveyor.AuditCore;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    internal class RealtimeWorkflowManager
    {
        private readonly ExchangeOnlineSettings _settings;
        private readonly RepositoryPathManager _pathManager;
        private readonly ChangeDumpRepositoryManager _cumulativeChangeDumpRepositoryManager;
        private readonly ILogger _logger;

        public RealtimeWorkflowManager(ExchangeOnlineSettings settings, ILogger logger)
        {
            _settings = settings;
            _logger = logger;
            // The path manager is built first because the cumulative dump repository on the next
            // line is rooted at its data path, the same directory that holds the main buffer
            // files.
            _pathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            _cumulativeChangeDumpRepositoryManager = new ChangeDumpRepositoryManager(_pathManager.GetDataPath());
        }

        public IWorkflow CreateWorkflow()
        {
            CompositeWorkflow compositeWorkflow = new CompositeWorkflow();

            // 1. buffer
            var workflowExceptionHandler = new WorkflowExceptionHandler(_logger, _settings.ScopeSettings.Name, CollectorResources.EventSource);

            // One UTC timestamp names both the new buffer file and its matching cumulative change
            // dump file, so the two stay paired by time.
            DateTime now = DateTime.UtcNow;
            Trace.TraceInformation("Creating dump repository with {0}", now);
            var mainRepositoryManager = new BufferRepositoryManager(_pathManager.GetDataPath(), BufferRepositoryManager.MainDumpIdPrefix);
            var dumpFilePath = mainRepositoryManager.CreateFilePath(now);
            Trace.TraceInformation("Dump path = {0}", dumpFilePath);

            var auditDataProvider = GetAuditDataProvider();

            var t = new BinaryBufferedWorkflowBuilder<Change>(
                    dumpFilePath,
                    auditDataProvider,
                    workflowExceptionHandler);

            // The cumulative archive handler is added before the change dump handler, and both are
            // named after the buffer file.
            t.Handlers.Add(CreateCumulativeProcessor(dumpFilePath));
            t.Handlers.Add(CreateChangeDumpHandler(_cumulativeChangeDumpRepositoryManager.CreateFilePath(now)));
            var workflow1 = t.CreateWorkflow();
            
            compositeWorkflow.AddWorkflow(workflow1);

            // Existing buffer files get workflows built without a data provider, unlike the live
            // workflow, and each is added to the composite after it.
            var files = mainRepositoryManager.GetFiles();
            foreach (string file in files)
            {
                Trace.TraceInformation("adding file = {0}", file);

                var bufferedWorkflowBuilder = new BinaryBufferedWorkflowBuilder<Change>(
                    file,
                    workflowExceptionHandler);

                bufferedWorkflowBuilder.Handlers.Add(CreateCumulativeProcessor(file));

                // The change dump file for an existing buffer takes the time that
                // DateTimeFileRepositoryManager.GetFileDateTime returns for that file, not the
                // current time.
                bufferedWorkflowBuilder.Handlers.Add(CreateChangeDumpHandler(_cumulativeChangeDumpRepositoryManager.CreateFilePath(DateTimeFileRepositoryManager.GetFileDateTime(file))));

                compositeWorkflow.AddWorkflow(bufferedWorkflowBuilder.CreateWorkflow());
            }

            return compositeWorkflow;
        }

        /// <summary>
        /// Chooses the audit source from the collector settings stored for the tenant's
        /// organizational unit. The Graph collection type gets an ExchangeOnlineAuditDataProvider.
        /// Any other type gets a MaapiExchangeAuditDataProvider whose repository paths are keyed by
        /// organizational unit and scope id.
        /// </summary>
        private IAuditDataProvider<Change> GetAuditDataProvider()
        {
            Trace.TraceInformation("Getting AuditDataProvider");
            var tenantMetadata = TenantMetadataContainerProvider.GetTenantMetadataContainer(_settings.ScopeSettings, _settings.CommonSettings.AuditArchive.ShortTermArchivePath);

            CloudServices.DataCollectionSettings.ExchangeOnlineCollectorSettings collectorSettings;
            new CloudServices.DataCollectionSettings.ExchangeOnlineCollectorSettingsManager(_settings.CommonSettings.AuditArchive.ShortTermArchivePath, tenantMetadata.OrganizationalUnit)
                .TryLoad(out collectorSettings);
            
            if (collectorSettings.AuditLogDataCollectionType == CloudServices.DataCollectionSettings.AuditLogDataCollectionType.Graph)
                return new ExchangeOnlineAuditDataProvider(_settings.ScopeSettings.Id, _settings.CommonSettings.AuditArchive.ShortTermArchivePath, _logger);
            else
            {
                var expchRepositoryManager = new ExchangeMaapiRepositoryPathManager(tenantMetadata.OrganizationalUnit, _settings.ScopeSettings.Id);
                return new MaapiExchangeAuditDataProvider(
                        tenantMetadata.OrganizationalUnit,
                        expchRepositoryManager,
                        _settings.ScopeSettings.Id,
                        _settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                        _settings,
                        _logger);
            }
        }

        private static AuditDataHandler<Change> CreateChangeDumpHandler(string filePath)
        {
            // The handler name is the change dump prefix followed by the file name without
            // extension, and changes are written with a binary serializer.
            return new AuditDataStorageHandler<Change>(filePath, new BinarySerializer<Change>()) { Name = CollectorResources.ChangeDumpHandlerNamePrefix + Path.GetFileNameWithoutExtension(filePath)};
        }

        /// <summary>
        /// Names the archive handler "cumulative_" plus the file name without extension, so a
        /// buffer file abc.bin yields cumulative_abc; each call builds a new session and a
        /// converter for the product id.
        /// </summary>
        private AuditDataHandler<Change> CreateCumulativeProcessor(string fileName)
        {
            string prefix = "cumulative_";
            return AuditDataHandlerFactory.CreateAuditArchiveHandler<Change>(prefix + Path.GetFileNameWithoutExtension(fileName), CreateSession(_settings), new ExchangeOnlineChangeToNodeConverter(_settings.CommonSettings.Meta.ProductId));
        }

        private static Session CreateSession(ExchangeOnlineSettings settings)
        {
            // Copies the audit system, container, product and scope identity from the settings
            // into the session passed to the archive handler.
            return new Session
            {
                AuditSystem = settings.AuditSystemSettings.Id,
                ManagedObjectName = settings.AuditSystemSettings.ContainerName,
                ManagedObject = settings.AuditSystemSettings.ContainerId,
                ProductId = settings.CommonSettings.Meta.ProductId,
                AuditItemType = settings.ScopeSettings.Type,
                AuditItemValue = settings.ScopeSettings.Name
            };
        }
    }
}
