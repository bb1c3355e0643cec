/*
 * Reads the last stored data collection result for a managed object and scope under the Azure AD
 * audited system. It returns null both when no result is stored and when the last run was skipped
 * because of access rights, so the return value alone does not tell those two cases apart.
 */
using System;
using System.Diagnostics;

using Ellavan.AuditCoreHelpers.DataCollectionStatus;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.Resources;

namespace Ellavan.O365.AzureAd
{
    static class DataCollectionStatusHelper
    {
        internal static DataCollectionResult GetLastValidStatus(Guid managedObjectId, string scopeName)
        {
            Trace.TraceInformation(@"Getting last valid collection status for '" + scopeName + "' scope");

            // The status is always read under the fixed Azure AD audited system GUID, not under
            // one passed in.
            ISubsystemCollectionStatusReader statusManager = new SubsystemCollectionStatusManager(
                                                                     managedObjectId,
                                                                     AzureAdConfigurationProvider.AzureAdAuditedSystemGuid,
                                                                     scopeName);

            if (statusManager.TryReadDataCollectionResult(out DataCollectionResult dataCollectionResult))
            {
                Trace.TraceInformation(@"Last collection status for '" + scopeName + @"' scope: " + dataCollectionResult.ToString());

                // Only SkippedDueToAccessRights is filtered out; every other state is returned to
                // the caller.
                if (
                    dataCollectionResult.State ==  ManagedObjectsDataCollectionState.SkippedDueToAccessRights
                    )
                {
                    Trace.TraceWarning(
                        "Previous data collection failed due to access rights problem, so " 
                        + TechnicalResources.ReportingWorkflowSubsystem 
                        + " run will be skipped");
                    return null;
                }

                return dataCollectionResult;
            }

            Trace.TraceInformation(@"No last collection status found for '" + scopeName + @"' scope");
            return null;
        }
    }
}
