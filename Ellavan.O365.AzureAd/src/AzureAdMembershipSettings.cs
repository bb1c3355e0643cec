/*
 * Holds the tunables for membership collection, each a plain property over a backing field with a
 * built-in default, so a new instance is already a complete default configuration.
 * AzureAdMembershipSettingsManager returns such an instance when no settings file can be loaded,
 * and ToString renders every value on one line for the trace it writes then.
 */
using System.Xml.Serialization;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdMembershipSettings
    {
        public AzureAdMembershipSettings()
        { }

        /// <summary>
        /// Collection is on by default, while the snapshot option below is off.
        /// </summary>
        bool _membershipEnabled = true;
        public bool MembershipCollectingEnabled
        {
            get { return _membershipEnabled; }
            set { _membershipEnabled = value; }
        }

        bool _useSnapshotMembershipInfo = false;
        public bool UseSnapshotMembershipInfo
        {
            get { return _useSnapshotMembershipInfo; }
            set { _useSnapshotMembershipInfo = value; }
        }

        /// <summary>
        /// Defaults to 100. The setter has no range check, so zero or negative values are stored as
        /// given, as with every setter in this class.
        /// </summary>
        int _groupWorkBatch = 100;
        public int GroupWorkBatch
        {
            get { return _groupWorkBatch; }
            set { _groupWorkBatch = value; }
        }

        /// <summary>
        /// Both the retry count of 2 and the timeout of 10 are only defaults; the setters accept
        /// any int.
        /// </summary>
        int _globalRetryCount = 2;
        public int GlobalRetryCount
        {
            get { return _globalRetryCount; }
            set { _globalRetryCount = value; }
        }

        int _globalRetryTimeoutSec = 10;
        public int GlobalRetryTimeoutSec
        {
                get { return _globalRetryTimeoutSec; }
            set { _globalRetryTimeoutSec = value; }
        }

        /// <summary>
        /// Defaults to 20.
        /// </summary>
        int _msGraphBatchSize = 20;
        public int MsGraphBatchSize
        {
            get { return _msGraphBatchSize; }
            set { _msGraphBatchSize = value; }
        }


        /// <summary>
        /// Defaults to 3, separate from GlobalRetryCount.
        /// </summary>
        int _batchingErrorRetryCount = 3;
        public int BatchingErrorRetryCount
        {
            get { return _batchingErrorRetryCount; }
            set { _batchingErrorRetryCount = value; }
        }

        /// <summary>
        /// Both wait values default to 0, unlike BatchingMinimumRetryAfterTime, which defaults to
        /// 60.
        /// </summary>
        int _batchingNextPageWaitTime = 0;
        public int BatchingNextPageWaitTime
        {
            get { return _batchingNextPageWaitTime; }
            set { _batchingNextPageWaitTime = value; }
        }

        int _batchingMandatoryWaitTime = 0;

        public int BatchingMandatoryWaitTime
        {
            get { return _batchingMandatoryWaitTime; }
            set { _batchingMandatoryWaitTime = value; }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        bool _batchingEnsureRetryAfterTime = false;

        public bool BatchingEnsureRetryAfterTime
        {
            get { return _batchingEnsureRetryAfterTime; }
            set { _batchingEnsureRetryAfterTime = value; }
        }

        int _batchingMinimumRetryAfterTime = 60;

        public int BatchingMinimumRetryAfterTime
        {
            get { return _batchingMinimumRetryAfterTime; }
            set { _batchingMinimumRetryAfterTime = value; }
        }

        /// <summary>
        /// Lists all eleven settings; a new property appears in the trace only if it is also added
        /// to this string.
        /// </summary>
        public override string ToString()
        {
            return $"Membership collecting settings. Enabled:{this.MembershipCollectingEnabled}, UseSnapshotMembershipInfo: {this.UseSnapshotMembershipInfo}, Group work batch: {this.GroupWorkBatch}, GlobalRetryCount:{GlobalRetryCount}, "+
                $"GlobalRetryTimeoutSec:{GlobalRetryTimeoutSec}, MsGraphBatchSize: {MsGraphBatchSize}, BatchingErrorRetryCount = {BatchingErrorRetryCount}, BatchingNextPageWaitTime = {BatchingNextPageWaitTime}, " +
                $"BatchingMandatoryWaitTime = {BatchingMandatoryWaitTime}, BatchingEnsureRetryAfterTime = {BatchingEnsureRetryAfterTime}, BatchingMinimumRetryAfterTime = {BatchingMinimumRetryAfterTime}";
        }
    }
}
