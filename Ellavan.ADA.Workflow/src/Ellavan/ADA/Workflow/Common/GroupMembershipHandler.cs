/*
 * Refreshes group membership tracking for one domain from a batch of directory changes. Process
 * copies the changes into an ADChanges container and hands it to GroupMembershipTracking together
 * with a shared logRecords list, which the tracker fills in place. An exception becomes one error
 * record for the domain. Afterwards every record in the list is written through the injected
 * logger, so records gathered before a failure still reach the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Utils;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Workflow.Common
{
    public class GroupMembershipHandler : IChangeHandler
    {
        private string domainName;
        private IDatabase database;
        private readonly Ellavan.AuditCoreHelpers.ConfigurationDataModel.AccountInfo accountInfo;
        private ILogger logger;

        public GroupMembershipHandler(
                string domainName
            ,   IDatabase database 
            ,   Ellavan.AuditCoreHelpers.ConfigurationDataModel.AccountInfo accountInfo
            ,   ILogger logger)
        {
            this.domainName = domainName;
            this.database = database;
            this.accountInfo = accountInfo;
            this.logger = logger;
        }

        public void Process(IEnumerable<IChange> changes)
        {

            // A null or empty batch returns before any tracing or tracker creation, so nothing is
            // logged for it.
            if (changes == null || !changes.Any())
            {
                return;
            }

            Trace.TraceInformation("BEGIN Refresh Group Membership...");

            // Declared outside the try block so the loop below can still write records that
            // RefreshMembership added before throwing.
            List<ServiceRecord> logRecords = new List<ServiceRecord>();

            try
            {
                // A new tracker is built on every call, so the handler keeps no tracking state
                // between batches.
                GroupMembershipTracking groupMembershipTracking = new GroupMembershipTracking(
                    this.domainName, this.database, this.accountInfo);

                ADChanges groupMembershipChanges = new ADChanges();                                   
                
                //to avoid to store changes twice 
                groupMembershipChanges.changes.AddRange(changes.ToList());

                groupMembershipTracking.RefreshMembership(
                        groupMembershipChanges                    
                    ,   logRecords);
            }
            catch (Exception ex)
            {
                // The exception message goes twice through StringHelper.RemoveDoubles with the
                // same fixed prefix before it is formatted into the resource text.
                string error = String.Format(Ellavan.ADA.Common.Properties.Resources.STR_ERROR_GROUP_MEMBERSHIP_REFRESH,
                    StringHelper.RemoveDoubles(StringHelper.RemoveDoubles(ex.Message, "Static error reported from Ellavan.Auditing.Services: "), "Static error reported from Ellavan.Auditing.Services: "));

                // The error record is logged before any records the tracker collected, and it
                // carries the domain name and the WinAuditDomain provider type.
                this.logger.LogRecord(new ServiceRecord(error,
                        domainName,
                        Status.Error,
                        ChangeProviderType.WinAuditDomain.ToString()));

                Trace.TraceError("An exception occurs when refreshing the group membership \r\n {0}", 
                    ex.ToString());
            }

            if (logRecords != null && logRecords.Count > 0)
            {
                foreach (ServiceRecord record in logRecords)
                {
                    this.logger.LogRecord(record);
                }
            }

            Trace.TraceInformation("END Refresh Group Membership...");
        }
    }
}
