/*
 * Produces audit record processors, each bound to a managed object configuration and a writer. The
 * writer comes from the base factory, built either from a writer factory or from a single writer.
 * Each Create call builds a new AuditRecordProcessor. Clone uses the copy constructor, so a clone
 * shares the same configuration reference plus whatever the base copy takes from the source
 * factory.
 */
using System;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Audit;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core
{
    public class EventProcessorFactory : Ellavan.Spa.Common.Core.Audit.EventProcessorFactory<AuditRecord>, ICloneable<EventProcessorFactory>
    {
        private readonly IManagedObjectConfiguration configuration;

        public EventProcessorFactory(IManagedObjectConfiguration configuration,
            Func<IDataSetWriter<AuditRecord>> writerFactory)
            : base(writerFactory)
        {
            this.configuration = configuration;
        }

        public EventProcessorFactory(IManagedObjectConfiguration configuration,
            IDataSetWriter<AuditRecord> sourceWriter)
            : base(sourceWriter)
        {
            this.configuration = configuration;
        }

        public EventProcessorFactory(EventProcessorFactory other)
            : base(other)
        {
            // The base constructor runs before this check, so a null argument reaches the base
            // first.
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            this.configuration = other.configuration;
        }

        public override IEventProcessor<AuditRecord> Create()
        {
            return CreateAuditRecordProcessor();
        }

        public EventProcessorFactory Clone()
        {
            return new EventProcessorFactory(this);
        }

        private IEventProcessor<AuditRecord> CreateAuditRecordProcessor()
        {
            // GetWriter is inherited from the base factory and supplies the writer handed to each
            // new processor.
            return new AuditRecordProcessor(configuration, GetWriter());
        }
    }
}
