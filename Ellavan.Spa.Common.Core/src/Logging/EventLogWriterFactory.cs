/*
 * Creates event log writers for the product's audit event log, reading its source and log name
 * from AuditSystemEventLog on each Create.
 */
using Ellavan.Spa.Common.Core.Health;

namespace Ellavan.Spa.Common.Core.Logging
{
	public class EventLogWriterFactory:ICreationPolicy<IEventLogWriter>
	{
		private readonly IProductInfo product;

		public EventLogWriterFactory( IProductInfo product )
		{
			this.product=product;
		}

		public IEventLogWriter Create()
		{
			EventLogInfo eventLogInfo = product.AuditSystemEventLog;
			var result=new EventLogWrapper(eventLogInfo.Source, eventLogInfo.LogName);
			return result;
		}
	}
}
