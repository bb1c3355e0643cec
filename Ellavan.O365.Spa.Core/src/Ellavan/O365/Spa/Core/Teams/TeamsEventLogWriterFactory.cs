/*
 * Creates event log writers that all feed the same TeamsEventLogProcessor, each wrapped in an
 * EventLogWriterProxy built from the throttling interval and reset event ids given at
 * construction.
 */
using System;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.O365.Spa.Core.Teams
{
	public class TeamsEventLogWriterFactory : ICreationPolicy<IEventLogWriter>
	{
		private readonly TeamsEventLogProcessor _processor;
		private readonly TimeSpan _throttlingInterval;
		private readonly long _resetEventIds;

		public TeamsEventLogWriterFactory(TeamsEventLogProcessor processor, TimeSpan throttlingInterval, long resetEventIds)
		{
			_processor = processor;
			_throttlingInterval = throttlingInterval;
			_resetEventIds = resetEventIds;
		}

		public IEventLogWriter Create()
		{
			var uewriter = new TeamsEventLogWriter(_processor);
			return new EventLogWriterProxy(_throttlingInterval, _resetEventIds, uewriter);
		}
	}
}
