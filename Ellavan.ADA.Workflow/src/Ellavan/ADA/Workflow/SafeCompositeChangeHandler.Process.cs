// The other half of SafeCompositeChangeHandler, missing from the tree; written from its summary
// (goes on with the next handler when one fails) and its fields (the logger, provider type and domain).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Workflow
{
    public partial class SafeCompositeChangeHandler
    {
        /// <summary>
        /// Hands the changes to each handler in turn; a handler that throws is logged and the next one
        /// still runs.
        /// </summary>
        public void Process(IEnumerable<IChange> changes)
        {
            foreach (IChangeHandler handler in _handlers)
            {
                try
                {
                    handler.Process(changes);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Change handler {0} failed: {1}", handler.GetType().Name, ex);
                    _logger?.LogRecord(new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, ex.Message, handler.GetType().Name), _domainName, Status.Error, _providerType.ToString()));
                }
            }
        }
    }
}
