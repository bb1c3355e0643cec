/*
 * Turns successful logon trace events that carry a Windows login name into activity records. The
 * trace is named "Windows Login Success" and covers event 14 only. GetAccessFilter extends the
 * shared logon filter, and ReadEventFilter keeps an event only when it has a Windows login name.
 * BuildChange then maps each kept event and its match count to a Successful record of type "NT
 * Logon".
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.EventsLibrary.Common;
using Action = Ellavan.SQLA.EventsLibrary.Common.Action;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public class NtLogonEventProcessor : LogonEventProcessorBase
    {
        public NtLogonEventProcessor(List<int> excludedDbs)
            : base(excludedDbs)
        {
        }

        #region Overrides of EventProcessorBase

        public override EventType EventType { get { return EventType.NtLogon; } }

        protected override string GetTraceName()
        {
            return "Windows Login Success";
        }

        protected override List<int> GetEvents()
        {
            // A single-element list. ReadEventFilter checks the same id and returns false for any
            // other, so the two must change together.
            return new[] { 14 }.ToList();
        }

        protected override List<string> GetAccessFilter()
        {
            var accessFilter = GetBaseLogonFilter();
            // Adds a condition leaving out the master database on top of the base logon
            // conditions.
            accessFilter.Add("DatabaseName <> 'master'");
            return accessFilter;
        }

        protected override bool ReadEventFilter(SqlEvent sqlEvent)
        {
            // This class and SqlLogonEventProcessor split event 14 between them. This filter
            // passes only rows with a non-empty NtLoginName, and that one passes only rows where
            // it is null or empty, so each such event passes exactly one of the two filters.
            if (sqlEvent.EventId == 14) return !string.IsNullOrEmpty(sqlEvent.NtLoginName);
            return false;
        }

        protected override IReadOnlyActivityRecord BuildChange(SqlEvent sqlEvent, int count, string where, string auditItemValue, string auditItemType)
        {
            // Each call builds a fresh record with a new CorrelationId. The account comes from
            // LoginName, not NtLoginName, and count is stored both as MatchedRecordsCount and as a
            // detail.
            var activityRecord = new ActivityRecord(
                CollectorGuid,
                MoGuid,
                (int)Action.Successful,
                sqlEvent.StartTimeUtc)
            {
                CorrelationId = System.Guid.NewGuid(),
                ObjectType = "NT Logon",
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
                    CreateCountDetail(count), CreateAppNameDetail(sqlEvent), CretateAgNameDetail()
                })
            };
            return activityRecord;
        }
        #endregion
    }
}
