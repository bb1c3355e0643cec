/*
 * Error handler that passes a record to the logger unless the filter marks its message for
 * suppression; LogErrors applies the same check to each record in turn.
 */
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    public class CommonLoggerAdapter : IErrorHandler<ServiceRecord>
    {
        private IErrorFilter<string> filter;
        private Ellavan.Auditing.Services.EllavanLogging.ILogger eventLogger;

        public CommonLoggerAdapter(Ellavan.Auditing.Services.EllavanLogging.ILogger logger, IErrorFilter<string> filter)
        {
            this.filter = filter;
            this.eventLogger = logger;
        }
        public void LogError(ServiceRecord error)
        {
            // FilterError returning true drops the record; false logs it.
            if (!this.filter.FilterError(error.Message))
                this.eventLogger.LogRecord(error);
        }

        public void LogErrors(System.Collections.Generic.IEnumerable<ServiceRecord> errors)
        {
            foreach (var error in errors)
                this.LogError(error);
        }
    }
}
