/*
 * Holds the four integer settings read from the integration parameters node: an activity record
 * count, a retry count, a retry delay and a delay multiplier. The setters are internal, so values
 * come from AuditArchiveSettingsReader. Nothing here checks ranges, so zero or negative values
 * pass through as read.
 */
namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    public class AuditArchiveSettings
    {
        private int _activityRecordCount;
        private int _retryCount;
        private int _retryDelayMilliseconds;
        private int _retryDelayMultiplier;
        
        public int ActivityRecordCount
        {
            get { return _activityRecordCount; }
            internal set { _activityRecordCount = value; }
        }

        public int RetryCount
        {
            get { return _retryCount; }
            internal set { _retryCount = value; }
        }

        public int RetryDelayMilliseconds
        {
            get { return _retryDelayMilliseconds; }
            internal set { _retryDelayMilliseconds = value; }
        }

        public int RetryDelayMultiplier
        {
            get { return _retryDelayMultiplier; }
            internal set { _retryDelayMultiplier = value; }
        }
    }
}
