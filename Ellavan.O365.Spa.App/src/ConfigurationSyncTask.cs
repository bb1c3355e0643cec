/*
 * Runs a host configuration synchronization through the injected synchronizer and records failures
 * both in the class logger and as log events sent to the data set writer. RunSynchronization is
 * the entry point: cancellation is logged and swallowed, while any other exception is written as
 * an unexpected error and rethrown.
 */
using System;

using Common.Logging;

using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Web.SpaOnlineHost.Resources;

internal sealed class ConfigurationSyncTask
{
	#region Fields/Constructor

	private readonly IHostConfigurationSynchronizer _hostConfigurationSynchronizer;
	private readonly IDataSetWriter<LogEventInfo> _dataSetWriter;

	public ConfigurationSyncTask(IHostConfigurationSynchronizer hostConfigurationSynchronizer, IDataSetWriter<LogEventInfo> dataSetWriter)
	{
		if (hostConfigurationSynchronizer == null) throw new ArgumentNullException(nameof(hostConfigurationSynchronizer));
		if (dataSetWriter == null) throw new ArgumentNullException(nameof(dataSetWriter));

		_hostConfigurationSynchronizer = hostConfigurationSynchronizer;
		_dataSetWriter = dataSetWriter;
	}

	#endregion

	#region Methods

	private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

	public void RunSynchronization()
	{
		try
		{
			TrySynchronizeTask();
		}
		catch (OperationCanceledException)
		{
			LogUtils.LogOperationCanceled(Logger);
		}
		catch (Exception ex)
		{
			HostLogUtils.LogUnexpectedError(_dataSetWriter, ex, false);
			throw;
		}
	}

	private void TrySynchronizeTask()
	{
		// SynchronizationRequired returns true, so every call reaches InternalSynchronizeTask.
		if (SynchronizationRequired())
		{
			InternalSynchronizeTask();
		}
	}

	private bool SynchronizationRequired()
	{
		return true;
	}

	private void InternalSynchronizeTask()
	{
		ActionHelper.ExecuteNoThrowAction(() => _hostConfigurationSynchronizer.Synchronize(), (ex) => HandleExceptionForTaskSynchronizing(ex), ExceptionHelper.OperationCanceledExceptionType);
	}

	/// <summary>
	/// Reports a synchronizer failure in two places: to the class logger with the unexpected-error
	/// text, and as an unexpected-error event built from the exception message.
	/// </summary>
	private void HandleExceptionForTaskSynchronizing(Exception ex)
	{
		ExceptionHelper.LogException(Logger, ex, HostStrings.UnexpectedError);

		LogUtils.LogEvent(_dataSetWriter, HostEventsHelper.GetUnexpectedError(ex.Message));
	}

	#endregion
}
