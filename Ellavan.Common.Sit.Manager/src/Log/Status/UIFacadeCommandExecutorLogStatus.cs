/*
 * Relays command-execution events to one injected status registrator so the UI status follows each
 * command: start notifies an operation started, success notifies it finished, and failure records
 * the exception as an error before notifying finished.
 */
using System;
using Ellavan.Common.Sit.Status;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;

namespace Ellavan.Common.Sit.Manager.Log.Status;

internal class UIFacadeCommandExecutorLogStatus : ICommandExecutorLog
{
	private readonly IStatusRegistrator _statusRegistrator;

	public UIFacadeCommandExecutorLogStatus(IStatusRegistrator statusRegistrator)
	{
		_statusRegistrator = statusRegistrator;
	}

	public void CommandExecutingStarted(Guid commandId, string displayName)
	{
		_statusRegistrator.NotifyOperationStarted();
	}

	public void CommandExecutingSucceded(Guid commandId, string displayName)
	{
		_statusRegistrator.NotifyOperationFinished();
	}

	public bool CommandExecutingFailed(Exception exception)
	{
		// The AddError result is kept and returned only after the finish notification has been
		// sent.
		bool result = _statusRegistrator.AddError(exception);
		_statusRegistrator.NotifyOperationFinished();
		return result;
	}

	public void CommandExecutingCanceled(Guid commandId, string displayName)
	{
	}
}
