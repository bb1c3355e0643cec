/*
 * Drives a paging loop. The strategy supplies each request's time range and force flag, and the
 * getter fetches the logons for it. A loaded batch goes to the event processor. The outcome is
 * then fed back to the strategy, which picks the next range. The loop ends only when
 * GetNextPageParams returns false.
 */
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
            bool force = false;
            DateTime start;
            DateTime end;
            while (this.pageStrategy.GetNextPageParams(out start, out end, out force))
            {
                bool pageLoaded = this.logonGetter.GetWholePage(start, end, force, out System.Collections.Generic.IEnumerable<LogonEventRestricted> logons);
                if (pageLoaded)
                    this.eventProcessor.HandleBatch(logons);
                // Results are registered even when the page did not load, together with the count
                // of any logons returned; the count is 0 when logons is null.
                this.pageStrategy.RegisterResults(pageLoaded, logons == null ? 0 : logons.Count<LogonEventRestricted>());
            }
            Trace.TraceInformation("collector: end collecting logons");
        }
    }
}
