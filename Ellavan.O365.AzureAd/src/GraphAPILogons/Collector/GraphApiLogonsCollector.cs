using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi.GraphApi.GraphReports;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Collector
{
    public class GraphApiLogonsCollector
    {
        private ILogonsEventProcessor eventProcessor;
        private IPagedLogonGetter logonGetter;
        private IPagedLogonGetterStrategy pageStrategy;

        public GraphApiLogonsCollector(
          IPagedLogonGetter getter,
          IPagedLogonGetterStrategy strategy,
          ILogonsEventProcessor processor)
        {
            this.eventProcessor = processor;
            this.logonGetter = getter;
            this.pageStrategy = strategy;
        }

        public void CollectLogons()
        {
            Trace.TraceInformation("collector: start collecting logons");
            bool flag1 = false;
            DateTime start;
            DateTime end;
            // The strategy chooses each time range, and RegisterResults feeds back the outcome and
            // the event count, which drive the next range.
            while (this.pageStrategy.GetNextPageParams(out start, out end, out flag1))
            {
                bool flag2 = this.logonGetter.GetWholePage(start, end, flag1, out System.Collections.Generic.IEnumerable<LogonEventRestricted> logons);
                if (flag2)
                    this.eventProcessor.HandleBatch(logons);
                // When the page failed, the events are still counted but are not handled.
                this.pageStrategy.RegisterResults(flag2, logons == null ? 0 : logons.Count<LogonEventRestricted>());
            }
            Trace.TraceInformation("collector: end collecting logons");
        }
    }
}
