/*
 * Holds the storage audit settings read and written by AuditServiceSettingsStorage, here only the
 * rename state-in-time schedule interval.
 */
namespace Ellavan.ADA.StorageAudit.Settings
{
    public class AuditServiceSettings
    {
        private int mRenameStateInTimeScheduleInterval;

        public int RenameStateInTimeScheduleInterval
        {
            get { return mRenameStateInTimeScheduleInterval; }
            set { mRenameStateInTimeScheduleInterval = value; }
        }
    }
}
