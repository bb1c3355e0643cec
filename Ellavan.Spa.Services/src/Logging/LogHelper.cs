// Written from its caller (ServiceHostProxy: the event log its instance writes health events to),
// in the way the host (172 StartUtils) makes its own: the product's audit-system event log.
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Logging
{
    internal static class LogHelper
    {
        public static IEventLogWriter GetProductEventLog()
        {
            return new EventLogWriterFactory(ProductInfo.Get()).Create();
        }
    }
}
