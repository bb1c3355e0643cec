/*
 * Reports NtFailedLogon events. It sets up a trace of event 20 with the shared excluded-database
 * filters, and keeps only events that carry a non-empty NtLoginName. Each kept event becomes a
 * failed-action record on an account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public class NtFailedLogonEventProcessor :
        LogonEventProcessorBase
    {
        public NtFailedLogonEventProcessor(List<int> excludedDbs)
            : base(excludedDbs)
        {
        }

        public override EventType EventType
        {
            get { return EventType.NtFailedLogon; }
        }

        protected override string GetTraceName()
        {
            return Ellavan.Common.Caption.CaptionManager.GetString("NT_FAILED_LOGON");
        }

        protected override List<int> GetEvents()
        {
            // Event 20 is the only event this trace requests; ReadEventFilter checks for the same
            // ID.
            return new List<int> { 20 }.ToList();
        }

        protected override List<string> GetAccessFilter()
        {
            var logonFilter = GetBaseLogonFilter();
            return logonFilter;
        }

        protected override bool ReadEventFilter(SqlEvent sqlEvent)
        {
            // Events of ID 20 with no NtLoginName are dropped, as is every other ID.
            if (sqlEvent.EventId == 20)
                return !string.IsNullOrEmpty(sqlEvent.NtLoginName);

            return false;
        }

        protected override Ellavan.Common.AuditCore.AuditArchive.Interfaces.IReadOnlyActivityRecord BuildChange(SqlEvent sqlEvent, int count, string @where, string auditItemValue, string auditItemType)
        {
            var activity = new ActivityRecord(CollectorGuid, MoGuid, ActionTypes.Failed, sqlEvent.StartTimeUtc);
            // A new correlation ID is drawn for each record, so records do not share one.
            activity.CorrelationId = Guid.NewGuid();
            activity.ObjectType = Common.ObjectTypes.Account;
            activity.ObjectPath = GetObjectPath(sqlEvent);
            activity.Where = @where;
            // The account name comes from LoginName, not from the NtLoginName that the filter
            // checked.
            activity.Account = new Account {Name = sqlEvent.LoginName};
            activity.NetworkInfoItems = GetNetworkInfo(sqlEvent);
            activity.ManagedObjectName = MoName;
            activity.AuditItemValue = auditItemValue;
            activity.AuditItemType = auditItemType;
            // Count is the number of events the buffer merged into this one; CreateCountDetail
            // adds a readable note only when it is two or more.
            activity.MatchedRecordsCount = count;

            var details = new RecordDetails();

            // GetDetails yields an empty sequence when the error detail is null, which happens
            // when Error and State are both zero.
            details.ErrorCauseMessages = GetDetails(CreateErrorDetail(sqlEvent));

            details.NameValueProperties = GetDetails(
                CreateCountDetail(count),
                CreateAppNameDetail(sqlEvent),
                CretateAgNameDetail());

            activity.Details = details;

            return activity;
        }
    }
}
