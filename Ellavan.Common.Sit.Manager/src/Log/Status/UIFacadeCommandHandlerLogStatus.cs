/*
 * Relays command-handling events to one injected status registrator: start notifies an operation
 * started, success notifies it finished, and failure adds the exception as an error and then
 * notifies finished.
 */
using System;
using Ellavan.Common.Sit.Status;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;

namespace Ellavan.Common.Sit.Manager.Log.Status;

internal class UIFacadeCommandHandlerLogStatus : ICommandHandlerLog
{
	private readonly IStatusRegistrator _statusRegistrator;

	public UIFacadeCommandHandlerLogStatus(IStatusRegistrator statusRegistrator)
	{
		_statusRegistrator = statusRegistrator;
	}

	public void CommandHandlingStarted()
	{
		_statusRegistrator.NotifyOperationStarted();
	}

	public void CommandHandlingSucceded(Guid id, string displayName)
	{
		_statusRegistrator.NotifyOperationFinished();
	}

	public void CommandHandlingFailed(Exception exception)
	{
		// The AddError result is dropped because this method returns void.
		_statusRegistrator.AddError(exception);
		_statusRegistrator.NotifyOperationFinished();
	}

	public void CommandHandlingCanceled()
	{
	}
}
