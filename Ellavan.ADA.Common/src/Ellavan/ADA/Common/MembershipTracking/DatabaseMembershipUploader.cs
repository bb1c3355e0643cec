/*
 * Wraps a membership history tracker obtained from MembershipHistoryTrackerFactory for one domain,
 * database and account, and uploads its data through SaveToDatabase.
 */
namespace Ellavan.ADA.Common.MembershipTracking
{
    using global::MembershipTracker.Data;
    using global::MembershipTracker.Interfaces.Core;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    public class DatabaseMembershipUploader : DisposableObject
    {
        private IMembershipHistoryTracker membershipHistoryTracker;

        public DatabaseMembershipUploader(
            string currentDomainName, IDatabase database, AccountInfo accountInfo)
        {
            // Only the database's Name is passed on to the factory.
            membershipHistoryTracker = MembershipHistoryTrackerFactory.GetMembershipHistoryTracker(
                currentDomainName, database.Name, accountInfo);
        }

        public void SaveToDatabase(SQLDBConnectionSettings settings)
        {
            this.membershipHistoryTracker.UploadToSSRSDB(settings);
        }

        /// <summary>
        /// Disposes the tracker once and clears the field, so a repeated release skips it; calling
        /// SaveToDatabase after release throws NullReferenceException.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            if (membershipHistoryTracker != null)
            {
                membershipHistoryTracker.Dispose();
                membershipHistoryTracker = null;
            }

            base.ReleaseManagedResources();
        }
    }
}
