/*
 * Turns failed logon trace events without a Windows login name into Failed activity records of
 * type "SQL Logon". Unlike the successful logon processors, it also overrides GetInitInfo, covers
 * event 20 and adds no master condition to the base logon filter. ReadEventFilter keeps event 20
 * only when NtLoginName is null or empty. BuildChange adds the event's error as an error-cause
 * detail, next to the count, application and CretateAgNameDetail details.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.EventsLibrary.Common;
using Action = Ellavan.SQLA.EventsLibrary.Common.Action;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public class SqlFailedLogonEventProcessor: LogonEventProcessorBase
    {
        public SqlFailedLogonEventProcessor(List<int> excludedDbs)
            : base(excludedDbs)
        {
        }

        #region Overrides of LogonEventProcessorBase

        public override EventType EventType { get { return EventType.SqlFailedLogon; } }

        protected override TraceInitInfo GetInitInfo()
        {
            // Passes the same trace name and event id that GetTraceName and GetEvents return, plus
            // an empty list. All three places have to stay in step if the event id changes.
            return new TraceInitInfo(
                "Audit Login Failed", new[] { 20 }.ToList(),
                new List<string>()
                );
        }

        protected override string GetTraceName()
        {
            return "Audit Login Failed";
        }

        protected override List<int> GetEvents()
        {
            return new[] { 20 }.ToList();
        }

        protected override List<string> GetAccessFilter()
        {
            // No master condition is added here, unlike in the successful logon processors, so the
            // list is the base logon filter as returned.
            var accessFilter = GetBaseLogonFilter();
            return accessFilter;
        }

        protected override bool ReadEventFilter(SqlEvent sqlEvent)
        {
            // Failed logons that carry a Windows login name return false, as does any id other
            // than 20.
            if (sqlEvent.EventId == 20) return string.IsNullOrEmpty(sqlEvent.NtLoginName);
            
            return false;
        }
        protected override IReadOnlyActivityRecord BuildChange(SqlEvent sqlEvent, int count, string where, string auditItemValue, string auditItemType)
        {
            // Action.Failed is what tells this record apart from the successful SQL logon record,
            // which shares the "SQL Logon" object type.
            var activityRecord = new ActivityRecord(
                CollectorGuid,
                MoGuid,
                (int)Action.Failed,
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
                ErrorCauseMessages = GetDetails<PropertyErrorCauseMessage>(new[]{CreateErrorDetail(sqlEvent)}),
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
