/*
 * Turns successful logon trace events without a Windows login name into Successful activity
 * records of type "SQL Logon". It covers event 14 under the trace name "Windows Login Success" and
 * extends the base logon filter to leave out master. Its ReadEventFilter passes exactly the event
 * 14 rows that NtLogonEventProcessor's filter rejects.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.EventsLibrary.Common;
using Action = Ellavan.SQLA.EventsLibrary.Common.Action;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public class SqlLogonEventProcessor : LogonEventProcessorBase
    {
        public SqlLogonEventProcessor(List<int> excludedDbs)
            : base(excludedDbs)
        {
        }

        #region Overrides of EventProcessorBase

        public override EventType EventType { get { return EventType.SqlLogon; } }

        protected override string GetTraceName()
        {
            // Returns the same trace name as NtLogonEventProcessor. The two processors differ in
            // EventType, ReadEventFilter and the object type of their records, not in this name.
            return "Windows Login Success";
        }

        protected override List<int> GetEvents()
        {
            // The same single event as NtLogonEventProcessor. ReadEventFilter returns false for
            // every other id.
            return new[] { 14 }.ToList();
        }

        protected override List<string> GetAccessFilter()
        {
            var accessFilter = GetBaseLogonFilter();
            accessFilter.Add("DatabaseName <> 'master'");
            return accessFilter;
        }

        protected override bool ReadEventFilter(SqlEvent sqlEvent)
        {
            // An event 14 whose NtLoginName is null or "" passes here. One with any non-empty
            // value fails here and passes NtLogonEventProcessor's filter instead.
            if (sqlEvent.EventId == 14) return string.IsNullOrEmpty(sqlEvent.NtLoginName);
            return false;
        }

        protected override IReadOnlyActivityRecord BuildChange(SqlEvent sqlEvent, int count, string where, string auditItemValue, string auditItemType)
        {
            // Built as in NtLogonEventProcessor but with object type "SQL Logon". The account name
            // is taken from LoginName, and each call gets a new CorrelationId.
            var activityRecord = new ActivityRecord(
                CollectorGuid,
                MoGuid,
                (int)Action.Successful,
                sqlEvent.StartTimeUtc)
            {
                CorrelationId = System.Guid.NewGuid(),
                ObjectType = "SQL Logon",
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
