/*
 * Builds the backward AD analyzer workflow for one scope. A NativeBackwardChangeProvider reads the
 * backward pocket, which the real-time AD analyzer workflow writes to. The provider feeds a
 * BackwardAnalyzerChangeProvider collector, and that collector hands changes to a handler from
 * ChangeHandlerFactory, created for the given data collection type. After the collector's work
 * item comes an action that deletes the AD report dump file. When a status path is given, status
 * and service-records retention items are added after that. Unlike the real-time manager, this
 * manager never saves the collector settings it loads.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryModules;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Settings.Compatibility;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.Pockets;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
// Ellavan.ADA.Common (011) has an IChangeHandler too (the LDAP entry handlers); the change handlers here are 026's.
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;
using HandlerImpl = ChangeHandlerFactory;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class AdBackwardAnalyzerWorkflowManager
    {
        private readonly ActiveDirectorySettings settings;
        private readonly AdCollectorSettings adCollectorSettings;
        private readonly CollectorSettings collectorSettings;
        private readonly Repository repository;
        private readonly string statusPath;
        private readonly DataCollectionType dataCollectionType;
        private readonly ILogger logger;


        /// <summary>
        /// The settings manager is only a local in the constructor; the collector settings are read
        /// once and never written back from this class.
        /// </summary>
        public AdBackwardAnalyzerWorkflowManager(ActiveDirectorySettings settings, AdCollectorSettings adCollectorSettings, ILogger logger, DataCollectionType dataCollectionType, string statusPath = null)
        {
            this.settings = settings;
            this.adCollectorSettings = adCollectorSettings;
            this.repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
            this.dataCollectionType = dataCollectionType;
            this.logger = logger;
            this.statusPath = statusPath;

            var collectorSettingsManager = new CollectorSettingsManager(repository.RealTimeDirectory);
            collectorSettings = collectorSettingsManager.LoadCollectorSettings();
        }


        public IWorkflow CreateWorkflow()
        {
            var result = new Ellavan.Auditing.Workflow.Workflow(true);
            var inputPockets = new BackwardPocketFactory(repository);
            // Reads the backward pocket through a reader built from the same repository that the
            // real-time workflow's backward writer uses.
            var changeProvider = new NativeBackwardChangeProvider(settings, repository, inputPockets.CreatePocketReader(), logger);
            var collector = CreateContiniousCollector(changeProvider);
            var dataHandlerImpl = new HandlerImpl(settings, dataCollectionType, logger);
            // The handler is built on first use, with the dataCollectionType given to the
            // constructor.
            IChangeHandler lazyDataHandler = new LazyHandler(() => dataHandlerImpl.CreateChangeHandler());

            var workItem = new CollectorWorkItem(collector, lazyDataHandler);
            // The provider is wrapped together with its work item, so it is tied to that item's
            // lifetime.
            result.AddWorkItem(new DisposableWorkitem(changeProvider, workItem));

            // Removes the report dump in the real-time directory after the collector's item; a
            // missing file is skipped.
            result.AddWorkItem(new ActionWorkItem(()=>
                {
                    try
                    {
                        var reportDumpPath = Path.Combine(repository.RealTimeDirectory, UntranslatableRes.AdReportDumpFileName);
                        
                        if (File.Exists(reportDumpPath))
                        {
                            FileHelper.DeleteFileSafe(reportDumpPath);
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are only traced, so a failed delete does not stop the workflow.
                        Trace.TraceError("Can't delete {0} {1}", UntranslatableRes.AdReportDumpFileName, e);
                    }

                }));

            // A null or empty statusPath skips both the status item and the service-records item;
            // the logger must also implement ILoggerReader for the cast below.
            if (!string.IsNullOrEmpty(statusPath))
            {
                var updateStatusWorkItem = StatusActionFactory.CreateStatusWorkItem((ILoggerReader)logger, statusPath, settings.ScopeSettings.Name, ChangeProviderType.ActiveDirectoryAnalyzer);
                result.AddWorkItem(updateStatusWorkItem);

                var serviceRecordsWorkItem = ServiceRecordsRetentionFactory.CreateWorkItem(settings, repository.ServiceRecordsDirectory, UntranslatableRes.ServiceRecordsFileBackwardAdAnalyzer);
                result.AddWorkItem(serviceRecordsWorkItem);
            }

            return result;
        }

        private IProviderChangeCollector CreateContiniousCollector(NativeBackwardChangeProvider providerWrapper)
        {
            // Uses the collector settings loaded in the constructor together with the backward
            // change provider.
            return new BackwardAnalyzerChangeProvider(collectorSettings, settings, adCollectorSettings, repository, logger, providerWrapper);
        }

        
    }
}
