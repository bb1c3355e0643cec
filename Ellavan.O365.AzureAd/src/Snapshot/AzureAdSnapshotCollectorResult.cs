/*
 * Carries a collector's success flag and snapshot time; SnapshotTime defaults to the UTC moment
 * the instance was created, and the membership collector uses it to locate its directory.
 */
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class AzureAdSnapshotCollectorResult
    {
        bool _result;
        DateTime _snapshotTime = DateTime.UtcNow;

        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public DateTime SnapshotTime
        {
            get { return _snapshotTime; }
            set { _snapshotTime = value; }
        }
    }
}
