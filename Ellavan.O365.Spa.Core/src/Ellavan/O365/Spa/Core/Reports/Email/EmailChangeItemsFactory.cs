/*
 * Turns the audit records behind a report data item into audit nodes for email change reports.
 * Create asks the source for its items, hands their data set accessors to GetRecords, and expands
 * every record it reads into nodes through AuditNodeFactory. The audit system, managed object,
 * tenant name and item path given to the constructor go unchanged into each node-creation call.
 * All the node building is deferred LINQ, so it runs only when the caller enumerates the result.
 */
namespace Ellavan.O365.Spa.Core.Reports.Email
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.AuditCore;
    using Ellavan.Common.AuditCore.AuditArchive;
    using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.AuditArchive;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Common.UserAgent.Interfaces;

    /// <summary>
    /// Provides a method for creating record nodes
    /// </summary>
    public class EmailChangeItemsFactory<TKey, TPosition> : ICreationPolicy<IEnumerable<IACNode>>
    {
        private readonly IReportDataItem<TKey, AuditRecord, TPosition> source;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly IDataSetReaderLogEventFactory logEventFactory;
        private readonly Guid auditSystem;
        private readonly IManagedObject managedObject;
        private readonly string tenantName;
        private readonly string itemValue;
        private readonly IUserAgentProcessor<string> userAgentProcessor;

        /// <summary>
        /// Creates new instance of <see cref="EmailChangeItemsFactory{TKey,TPosition}"/>.
        /// </summary>
        /// <param name="auditSystem">Id of audit system.</param>
        /// <param name="managedObject">Object monitored by spa.</param>
        /// <param name="tenantName">SP or OD domain</param>
        /// <param name="itemValue">path for added/removed item</param>
        public EmailChangeItemsFactory(Guid auditSystem, IManagedObject managedObject, string tenantName, string itemValue, IReportDataItem<TKey, AuditRecord, TPosition> source, IDataSetWriter<LogEventInfo> logWriter, IDataSetReaderLogEventFactory logEventFactory, IUserAgentProcessor<string> userAgentProcessor)
        {
            this.source = source;
            this.logWriter = logWriter;
            this.logEventFactory = logEventFactory;
            this.auditSystem = auditSystem;
            this.managedObject = managedObject;
            this.tenantName = tenantName;
            this.itemValue = itemValue;
            this.userAgentProcessor = userAgentProcessor;
        }

        /// <summary>
        /// Creates and returns <see cref="IACNode"/> instances.
        /// </summary>
        public IEnumerable<IACNode> Create()
        {
            var items = this.source.GetItems();
            // This Select is deferred, so SafeCast runs on each accessor only when the reader
            // enumerates the sequence, not at this line.
            var records = this.GetRecords(items.Select(i => Ellavan.Spa.Common.Utils.SafeCast<IDataSetAccessor<AuditRecord>>(i.DataSetAccessor)));

            // ProductInfo.Get builds a fresh ProductInfo on each call. SubProductCode comes from
            // the static subProductCode field, which the static constructor sets to 90 unless
            // other code changes it first.
            var recordNodeBuilder = new RecordNodeBuilder(new NodeFactory())
            {
                ProductId = Ellavan.O365.Spa.Core.ProductInfo.Get().SubProductCode
            };

            // One record can yield several nodes, and SelectMany flattens them into one sequence.
            // Because it is deferred, each enumeration of the returned sequence calls
            // CreateAuditNodes again for every record.
            var acNodes = records.SelectMany(x => AuditNodeFactory.CreateAuditNodes(x, this.auditSystem, this.managedObject, this.tenantName, this.itemValue, recordNodeBuilder, this.userAgentProcessor, null));
            
            return acNodes;
        }

        private IEnumerable<AuditRecord> GetRecords(IEnumerable<IDataSetAccessor<AuditRecord>> dataSetAccessors)
        {
            // A new reader is made on every call. It takes the log event factory, and the log
            // writer is passed to GetRecords as well.
            var dataSetReader = new DataSetCustomReader(this.logEventFactory);
            var result = dataSetReader.GetRecords<AuditRecord>(dataSetAccessors, this.logWriter);
            return result;
        }
    }
}
