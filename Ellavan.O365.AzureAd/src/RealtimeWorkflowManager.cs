/*
 * Builds the real-time collection workflow for one scope. CreateCommonWorkflow makes a composite
 * with two parts. First comes a buffered workflow that pulls changes from RealTimeProvider into a
 * new buffer file stamped with the current UTC time. Then comes one workflow for each buffer file
 * found in the data folder. Each buffered workflow gets two handlers: one sends converted changes
 * to the audit archive, the other stores summary data in a change-dump file matching the buffer
 * file's time. The path manager and change-dump manager are built once in the constructor from the
 * scope id and the short-term archive path.
 */
using System;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.Workflow;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd
{
    internal class RealtimeWorkflowManager
    {
        private readonly AzureAdSettings _settings;
        private readonly RepositoryPathManager _pathManager;
        private readonly ChangeDumpRepositoryManager _changeDumpRepositoryManager;
        private readonly RealTimeCollectionSettings _realtimeCollectionSettings;
        private readonly ILogger _logger;

        public RealtimeWorkflowManager(AzureAdSettings settings, RealTimeCollectionSettings realtimeCollectionSettings, ILogger logger)
        {
            _settings = settings;
            _realtimeCollectionSettings = realtimeCollectionSettings;
            _logger = logger;
            _pathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            _changeDumpRepositoryManager = new ChangeDumpRepositoryManager(_pathManager.GetDataPath());
        }

        public IWorkflow CreateWorkflow()
        {
            // One exception handler is shared by every workflow in the composite, so errors are
            // all reported under this scope's name and event source.
            var handler = new Workflow.AzureAdExceptionHandler(_logger, _settings.ScopeSettings.Name, AzureAdResources.CollectorResources.EventSource);

            var compositeWorkflow = new CompositeWorkflow();

            compositeWorkflow.AddWorkflow(CreateCommonWorkflow(handler));

            return compositeWorkflow;
        }

        private IWorkflow CreateCommonWorkflow(AzureAdExceptionHandler exHandler)
        {
            var workflow = new CompositeWorkflow();

            // The time is captured once so the new buffer file and its change-dump file get the
            // same timestamp.
            DateTime currentTime = DateTime.UtcNow;

            System.Diagnostics.Trace.TraceInformation(@"Data Collector current time UTC (CreateCommonWorkflow): {0}", currentTime);

            var bufferRepositoryManager = new BufferRepositoryManager(_pathManager.GetDataPath(), "RealTime");

            var fullPath = bufferRepositoryManager.CreateFilePath(currentTime);
            System.Diagnostics.Trace.TraceInformation(@"CreateCommonWorkflow Data file Path: {0}", fullPath);

            var bufferWorkflow = new BinaryBufferedWorkflowBuilder<AzureAdChange>(fullPath, GetAuditDataProvider(), exHandler);

            bufferWorkflow.Handlers.Add(AuditLogActivityStateHandler(fullPath));
            // The dump file is named from the same currentTime as the buffer file, which pairs the
            // two.
            bufferWorkflow.Handlers.Add(CreateStorageHandlerWithExclusion(_changeDumpRepositoryManager.CreateFilePath(currentTime), _realtimeCollectionSettings));

            workflow.AddWorkflow(bufferWorkflow.CreateWorkflow());

            foreach (var file in bufferRepositoryManager.GetFiles())
            {
                System.Diagnostics.Trace.TraceInformation(@"CreateCommonWorkflow Processing buffer file: {0}", file);

                // Built without a data provider, unlike the buffered workflow above, and given an
                // existing buffer file.
                var saveWorkflow = new BinaryBufferedWorkflowBuilder<AzureAdChange>(file, exHandler);

                saveWorkflow.Handlers.Add(AuditLogActivityStateHandler(file));
                // The time comes back from the buffer file's name through GetFileDateTime, so each
                // file's summary goes to the dump file for its own time rather than the current
                // one.
                saveWorkflow.Handlers.Add(CreateStorageHandlerWithExclusion(_changeDumpRepositoryManager.CreateFilePath(DateTimeFileRepositoryManager.GetFileDateTime(file)), _realtimeCollectionSettings));

                workflow.AddWorkflow(saveWorkflow.CreateWorkflow());
            }

            return workflow;
        }

        private IAuditDataProvider<AzureAdChange> GetAuditDataProvider()
        {
            System.Diagnostics.Trace.TraceInformation("GetAuditDataProvider");

            return new RealTimeProvider(
                _settings.ScopeSettings,
                _realtimeCollectionSettings,
                _settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                _logger);
        }

        /// <summary>
        /// Wraps the binary storage handler in DelayedAuditDataExclusionHandler, which gets the
        /// real-time settings. The name is "Summary " plus the file name without extension, for
        /// example "Summary abc" for "abc.bin".
        /// </summary>
        private static AuditDataHandler<AzureAdChange> CreateStorageHandlerWithExclusion(string fileName, RealTimeCollectionSettings settings)
        {
            var originalHandler = new AuditDataStorageHandler<AzureAdChange>(fileName, new BinarySerializer<AzureAdChange>())
            {
                Name = @"Summary " + Path.GetFileNameWithoutExtension(fileName)
            };

            return new DelayedAuditDataExclusionHandler(originalHandler, settings);
        }

        private AuditDataHandler<AzureAdChange> AuditLogActivityStateHandler(string fileName)
        {
            var label = @"Save data " + Path.GetFileNameWithoutExtension(fileName);
            var session = GetSession(_settings);

            return new DelayedAuditDataAuditCoreHandler(
                AuditDataHandlerFactory.CreateAuditArchiveHandler(label,
                    session,
                    new AzureADChangeToNodeConverter(_settings.CommonSettings.Meta.ProductId, new AzureAdConverterOptions
                    {
                        IncludeOrigination = true
                    })));

        }

        /// <summary>
        /// Maps settings to the archive session: the audit system id, the container name and id as
        /// the managed object, the product id, and the scope's type and name as the audited item.
        /// </summary>
        private static Session GetSession(AzureAdSettings settings)
        {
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
