/*
 * Passes each event unchanged to a shared TeamsEventLogProcessor; Dispose does nothing, so the
 * processor's lifetime belongs to whoever created it.
 */
using System;
using System.Diagnostics;

using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.Teams
{
	public class TeamsEventLogWriter : IEventLogWriter, IDisposable
	{
		private readonly TeamsEventLogProcessor _processor;

		public TeamsEventLogWriter(TeamsEventLogProcessor processor)
		{
			_processor = processor;
		}

		public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
		{
			_processor.WriteEvent(id, category, type, parameters);
		}

		public void Dispose()
		{
		}
	}
}
