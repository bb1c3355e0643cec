/*
 * Wraps a change handler so that any exception it throws is traced and written to the service log
 * instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Workflow
{
    public class ChangeHandlerLoggingWrapper : IChangeHandler
    {
        private readonly IChangeHandler internalIChangeHandler;
        private readonly ILogger logger;
        private readonly string domainName;
        private readonly LoggingInfo loggingInfo;

        public ChangeHandlerLoggingWrapper( IChangeHandler internalIChangeHandler, ILogger logger, string domainName, LoggingInfo loggingInfo )
        {
            this.internalIChangeHandler = internalIChangeHandler;
            this.logger = logger;
            this.domainName = domainName;
            this.loggingInfo = loggingInfo;
        }

        public void Process( IEnumerable<IChange> changes )
        {
            try
            {
                this.internalIChangeHandler.Process( changes );
            }
            catch ( Exception ex )
            {
                // The logging template serves as the format string in both places: the trace gets
                // the exception itself, and the service record gets its message.
                Trace.TraceError( this.loggingInfo.LoggingTemplate, ex );
                // With the template "Collection failed: {0}" and the message "Access denied", the
                // record text is "Collection failed: Access denied". It is tagged with the domain
                // and with the status, product module and provider type from the logging info.
                this.logger.LogRecord( new ServiceRecord( string.Format( this.loggingInfo.LoggingTemplate, ex.Message ), this.domainName, this.loggingInfo.Status, this.loggingInfo.ProductModule.ToString(), this.loggingInfo.ChangeProviderType.ToString() ) );
            }
        }
    }
}
