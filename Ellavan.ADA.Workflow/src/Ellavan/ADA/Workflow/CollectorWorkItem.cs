/*
 * Collects changes once from a provider collector and passes them to a handler. With no collector,
 * the handler receives an empty list.
 */
using Ellavan.ADA.AuditDataModel;
using System.Collections.Generic;

namespace Ellavan.ADA.Workflow
{
    public class CollectorWorkItem : WorkItem
    {
        private readonly IProviderChangeCollector changeCollector;
        private readonly IChangeHandler changeHandler;

        public CollectorWorkItem( IProviderChangeCollector collector, IChangeHandler handler )
        {
            this.changeCollector = collector;
            this.changeHandler = handler;
        }

        public override void Process()
        {
            var changes = this.changeCollector == null ? new List<IChange>() : this.changeCollector.Collect();
            this.changeHandler.Process( changes );
        }
    }
}
