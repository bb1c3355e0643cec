/*
 * Runs one change provider from start to end. It first collects data, then lets an optional event
 * processor add information from that provider, and finally returns the provider's changes.
 * Cancellation is checked after the opening traces, after collection and after event processing. A
 * cancel at any of these points returns an empty list instead of the provider's changes. A null
 * event processor skips that step.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
using Ellavan.Common.Services.Threading;


namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Unites a change provider and an event processor into a change collector.
    /// </summary>
    public class ProviderChangeCollector : IProviderChangeCollector
    {
        private IChangeProvider _provider;
        private IProviderEventProcessor _eventProcessor;
        private ICancellationToken _cancellationToken;
        public ProviderChangeCollector(IChangeProvider provider, IProviderEventProcessor eventProcessor, ICancellationToken cancellationToken = null)
        {
            _provider = provider;
            _eventProcessor = eventProcessor;
            _cancellationToken = cancellationToken;
        }

        public IList<IChange> Collect()
        {
            IList<IChange> changes = new List<IChange>();

            Trace.TraceInformation(UntranslatableRes.ProviderExecutionBeginning);
            Trace.TraceInformation(UntranslatableRes.CollectingData);
            if (CancellationToken.Canceled(_cancellationToken))
            {
                return changes;
            }
            _provider.CollectData();
            if (CancellationToken.Canceled(_cancellationToken))
            {
                return changes;
            }
            if (_eventProcessor != null)
            {
                Trace.TraceInformation(UntranslatableRes.ProcessingEvents);
                // The processor accepts a list of providers, so a one-item list is built and the
                // processor sees only this provider.
                _eventProcessor.AddInformation(new List<IChangeProvider> {_provider});
                if (CancellationToken.Canceled(_cancellationToken))
                {
                    return changes;
                }
            }
            Trace.TraceInformation(UntranslatableRes.ReceivingProcessedData);
            // Only this path returns the provider's own list. Each early exit returns the new
            // empty list created at the start.
            return _provider.GetChanges();
        }
    }
}
