/*
 * Builds the summary report workflow for one container. It collects change dump files from every
 * scope's data path and composes a CompositeWorkflow with three stages added in order. First, old
 * summary buffer files and the context file are deleted. Next, AzureAdChange records from the
 * dumps are streamed in modification-time order through a buffer into a reporting handler. Last,
 * the consumed dumps are deleted. The internal CreateWorkflow overload takes a dump factory, so
 * the dump source can be replaced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Reporting;
using Ellavan.O365.AzureAd.Workflow.Managers;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
	public class SummaryContainerWorkflowManager
	{
		private readonly CommonContainerConfiguration _containerConfiguration;
		/// <summary>
		/// Path manager for container-level locations: the summary data folder and the email
		/// working directory.
		/// </summary>
		private readonly RepositoryContainerPathManager _containerPathManager;

		private ICollectorEventLogger _logger;

		public SummaryContainerWorkflowManager(CommonContainerConfiguration containerConfiguration, ICollectorEventLogger logger)
		{
			_containerConfiguration = containerConfiguration;
			_logger = logger;
			_containerPathManager = new RepositoryContainerPathManager(_containerConfiguration.AuditSystemSettings.ContainerId, _containerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
		}

		/// <summary>
		/// Public entry point that uses GetAzureAdDumps as the dump source.
		/// </summary>
		public IWorkflow CreateWorkflow(bool errors)
		{
			return CreateWorkflow(GetAzureAdDumps, errors);
		}

		/// <summary>
		/// Lists the files in each scope's change dump repository and pairs every path with its
		/// scope settings. For example, two scopes holding 3 and 0 files yield 3 DumpInfo items. No
		/// scopes or no files yield an empty list.
		/// </summary>
		protected IEnumerable<DumpInfo> GetAzureAdDumps()
		{
			var dumpItems = new List<DumpInfo>();
			foreach (var scopeCommonSetting in _containerConfiguration.ScopeCommonSettings)
			{
				var scopePathManager = new RepositoryPathManager(scopeCommonSetting.Id, _containerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
				var dumpRepository = new ChangeDumpRepositoryManager(scopePathManager.GetDataPath());
				dumpRepository.GetFiles().ToList().ForEach(d => dumpItems.Add(new DumpInfo { DumpPath = d, ItemSettings = scopeCommonSetting }));
			}

			return dumpItems;
		}

		internal IWorkflow CreateWorkflow(Func<IEnumerable<DumpInfo>> dumpsFactory, bool errors)
		{
			Trace.TraceInformation("Creating container workflow");

			// Captured once and used only to name the new buffer file.
			var now = DateTime.UtcNow;

			var dumps = new List<DumpInfo>();

			// The factory is called once, and its output is copied into a list shared by the data
			// provider, the tracing and the final delete stage.
			dumps.AddRange(dumpsFactory());

			Trace.TraceInformation("Old report data deleting...");

			dumps.ForEach(d => Trace.TraceInformation(d.DumpPath));

			var container = new CompositeWorkflow();

			var summaryDataPath = _containerPathManager.GetSummaryDataPath();
			// The buffer manager works with files under the summary data path that carry
			// EmailRealtimeChangedUsersPrefix; the context path creator builds paths in the same
			// folder.
			var bufferManager = new BufferRepositoryManager(summaryDataPath, NameConstants.EmailRealtimeChangedUsersPrefix);
			var contextPathCreator = new BufferContextPathCreator(summaryDataPath);

			// Added first, before the buffered reporting stage. The list of files it deletes is
			// fixed when this method runs, not when the stage executes.
			IWorkflow oldSummaryDataDeleteWorkflow = CreateOldSummaryDataDeleteWorkflow(bufferManager, contextPathCreator, NameConstants.SummaryReportChangedUsersPrefix);

			container.AddWorkflow(oldSummaryDataDeleteWorkflow);

			// The provider reads each dump with a retrying binary reader and orders records by
			// Subject.ModificationTime using DateTimeComparer; read errors go to
			// AzureAdExceptionHandler with no managed-object name.
			var bufferWorkflowBuilder = new BinaryBufferedWorkflowBuilder<AzureAdChange>(
				bufferManager.CreateFilePath(now),
				contextPathCreator,
				new SortedDumpsCompletedAuditDataProvider<AzureAdChange, DateTime>(
					dumps,
					SerializableCollectionStorageReaderFactory<AzureAdChange>.CreateRetryBinaryReader,
					to => to.Subject.ModificationTime,
					new DateTimeComparer(),
					new AzureAuditDataDumpInfoUpdater(),
					DumpInfoServices.SafeDelete),
				errorHandler: new AzureAdExceptionHandler(_logger, managedObjectName: null, source: CollectorResources.EventSource));

			// IncludeOrigination from the container settings decides whether the converter
			// includes origination data in the report nodes.
			AzureAdContainerSettings settings = AzureAdContainerSettingsManager.GetSettings(_containerConfiguration.AuditSystemSettings.ContainerId, _containerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
			var converter = new AzureADChangeToNodeConverter(_containerConfiguration.CommonSettings.Meta.ProductId, new AzureAdConverterOptions { IncludeOrigination = settings.IncludeOrigination });

			ReportingHandlerFactory reportingHandlerFactory = new ReportingHandlerFactory();
			// The errors flag from the caller is passed into the reporting handler together with
			// the summary prefix and the email working directory.
			AuditDataHandler<AzureAdChange> reportingHandler = reportingHandlerFactory.CreateReportingHandler(_containerConfiguration.AuditSystemSettings,
				_containerConfiguration.CommonSettings,
				converter,
				NameConstants.SummaryReportChangedUsersPrefix,
				_containerPathManager.GetEmailWorkingDirectory(),
				errors);

			bufferWorkflowBuilder.Handlers.Add(reportingHandler);

			container.AddWorkflow(bufferWorkflowBuilder.CreateWorkflow());

			Trace.TraceInformation("Old report data deleted");

			dumps.ForEach(d => Trace.TraceInformation(d.DumpPath));

			// Added after the reporting stage; it deletes every dump in the shared list with
			// SafeDelete.
			container.AddWorkflow(new Auditing.Workflow.Workflow(new ActionWorkItem(() => DumpInfoServices.SafeDelete(dumps)), true));

			return container;
		}

		/// <summary>
		/// Queues a deletion of the buffer files found at call time, but only if there are any. It
		/// always queues a deletion of the context file named by fileName.
		/// </summary>
		private static Auditing.Workflow.Workflow CreateOldSummaryDataDeleteWorkflow(BufferRepositoryManager bufferManager, IBufferContextPathCreator contextPathCreator, string fileName)
		{
			var oldDataDeleteWorkflow = new Auditing.Workflow.Workflow(true);

			var oldSummaryFiles = bufferManager.GetFiles();

			if (oldSummaryFiles.Count > 0)
			{
				Trace.TraceInformation("Following files will be deleted");
				oldSummaryFiles.ToList().ForEach(f => Trace.TraceInformation(f));

				oldDataDeleteWorkflow.AddWorkItem(new ActionWorkItem(() =>
				{
					oldSummaryFiles.ToList().ForEach(FileHelper.DeleteFileSafe);
				}));
			}

			oldDataDeleteWorkflow.AddWorkItem(new ActionWorkItem(() =>
			{
				FileHelper.DeleteFileSafe(contextPathCreator.CreatePath(fileName));
			}));

			return oldDataDeleteWorkflow;
		}
	}
}
