/*
 * Shared base for processors that report read access to schema objects. It builds the record for
 * each matched event as a Read action of type "Object". It also supplies GetBaseReadAccessFilters,
 * which subclasses extend with their own database conditions. The database-scoped and server-wide
 * read processors here both start from it.
 */
using System.Collections.Generic;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.EventsLibrary.Common;
using Action = Ellavan.SQLA.EventsLibrary.Common.Action;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public abstract class ReadAccessBaseEventProcessor : AuditSchemaObjectAccessBaseEventProcessor
    {
        protected ReadAccessBaseEventProcessor(Dictionary<OmitType, List<string>> omits)
            : base(omits)
        {
        }

        /// <summary>
        /// Same shape as the logon processors' records apart from the Read action and the "Object"
        /// type. Each call gets a new CorrelationId, even for the same event, and count is kept
        /// both as MatchedRecordsCount and as a detail.
        /// </summary>
        protected override IReadOnlyActivityRecord BuildChange(SqlEvent sqlEvent, int count, string where, string auditItemValue, string auditItemType)
        {
            var activityRecord = new ActivityRecord(
                CollectorGuid,
                MoGuid,
                (int)Action.Read,
                sqlEvent.StartTimeUtc)
            {
                CorrelationId = System.Guid.NewGuid(),
                ObjectType = "Object",
                ObjectPath = GetObjectPath(sqlEvent),
                Where = where,
                Account = new Account { Name = sqlEvent.LoginName },
                NetworkInfoItems = GetNetworkInfo(sqlEvent),
                ManagedObjectName = MoName,
                AuditItemValue = auditItemValue,
                AuditItemType = auditItemType,
                MatchedRecordsCount = count,
            };
            activityRecord.Details = new RecordDetails
            {
                NameValueProperties = GetDetails<PropertyNameValue>(new[]
                {
                    CreateCountDetail(count),
                    CreateAppNameDetail(sqlEvent), CretateAgNameDetail()
                })
            };
            return activityRecord;
        }

        /// <summary>
        /// Takes the list from GetBaseAccessFilters and adds conditions leaving out master and the
        /// SERVER_PREFERENCES object. Callers then append their own database conditions to the
        /// returned list.
        /// </summary>
        protected List<string> GetBaseReadAccessFilters()
        {
            var accessFilter = GetBaseAccessFilters();
            accessFilter.Add("DatabaseName <> 'master'");
            accessFilter.Add("ObjectName <> 'SERVER_PREFERENCES'");
            return accessFilter;
        }
    }
}
