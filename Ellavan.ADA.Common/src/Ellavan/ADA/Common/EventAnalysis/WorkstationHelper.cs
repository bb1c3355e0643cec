/*
 * Builds the Subject that records who made a change, on which domain controller and when, with its
 * source set to the event log.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Auditing.Services;
using System;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public static class WorkstationHelper
    {
        public static Subject CreateSubject(ELEntry entry)
        {
            // LogonId is parsed as hexadecimal, so "1A2B" becomes 6699; a null or empty id gives
            // 0, and text that is not hex throws.
            var subject = new Subject
            {
                Initiator = string.Format(@"{0}\{1}", entry.m_domain, entry.m_user),
                OriginatingServer = entry.DomainControllerName,
                ModificationTime = entry.m_dt,
                LogonId = string.IsNullOrEmpty(entry.LogonId) ? 0 : Convert.ToInt64(entry.LogonId, 16),
                Source = InformationSource.EventLog
            };

            return subject;
        }
    }
}
