/*
 * Deletes one host through the group-membership SQL writer. It traces the attempt and turns any
 * failure into an error trace, so the exception never reaches the caller.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ReportAudit;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.DataAccess;
using Ellavan.AuditCoreHelpers.Logger;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services.Common;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.AicIntegration
{
    internal class AicDatabaseOutdatedHostValidator
    {
        public static void DeleteHost(IAicGroupMembershipSqlDataWriter sqlDataWriter, string hostName)
        {
            try
            {
                Trace.TraceInformation("Deleting host {0}", new object[] { hostName });
                sqlDataWriter.DeleteHost(hostName);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unable to delete host with exception: " + ex.Message + ". Please disable these hosts manually.");
            }
        }
    }
}
