/*
 * Runs a change collector in a loop until cancellation, passing each batch to the handler with a
 * fixed pause between rounds. After the loop it takes one final batch from EndCollect and handles
 * it too. A null collector yields empty lists, so the handler is still called on every round.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.Services.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.ADA.Workflow
{
    public class CollectorContinuousWorkItem : WorkItem
    {
        private readonly IContiniousProviderChangeCollector changeCollector;
        private readonly IChangeHandler changeHandler;
        private readonly ICancellationToken cancellationToken;
        private readonly int analyzeDelayMs;

        public CollectorContinuousWorkItem( IContiniousProviderChangeCollector collector, IChangeHandler handler, int analyzeDelayMs, ICancellationToken cancellationToken )
        {
            this.changeCollector = collector;
            this.changeHandler = handler;
            this.analyzeDelayMs = analyzeDelayMs;
            this.cancellationToken = cancellationToken;
        }

        public override void Process()
        {
            do
            {
                var changes = this.changeCollector == null ? new List<IChange>() : this.changeCollector.Collect();
                this.changeHandler.Process( changes );
                // Checked before sleeping, so a stop seen after handling skips the pause. A stop
                // during the sleep is noticed only when the sleep ends.
                if ( this.cancellationToken.IsCancellationRequested )
                {
                    break;
                }
                Thread.Sleep( this.analyzeDelayMs );
            }
            while ( !this.cancellationToken.IsCancellationRequested );
            Trace.TraceInformation( "Stopping handling changes" );
            // Reached from both exits of the loop, so the closing batch is handled once per
            // Process call.
            var ending = this.changeCollector == null ? new List<IChange>() : this.changeCollector.EndCollect();
            this.changeHandler.Process( ending );
        }
    }
}
