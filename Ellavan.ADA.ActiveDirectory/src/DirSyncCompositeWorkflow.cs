/*
 * Splits AD collection into an immediate phase, which is a single DirSync initial collection, and
 * a deferred phase. Unless `LightweightReportingCollection` is set, the deferred phase runs event
 * collection, the backward analyzer and the AD analyzer. The summary executor always comes last
 * and is the only one given the connection string. All executors log directly to the injected
 * logger.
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

internal sealed class DirSyncCompositeWorkflow : CompositeWorkflowWithDefferedExecutor
{
	private readonly ActiveDirectorySettings _settings;
	private readonly ILogger _logger;
	private readonly string _changeHandlerConnectionString;
	private readonly DataCollectionType _dataCollectionType;
	private readonly AdCollectorSettings _adCollectorSettings;

	public DirSyncCompositeWorkflow(
		ActiveDirectorySettings settings,
		AdCollectorSettings adCollectorSettings,
		ILogger logger,
		string changeHandlerConnectionString,
		DataCollectionType dataCollectionType
	) : base( settings.ScopeSettings.Id, ResourceStrings.GetString( 536770682 ) )
	{
		_settings = settings;
		_adCollectorSettings = adCollectorSettings;
		_logger = logger;
		_changeHandlerConnectionString = changeHandlerConnectionString;
		_dataCollectionType = dataCollectionType;
	}

	protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
	{
		var result = new List<SynchronizedExecutor>();

		// The immediate phase holds only this executor, built with the audit system settings and
		// no extra argument.
		var initialDataCollectionExecutor = new DirSyncWorkflowExecutor( _settings, _settings.AuditSystemSettings, _logger, null );
		result.Add( initialDataCollectionExecutor );

		return result;
	}

	protected override IEnumerable<SynchronizedExecutor> CreateDeferredExecutors()
	{
		var result = new List<SynchronizedExecutor>();

		// A new token source is created per call and shared by the event workflow and the AD
		// analyzer; the backward analyzer and the summary executor receive none.
		var cts = new CancellationTokenSource();

		// With lightweight reporting enabled, the deferred list contains only the summary
		// executor.
		if( !_adCollectorSettings.LightweightReportingCollection )
		{
			var eventCollectorSettingsManager = new EventCollectorSettingsManager(
				_settings.CommonSettings.AuditArchive.ShortTermArchivePath,
				_settings.ScopeSettings.Name
			);

			// The summary variants of both option factories are used here, whereas
			// `AdCollectionWorkflowExecutor` uses the regular `GetOptions`.
			var options = new DcOptionsContainer(
				EventCollectOptionsFactory.GetSummaryCollectorOptions(
					_settings.AuditSystemSettings,
					eventCollectorSettingsManager.GetSettings()
				),
				EventCollectReportingOptionsFactory.GetSummaryCollectorOptions()
			);

			// The fifth argument takes `EventsAnalyzeContinuous` from the collector settings,
			// where the single-process path passes false.
			var collectAdEventsWorkflow = new EventWorkflowExecutor(
				_settings, options, _logger, false, _adCollectorSettings.EventsAnalyzeContinuous, cts
			);
			result.Add( collectAdEventsWorkflow );

			var backwardAnalyzer = new AdBackwardAnalyzerExecutor(
				_settings, _adCollectorSettings, _logger, _dataCollectionType, null );

			result.Add( backwardAnalyzer );

			var adAnalyzer = new AdAnalyzerSynchronizedExecutor(
				_settings, _adCollectorSettings, _logger, _dataCollectionType, cts, null );
			result.Add( adAnalyzer );
		}

		// This executor is added on both branches, so the deferred list is never empty.
		var workflow = new AdSummaryExecutor(
			_settings, _adCollectorSettings, _logger, _changeHandlerConnectionString );

		result.Add( workflow );

		return result;
	}
}
