// Written from its callers (171 ServiceHostProxy: the processor behind the instance's EventService;
// StoreEventsTask: the processor of the content events it reads) and modelled on its SharePoint
// Online twin (120 Ellavan.O365.Spa.Core.EventProcessorFactory and AuditRecordProcessor): the
// instance's content events go to the audit event writer unless their site collection is excluded.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;

namespace Ellavan.Spa.Core.Audit
{
    public class EventProcessorFactory : Ellavan.Spa.Common.Core.Audit.EventProcessorFactory<Event>
    {
        private readonly IManagedObjectConfiguration configuration;

        public EventProcessorFactory(IManagedObjectConfiguration configuration, Func<IDataSetWriter<Event>> writerFactory)
            : base(writerFactory)
        {
            this.configuration = configuration;
        }

        public EventProcessorFactory(IManagedObjectConfiguration configuration, IDataSetWriter<Event> sourceWriter)
            : base(sourceWriter)
        {
            this.configuration = configuration;
        }

        /// <summary>Each call builds a new processor on the factory's one writer.</summary>
        public override IEventProcessor<Event> Create()
        {
            return new EventProcessor(configuration, GetWriter());
        }

        /// <summary>Hands each event on, but those of the excluded site collections (by id, read once when made).</summary>
        private sealed class EventProcessor : IEventProcessor<Event>, IBatchEventProcessor
        {
            private readonly IDataSetWriter<Event> writer;
            private readonly HashSet<string> excludedSiteCollections;

            public EventProcessor(IManagedObjectConfiguration configuration, IDataSetWriter<Event> writer)
            {
                this.writer = writer ?? throw new ArgumentNullException(nameof(writer));
                excludedSiteCollections = configuration == null
                    ? new HashSet<string>()
                    : configuration.ExecuteWithLock(() => new HashSet<string>(configuration.ExcludedSiteCollections, StringComparer.OrdinalIgnoreCase));
            }

            public void ProcessEvent(Event source)
            {
                if (source == null)
                    throw new ArgumentNullException(nameof(source));
                if (excludedSiteCollections.Contains(source.SiteId.ToString()))
                    return;
                writer.AppendRecord(source);
            }

            public void StartBatch()
            {
            }

            /// <summary>A batch's events are flushed together once it is done.</summary>
            public void FinishBatch()
            {
                writer.Flush();
            }

            /// <summary>The writer belongs to the factory; it is not disposed here.</summary>
            public void Dispose()
            {
            }
        }
    }

    /// <summary>A processor that is told where a batch of events (one EventService call) starts and ends.</summary>
    public interface IBatchEventProcessor
    {
        void StartBatch();

        void FinishBatch();
    }

    /// <summary>The batch brackets of EventService; a processor without batches is left alone.</summary>
    public static class EventProcessorHelper
    {
        public static void StartBatchProcessing<T>(IEventProcessor<T> processor)
        {
            (processor as IBatchEventProcessor)?.StartBatch();
        }

        public static void FinishBatchProcessing<T>(IEventProcessor<T> processor)
        {
            (processor as IBatchEventProcessor)?.FinishBatch();
        }
    }
}
