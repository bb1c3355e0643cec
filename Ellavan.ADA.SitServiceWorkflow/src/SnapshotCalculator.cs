/*
 * Loads risk calculations from an SQL command and splits them into object-level processors and
 * attribute-scope handlers. Both groups are exposed as one timed read context handler through
 * which the caller feeds rows. Afterwards SetSnapshotTime traces the timings, lets each enabled
 * scope handler process the snapshot into the determined storages, and writes the enabled
 * calculations' results as an XML file in the temp directory. GetReadContextHandler must be called
 * first, because SetSnapshotTime does nothing while the context is null. Errors in building and
 * finishing are traced and logged under this component's id instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.IO;

sealed class SnapshotCalculator : IReadContextSource
{
	readonly ILogger _logger;
	readonly string _sqlCommand;
	readonly string _tempDirectory;
	readonly string _componentId;
	readonly IOmitListProvider _omitListProvider;
	/// <summary>
	/// Both lists are filled when the context is built and are read again by SetSnapshotTime, so
	/// they match the handlers inside the returned context.
	/// </summary>
	readonly List<CalculationProcessor> _allObjectCalculations = new List<CalculationProcessor>();
	readonly List<ScopeReadHandler> _allAttributeCalculations = new List<ScopeReadHandler>();
	readonly SnapshotReadOnlyStorage<Guid> _determinedSitStorage;

	/// <summary>
	/// This storage is optional, defaults to null and is passed unchanged to every processor and
	/// handler.
	/// </summary>
	readonly SnapshotReadOnlyStorage<int> _integerDeterminedSitStorage;
	private TimedReadContextHandler _queryResultCalculationContext;

	public SnapshotCalculator(ILogger logger, string componentId, string sqlCommand, string tempDirectory,
		IOmitListProvider omitListProvider,
		SnapshotReadOnlyStorage<Guid> determinedSitStorage,
		SnapshotReadOnlyStorage<int> integerDeterminedSitStorage = null)
	{
		_logger = logger;
		_componentId = componentId;
		_sqlCommand = sqlCommand;
		_tempDirectory = tempDirectory;
		_omitListProvider = omitListProvider;
		_determinedSitStorage = determinedSitStorage;
		_integerDeterminedSitStorage = integerDeterminedSitStorage;
	}

	public IReadContextHandler GetReadContextHandler()
	{
		// The context is built once and cached; if building fails the field stays null, so the
		// next call tries again.
		if (_queryResultCalculationContext == null)
		{
			_queryResultCalculationContext = CreateQueryResultCalculationContext();
		}
		return _queryResultCalculationContext;
	}

	private TimedReadContextHandler CreateQueryResultCalculationContext()
	{
		try
		{
			// Clearing first stops a retry after a failed build from adding each calculation
			// twice.
			_allObjectCalculations.Clear();
			_allAttributeCalculations.Clear();
			var calculationsStore = new CalculationsStore(_sqlCommand);
			var calculations = calculationsStore.LoadCalculations();

			foreach (var calculation in calculations)
			{
				// A calculation without an AttributeScopeQuery is object-level; any other becomes
				// a scope handler that also receives the omit list provider.
				if (calculation.AttributeScopeQuery == null)
				{
					_allObjectCalculations.Add(new CalculationProcessor(calculation,
						ExceptionCalculationHandler, _integerDeterminedSitStorage));
				}
				else
				{
					_allAttributeCalculations.Add(new ScopeReadHandler(calculation,
						ExceptionCalculationHandler, _omitListProvider, _integerDeterminedSitStorage));
				}
			}

			// Object processors come first, then scope handlers, each group in load order.
			var readContexts = new List<IReadContextHandler>();
			readContexts.AddRange(_allObjectCalculations.Cast<IReadContextHandler>());
			readContexts.AddRange(_allAttributeCalculations.Cast<IReadContextHandler>());

			var queryResultCalculationContext = new TimedReadContextHandler(readContexts);
			return queryResultCalculationContext;
		}
		catch (Exception exception)
		{
			LogError(exception);
			return null;
		}
	}

	public void SetSnapshotTime(DateTime calculationDateFilter)
	{
		try
		{
			if (_queryResultCalculationContext == null)
			{
				System.Diagnostics.Trace.TraceWarning("Nothing to process");
				return;
			}

			System.Diagnostics.Trace.TraceInformation(@"Calculations time: {0}ms {1}min", _queryResultCalculationContext.GetElapsed().TotalMilliseconds, _queryResultCalculationContext.GetElapsed().TotalMinutes);
			// Every object calculation is traced, whether enabled or not.
			foreach (var calculation in _allObjectCalculations)
			{
				AppDomainTracer.TraceDomain(calculation);
			}

			SaveAttributeCalculations(_determinedSitStorage, _integerDeterminedSitStorage);
			StoreProcessTime(calculationDateFilter);
		}
		catch (Exception exception)
		{
			LogError(exception);
			// On failure the top level of the temp directory is cleaned, as StoreProcessTime also
			// does before it writes.
			TempFilesCleaner.CleanTempFilesSafe(_tempDirectory, System.IO.SearchOption.TopDirectoryOnly);
		}
	}

	void SaveAttributeCalculations(IObjectPropertiesReadOnlyStorage<Guid> determinedSitStorage, SnapshotReadOnlyStorage<int> integerDeterminedSitStorage)
	{
		foreach (var calc in _allAttributeCalculations)
		{
			if (calc.IsEnabled())
			{
				var selectedObjects = new List<string>();
				// Each collected row adds its AttributedObjectId in double quotes, so rows x and y
				// are traced as "Name"="x","y".
				foreach (IObjectPropertiesReadContext row in calc.GetCollectedContexts())
				{
					selectedObjects.Add("\"" + row.GetPropertyValue(Constants.AttributedObjectId) + "\"");
				}
				System.Diagnostics.Trace.TraceInformation("\"" + calc.RiskCalculation().FriendlyName + "\"=" + string.Join(",", selectedObjects.ToArray()));
				calc.ProcessSnapshot(determinedSitStorage, integerDeterminedSitStorage);
			}
			// Tracing runs for every scope handler, including disabled ones.
			AppDomainTracer.TraceDomain(calc);
		}
	}

	void StoreProcessTime(DateTime calculationDateFilter)
	{
		// Only enabled calculations produce results, object processors first and then scope
		// handlers; if none are enabled, an empty list is still written.
		var results = new List<CalculationResult>();
		foreach (var calc in _allObjectCalculations)
		{
			if (!calc.IsEnabled()) continue;

			results.Add(CalculationResultFactory.CreateResult(calc, calculationDateFilter));
		}
		foreach (var calc in _allAttributeCalculations)
		{
			if (calc.IsEnabled())
			{
				results.Add(CalculationResultFactory.CreateResult(calc, calculationDateFilter));
			}
		}

		//save result to file
		TempFilesCleaner.CleanTempFilesSafe(_tempDirectory, System.IO.SearchOption.TopDirectoryOnly);
		// Results are written under a temporary name and then moved to a name built from the
		// current UTC time plus .xml, so the final name appears only after the write completes;
		// File.Move throws if that name already exists.
		var tempFile = FileHelper.CreateTempFileName(_tempDirectory);
		var storage = new SerializableObjectStorage<List<CalculationResult>>(tempFile, new XmlObjectSerializer<List<CalculationResult>>());
		storage.Write(results);
		{
			var fileName = System.IO.Path.Combine(_tempDirectory, AD_Utils.ConstructFileName(DateTime.UtcNow) + ".xml");
			System.IO.File.Move(tempFile, fileName);
		}
	}

	void LogError(Exception ex)
	{
		System.Diagnostics.Trace.TraceError(ResourceStrings.GetPrimaryText(), ex.ToString());
		// The trace gets the full exception text, while the logger record carries only the
		// message.
		_logger.LogRecord(new ServiceRecord(string.Format(ResourceStrings.GetPrimaryText(), ex.Message), _componentId, Status.Error, ChangeProviderType.AD.ToString()));
	}

	void ExceptionCalculationHandler(Exception exception, Calculation calculation)
	{
		// This handler is passed to every processor and handler, so a failing calculation is
		// reported by its FriendlyName under this component's id.
		System.Diagnostics.Trace.TraceError(ResourceStrings.GetSecondaryText(), calculation.FriendlyName, exception.ToString());
		_logger.LogRecord(new ServiceRecord(string.Format(ResourceStrings.GetSecondaryText(), calculation.FriendlyName, exception.Message), _componentId, Status.Error, ChangeProviderType.AD.ToString()));
	}
}
