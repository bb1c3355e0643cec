/*
 * Fans each AAL event out to every handler given at construction, in the order they were supplied;
 * the handlers are copied into its own list, and an exception from one stops the rest.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.EventAnalysis;

sealed class CompositeEventHandler : IAuditLoggingEntryHandler
{
	readonly List<IAuditLoggingEntryHandler> _exchangeAalEntryHandlers = new List<IAuditLoggingEntryHandler>();

	public CompositeEventHandler(IEnumerable<IAuditLoggingEntryHandler> entryHandlers)
	{
		_exchangeAalEntryHandlers.AddRange(entryHandlers);
	}

	public void ProcessEvent(Ellavan.ADA.Common.Exchange2010.AALResult._Event evt)
	{
		foreach (var entryHandler in _exchangeAalEntryHandlers)
		{
			entryHandler.ProcessEvent(evt);
		}
	}
}
