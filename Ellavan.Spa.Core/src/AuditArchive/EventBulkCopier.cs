// Written from its caller (AuditArchiveManagerParams.GetDefaultAuditArchiveCopierFactory, which 171's
// BackgroundTaskManagerHelper hands the archive manager) and modelled on the SharePoint Online twin
// (120 AuditRecordBulkCopier): the archive records of the instance's events. The on-premises event
// carries only its site collection and time, so a record holds those (as the change summary's records do,
// Reports.cs EmailChangeItemsFactory).
using System;
using System.Globalization;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Membership;
using ActivityRecord = Ellavan.Spa.Common.Core.AuditArchive.Models.ActivityRecord;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// One archive record per event, put in bulks of BulkNodeCount. With a membership provider (set for one
    /// move) a record also names the SharePoint groups of its site collection.
    /// </summary>
    internal sealed class EventBulkCopier : IAuditArchiveBulkDataCopier<Event>
    {
        private const string GroupPropertyName = "SharePointGroup";

        private readonly IManagedObject managedObject;
        private readonly Func<string> getItemValueFunc;
        private readonly AuditArchiveBulkDataCopier<Event> innerCopier;

        public EventBulkCopier(IManagedObject managedObject, Func<string> getItemValueFunc, IAuditArchiveGenericWriter archiveWriter,
            Ellavan.Spa.Common.Core.Delegates.TryGetNextRecordStrategy<Event> getNextRecordStrategy)
        {
            this.managedObject = managedObject ?? throw new ArgumentNullException(nameof(managedObject));
            this.getItemValueFunc = getItemValueFunc ?? throw new ArgumentNullException(nameof(getItemValueFunc));
            innerCopier = new AuditArchiveBulkDataCopier<Event>(archiveWriter, getNextRecordStrategy);
        }

        public IMembershipProvider MembershipProvider { get; set; }

        public int BulkNodeCount
        {
            get => innerCopier.BulkNodeCount;
            set => innerCopier.BulkNodeCount = value;
        }

        public void StartOperations()
        {
        }

        public void Copy(IDataSetReader<Event> reader, CancellationToken cancellationToken)
        {
            var itemValue = getItemValueFunc();
            var builder = new RecordNodeBuilder(new NodeFactory()) { ProductId = ProductInfo.Get().SubProductCode };
            innerCopier.Copy(reader, (container, e, token) =>
            {
                builder.NodeTime = e.Occurred;
                var node = builder.Build(ToActivityRecord(e, itemValue));
                if (node == null)
                    return 0;
                container.AddChild(node);
                return 1;
            }, cancellationToken);
        }

        public void EndOperations()
        {
        }

        private ActivityRecord ToActivityRecord(Event e, string itemValue)
        {
            var record = new ActivityRecord(ProductInfo.Get().AuditSystemId, managedObject, 0, e.Occurred)
            {
                AuditItemValue = itemValue,
                Where = e.SiteId.ToString("B", CultureInfo.InvariantCulture)
            };
            var groups = MembershipProvider?.GetGroups(e.SiteId);
            if (groups != null && groups.Count > 0)
            {
                record.Details = new RecordDetails
                {
                    NameValueProperties = groups.Select(g => new PropertyNameValue { InternalName = GroupPropertyName, Name = GroupPropertyName, Value = g.Name }).ToList()
                };
            }
            return record;
        }
    }
}
