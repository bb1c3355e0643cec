/*
 * Clears a domain's membership history when membership collection is on or the nested-groups
 * registry value equals 1; otherwise it does nothing.
 */
using System.Diagnostics;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Repository
{
    public class DatabaseFilesRetentionPolicy
    {
        #region Static Methods
        public static void ClearMembershipHistory(string domainName, bool membershipDataCollectionEnabled, IDatabase database, AccountInfo accountInfo)
        {
            if (membershipDataCollectionEnabled || Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1)
            {
                Trace.TraceInformation("Start performing the Membership database retention policy");

                // The tracker is disposed as soon as the clear finishes, even if it throws; the
                // exception then propagates to the caller.
                using (IMembershipManager membershipTracker = MembershipManagerFactory.GetMembershipTracker(domainName, database, accountInfo))
                {
                    membershipTracker.ClearMembershipHistory();
                }
            }
        }
        #endregion// Static Methods
    }// class DatabaseFilesRetentionPolicy
}
