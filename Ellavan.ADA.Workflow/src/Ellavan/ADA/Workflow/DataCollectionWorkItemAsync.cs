/*
 * Runs change collection as a work item. Process hands four members to
 * ProducerConsumerAsyncManager.Process: the collector's BeginGetChanges and EndGetChanges pair,
 * its DataLeft member, and the handler's Process method. The collector and handler are set once in
 * the constructor and are read only in that call.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Collector.ActiveDirectory;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Threading;
using Ellavan.Auditing.Workflow;


namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// The class represents a simple DataCollectoin task for simple processing of a collection of changes.
    /// </summary>
    public class DataCollectionWorkItemAsync : WorkItem
    {
        private readonly IChangeCollectorAsync<IList<IChange>> _collector;
        private readonly IChangeHandler _handler;
        public DataCollectionWorkItemAsync(IChangeCollectorAsync<IList<IChange>> collector, IChangeHandler handler)
        {
            _collector = collector;
            _handler = handler;
        }
        public override void Process()
        {
            // These are method groups rather than results, so nothing is read from the collector
            // until the manager invokes them.
            ProducerConsumerAsyncManager.Process(_collector.BeginGetChanges, _collector.EndGetChanges, _collector.DataLeft, _handler.Process);
        }
    }
}
