/*
 * Writes a multitenant logon-failure event to the system health event log for one subscription,
 * and reports the outcome as a bool instead of throwing.
 */
using Ellavan.Auditing.Services.EllaVanEventLog;
using System;
using System.Diagnostics;

internal sealed class SystemHealthLogger
{
    private readonly string eventSource;

    public SystemHealthLogger(string eventSource)
    {
		this.eventSource = eventSource;
    }

    public bool TryLogGuid(Guid subscriptionId)
    {
       
		try
		{
			Write(subscriptionId);

			return true;
		}
		catch (Exception ex)
		{
			Trace.TraceError("Failed to write systemHealthEventLog. " + ex.Message);
			return false;
		}

	}

	private void Write(Guid subscriptionId)
	{
		var args = GetMessageArgs(subscriptionId);

		SystemHealthEventLogger.WriteEvent(eventSource,
			SystemHealthLogEvents.ErrorMultitenant_CannotLogOn, args);
	}

	private string[] GetMessageArgs(Guid subscriptionId)
	{
		var messageArgs = new string[1];

		// The subscription id is formatted into the localized message text, which becomes the
		// event's single argument.
		messageArgs[0] = string.Format(LocalizedMessages.GetMessage(), subscriptionId);

		return messageArgs;
	}

}
