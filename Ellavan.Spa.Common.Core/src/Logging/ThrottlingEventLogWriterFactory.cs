/*
 * Builds event log writers. Each Create call makes a new EventLogWrapper for the source and log
 * name in the product's AuditSystemEventLog settings. It wraps that in an EventLogWriterProxy with
 * the throttling interval and reset event ids given at construction.
 */
using System;

namespace Ellavan.Spa.Common.Core.Logging
{
    public class ThrottlingEventLogWriterFactory : ICreationPolicy<IEventLogWriter>
    {
        public ThrottlingEventLogWriterFactory(TimeSpan throttlingInterval, long resetEventIds, IProductInfo productInfo)
        {
            _throttlingInterval = throttlingInterval;
            _resetEventIds = resetEventIds;
            _productInfo = productInfo;
        }

        public IEventLogWriter Create()
        {
            // The product info is read on each call, not at construction, so each writer uses the
            // settings as they are at that moment.
            var createEventLogInfo = _productInfo.AuditSystemEventLog;
            var eventLogWrapper = new EventLogWrapper(createEventLogInfo.Source, createEventLogInfo.LogName);
            return new EventLogWriterProxy(_throttlingInterval, _resetEventIds, eventLogWrapper);
        }

        #region Private fields

        private readonly TimeSpan _throttlingInterval;
        private readonly long _resetEventIds;
        private readonly IProductInfo _productInfo;

        #endregion
    }
}
