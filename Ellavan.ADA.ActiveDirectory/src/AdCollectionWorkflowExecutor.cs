/*
 * Builds the list of synchronized executors for one Active Directory collection run. When
 * `RunInSingleProcess` is set, the list holds five executors in order: DirSync initial collection,
 * event collection, AD analyzer, backward analyzer and a legacy single-process executor. Otherwise
 * it holds only the AD analyzer. Every executor built in one call shares a single composite
 * logger. The change-handler connection string goes to exactly one executor: the legacy one in
 * single-process mode, or the analyzer otherwise.
 */
using System.Collections.Generic;

using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

internal sealed class AdCollectionWorkflowExecutor : CompositeWorkflowExecutor
{
	private readonly ILogger _logger;
	private readonly ActiveDirectorySettings _settings;
	private readonly AdCollectorSettings _adCollectorSettings;
	/// <summary>
	/// Passed on unchanged; which executor receives it depends on the `RunInSingleProcess` branch
	/// in `CreateExecutors`.
	/// </summary>
	private readonly string _changeHandlerConnectionString;
	private readonly DataCollectionType _dataCollectionType;

	public AdCollectionWorkflowExecutor(
		ActiveDirectorySettings settings,
		AdCollectorSettings adCollectorSettings,
		ILogger logger,
		string changeHandlerConnectionString,
		DataCollectionType dataCollectionType
	) : base( settings.ScopeSettings.Id, ResourceStrings.GetString( 536770301 ) )
	{
		_settings = settings;
		_adCollectorSettings = adCollectorSettings;
		_logger = logger;
		_changeHandlerConnectionString = changeHandlerConnectionString;
		_dataCollectionType = dataCollectionType;
	}

	protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
	{
		List<SynchronizedExecutor> result = new List<SynchronizedExecutor>();

		// A fresh `MemoryLogger` is created on each call, so records from one executor list are
		// not mixed with those of an earlier call.
		ILogger memoryLogger = new MemoryLogger();
		// The composite forwards each record both to the in-memory logger and to the injected
		// logger wrapped in `SilencedLogger`.
		ILogger logger = new CompositeLoger( new ILogger[] { memoryLogger, new SilencedLogger( _logger ) } );

		// The setting is read once per call, so the shape of the returned list is fixed at
		// creation time.
		if( _adCollectorSettings.RunInSingleProcess )
		{
			var initialDataCollectionExecutor = new DirSyncWorkflowExecutor(
				_settings,
				_settings.AuditSystemSettings,
				logger,
				null
			);
			result.Add( initialDataCollectionExecutor );

			// Event Collector
			var eventCollectorSettingsManager = new EventCollectorSettingsManager(
				_settings.CommonSettings.AuditArchive.ShortTermArchivePath,
				_settings.ScopeSettings.Name
			);

			// Event collector settings are loaded from the scope's folder under the short-term
			// archive path before the options are built from them.
			EventCollectorSettings eventCollectorSettings = eventCollectorSettingsManager.GetSettings();

			var options = new DcOptionsContainer(
				EventCollectOptionsFactory.GetOptions(
					_settings.AuditSystemSettings,
					eventCollectorSettings
				),
				EventCollectReportingOptionsFactory.GetOptions()
			);

			// No cancellation token source is given here, unlike the deferred event workflow in
			// `DirSyncCompositeWorkflow`, which shares one with the analyzer.
			var collectAdEventsWorkflow = new EventWorkflowExecutor(
				_settings,
				options,
				logger,
				false,
				false,
				null
			);
			result.Add( collectAdEventsWorkflow );

			var adAnalyzer = new AdAnalyzerSynchronizedExecutor(
				_settings,
				_adCollectorSettings,
				logger,
				_dataCollectionType,
				null,
				null
			);
			result.Add( adAnalyzer );

			var backwardAnalyzer = new AdBackwardAnalyzerExecutor(
				_settings,
				_adCollectorSettings,
				logger,
				_dataCollectionType,
				null
			);
			result.Add( backwardAnalyzer );

			// Only this executor receives the connection string in single-process mode; the
			// analyzer above gets null in that slot.
			var legacyExecutor = new AdLegacySingleProcessSynchronizedExecutor(
				_settings, logger, _changeHandlerConnectionString );

			result.Add( legacyExecutor );
		}
		else
		{
			// In multi-process mode the analyzer runs alone and takes the connection string itself
			// as its last argument.
			var adAnalyzer = new AdAnalyzerSynchronizedExecutor(
				_settings,
				_adCollectorSettings,
				logger,
				_dataCollectionType,
				null,
				_changeHandlerConnectionString
			);
			result.Add( adAnalyzer );
		}

		return result;
	}

	protected override IWorkflow CreateWorkflow()
	{
		return new Ellavan.Auditing.Workflow.Workflow( true );
	}
}
