using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.ErrorHandlers
{
    /// <summary>
    /// Writes each audit-log error that the filter does not drop as a warning service record.
    /// </summary>
    public class AalErrorsLoggerAdapter
    {
        private readonly IErrorFilter<string> _errorFilter;
        private readonly ILogger _serviceRecordsLogger;
        private readonly string _domain;

        public AalErrorsLoggerAdapter(string domainName, ILogger logger, IErrorFilter<string> filter)
        {
            _errorFilter = filter;
            _serviceRecordsLogger = logger;
            _domain = domainName;
        }

        public void LogError(string errorMessage)
        {
            // A true result from FilterError drops the error.
            if (_errorFilter.FilterError(errorMessage))
                return;

            const ProductModule module = ProductModule.Service;
            const Status status = Status.Warning;
            
            var record = new ServiceRecord(errorMessage, _domain, status, module.ToString(), ChangeProviderType.None.ToString());

            // The same record is logged twice, first with source None and then with source
            // ActiveDirectory, so it appears under both sources.
            _serviceRecordsLogger.LogRecord(record);
            
            record.Source = ChangeProviderType.ActiveDirectory.ToString();
            _serviceRecordsLogger.LogRecord(record);
        }
    }
}
