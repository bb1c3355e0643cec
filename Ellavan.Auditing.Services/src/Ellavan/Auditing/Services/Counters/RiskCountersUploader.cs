/*
 * Builds a risk report node from a container, an audited system and its risk results, and sends it
 * through a service client opened for that one upload. The response is written to the trace.
 * Dispose disposes only the processor that the RequestProcessor property creates lazily, and only
 * if it has been created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.AuditCore;

namespace Ellavan.Auditing.Services.Counters
{
    public class RiskCountersUploader : IDisposable
    {
        IRequestProcessor _requestProcessor;

        IRequestProcessor RequestProcessor
        {
            get
            {
                return _requestProcessor ??
                       (_requestProcessor = CServiceClient.OpenACService(ResourceStringCache.GetString(-754079646)));
            }
        }

        public void Upload(Guid container, Guid auditedSystem, IEnumerable<RiskResult> counters)
        {
            var request = RiskReportBuilder.BuildReportNode(container, auditedSystem, counters);

            // The client is disposed after each upload and is not shared with RequestProcessor.
            using(var client = CServiceClient.OpenACService(ResourceStringCache.GetString(-754079646)))
            {
                var result = client.ProcessRequest(request);
                Trace.TraceInformation(ResourceStringCache.GetString(-754079682) + result.ToStringPresentation(true));
            }
        }

        public void Dispose()
        {
            var disposable = (IDisposable)_requestProcessor;
            // Returns when RequestProcessor has never been read.
            if(disposable==null)
                return;
            disposable.Dispose();
        }
    }
}
