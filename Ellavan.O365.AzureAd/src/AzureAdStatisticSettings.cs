namespace Ellavan.O365.AzureAd
{
    public class AzureAdStatisticSettings
    {
        /// <summary>
        /// Need to make an Azure Ad snapshot for Statistic
        /// </summary>
        public bool SnapshotStatisticEnable { get; set; } = true;

        /// <summary>
        /// Azure Ad Snapshot period in days for Statistic
        /// </summary>
        public uint SnapshotStatisticIntervalDays { get; set; } = 7;

        /// <summary>
        /// The two parts are joined with no separator, e.g. "SnapshotStatisticEnable:
        /// TrueSnapshotStatisticIntervalDays: 7".
        /// </summary>
        public override string ToString()
        {
            var result = $"SnapshotStatisticEnable: {SnapshotStatisticEnable}";
            result +=    $"SnapshotStatisticIntervalDays: {SnapshotStatisticIntervalDays}";
            return result;
        }
    }
}
