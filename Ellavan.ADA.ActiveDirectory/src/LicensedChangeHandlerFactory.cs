using System;

using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;

/// <summary>
/// The factory of the change handler that reports errors and tracks licensing
/// </summary>
internal sealed class LicensedChangeHandlerFactory
{
	private readonly ActiveDirectorySettings _settings;
	private readonly ISubtasksStatusLoader _statusLoader;
	private readonly ILogger _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="LicensedChangeHandlerFactory"/> class.
	/// </summary>
	/// <param name="settings">The settings.</param>
	/// <param name="statusLoader">The status loader.</param>
	/// <param name="collectorLogger">The collector logger.</param>
	public LicensedChangeHandlerFactory( ActiveDirectorySettings settings, ISubtasksStatusLoader statusLoader, ILogger collectorLogger )
	{
		_settings = settings;
		_statusLoader = statusLoader;
		_logger = collectorLogger;
	}

	/// <summary>
	/// Creates the change handler.
	/// </summary>
	/// <returns>Returns an instance of <see cref="IChangeHandler"/> for collector processing</returns>
	public IChangeHandler CreateChangeHandler()
	{
		return CreateChangeHandlerCore();
	}

	/// <summary>
	/// The error reporting handler is added before the license handler, so the composite passes
	/// each change to it first.
	/// </summary>
	private IChangeHandler CreateChangeHandlerCore()
	{
		var changeHandlers = new System.Collections.Generic.List<IChangeHandler>();

		var errorReportingHandler = new ErrorReportingHandler(
			_settings.ScopeSettings.Name,
			ChangeProviderType.ADAnalyzer,
			_logger, _statusLoader
		);

		changeHandlers.Add( errorReportingHandler );
		// The audit system Guid comes from the same resource id used for the session in the
		// membership factory, so both handlers refer to one audit system.
		changeHandlers.Add( new LicenseHandler( _settings.ScopeSettings.Name, new Guid( ResourceStrings.GetString( 536772591 ) ), _settings.ScopeSettings.Id ) );

		// The composite wraps the handlers so that one failing handler is reported rather than
		// stopping the whole chain.
		var compositeChangeHandler = new SafeCompositeChangeHandler(
			changeHandlers,
			ChangeProviderType.ADAnalyzer,
			_logger, null );

		return compositeChangeHandler;
	}
}
