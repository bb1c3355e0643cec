/*
 * Relays status-time update events to one injected status registrator: start notifies an operation
 * started, success notifies it finished, and failure adds the exception as an error and then
 * notifies finished, discarding the AddError result.
 */
using System;
using Ellavan.Common.Sit.Status;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;

namespace Ellavan.Common.Sit.Manager.Log.Status;

internal class UIFacadeUpdateStatusDateTimeLogStatus : IUpdateStatusDateTimeLog
{
	private readonly IStatusRegistrator _statusRegistrator;

	public UIFacadeUpdateStatusDateTimeLogStatus(IStatusRegistrator statusRegistrator)
	{
		_statusRegistrator = statusRegistrator;
	}

	public void UpdatingStatusDateTimeFailed(Exception exception)
	{
		_statusRegistrator.AddError(exception);
		_statusRegistrator.NotifyOperationFinished();
	}

	public void UpdatingStatusDateTimeStarted()
	{
		_statusRegistrator.NotifyOperationStarted();
	}

	public void UpdatingStatusDateTimeSucceded()
	{
		_statusRegistrator.NotifyOperationFinished();
	}

	public void UpdatingStatusDateTimeCanceled()
	{
	}
}
