/*
 * Assembles the workflow for a backward Group Policy analysis. The constructor opens the scope's
 * repository and loads the remote collector settings from its real-time directory. CreateWorkflow
 * first adds a collector work item that feeds changes from the native backward provider into a
 * deferred conveyor, and then a step that deletes the AD report dump. Only when a status path is
 * set does it also add a status item and a service records retention item.
 */
using System;
using Ellavan.ADA.GroupPolicy.ChangeProviders;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.Pockets;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.Common;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using System.IO;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpBackwardAnalyzerWorkflowManager
    {
        private readonly GroupPolicySettings settings;
        private readonly AdCollectorSettings localADCollectorSettings;
        private readonly CollectorSettings remoteADCollectorSettings;
		private readonly Repository remoteCollectorRepository;
		private readonly string workflowStatusPath;
        private readonly DataCollectionType dataCollectionType;
        private readonly ICancellationTokenSource cancellationToken;
        private readonly ILogger logger;

        public GpBackwardAnalyzerWorkflowManager(GroupPolicySettings settings,
                                                AdCollectorSettings adCollectorSettings,                                                
                                                ILogger logger,
                                                DataCollectionType dataCollectionType,
                                                ICancellationTokenSource cancellationToken,
                                                string statusPath = null)
        {
            this.settings = settings;
            this.localADCollectorSettings = adCollectorSettings;
            this.remoteCollectorRepository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
            this.dataCollectionType = dataCollectionType;
            this.cancellationToken = cancellationToken;
            this.logger = logger;
            this.workflowStatusPath = statusPath;
            CollectorSettingsManager remoteAdData = new CollectorSettingsManager(remoteCollectorRepository.RealTimeDirectory);
            this.remoteADCollectorSettings = remoteAdData.LoadCollectorSettings();
        }

		public IWorkflow CreateWorkflow()
		{
			Auditing.Workflow.Workflow workflow = new Auditing.Workflow.Workflow(true);

			BackwardPocketFactory pocketFactory = new BackwardPocketFactory(this.remoteCollectorRepository);

			NativeBackwardChangeProvider cp = new NativeBackwardChangeProvider(this.settings, this.remoteCollectorRepository, pocketFactory.CreatePocketReader(), this.logger);

			IProviderChangeCollector collector = CreateCollectorInstance(cp);

			var converterFactory = new GpBackwardAnalyzerConveyorFactory(this.settings, dataCollectionType, logger);

			// The conveyor factory is called only through this delegate, so the handler chain is
			// built when LazyHandler invokes it, not here.
			Ellavan.ADA.Workflow.IChangeHandler converter = new LazyHandler(() => converterFactory.GetConveyor());

			// The native provider is both passed into the collector and wrapped with the collector
			// item, so both refer to one provider instance.
			workflow.AddWorkItem(new DisposableWorkitem(cp, new CollectorWorkItem(collector, converter)));
			workflow.AddWorkItem(new ActionWorkItem(() => DeleteAdReportDump()));

			// With a null or empty status path, the workflow ends after the dump deletion.
			if (String.IsNullOrEmpty(workflowStatusPath))
				return workflow;

			// The logger is cast to ILoggerReader, so a logger given together with a status path
			// must implement it, or the cast throws InvalidCastException.
			IWorkItem statusWorkItem = StatusActionFactory.CreateStatusWorkItem(
				(ILoggerReader)this.logger, workflowStatusPath, this.settings.ScopeSettings.Name, Common.Logging.ChangeProviderType.BackwardADAnalyzer, null, true);
			workflow.AddWorkItem(statusWorkItem);

			IWorkItem serviceRecordsRetention = ServiceRecordsRetentionFactory.CreateWorkItem(this.settings, remoteCollectorRepository.ServiceRecordsDirectory,
				Common.Resources.UntranslatableRes.ServiceRecordsFileBackwardAdAnalyzer);
			workflow.AddWorkItem(serviceRecordsRetention);

			return workflow;
		}

		private void DeleteAdReportDump()
		{
			// Any exception while deleting is traced and swallowed, so a leftover dump never stops
			// the workflow.
			try
			{
				string file = Path.Combine(remoteCollectorRepository.RealTimeDirectory, UntranslatableRes.AdReportDumpFileName);
				if (File.Exists(file))
					FileHelper.DeleteFileSafe(file);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("Can't remove report dump file {0}.\n{1}", UntranslatableRes.AdReportDumpFileName, ex);
			}
		}

		private IProviderChangeCollector CreateCollectorInstance(NativeBackwardChangeProvider backwardChangeProvider)
        {
            // The collector receives the remote settings loaded from the repository, the local
            // settings from the caller and the native provider.
            GpBackwardAnalyzerChangeProvider collector = new GpBackwardAnalyzerChangeProvider(this.remoteADCollectorSettings, this.settings,
              this.localADCollectorSettings, this.remoteCollectorRepository, this.logger, backwardChangeProvider, dataCollectionType, cancellationToken);

            return collector;
        }
    }
}
