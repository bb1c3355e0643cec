/*
 * Mailbox statistic snapshot options. They default to enabled with a seven-day interval, and a
 * fresh instance carries these defaults whenever no saved file is loaded.
 */
namespace Ellavan.O365.ExchangeOnline
{
    public class ExchangeOnlineStatisticSettings
    {
        private bool snapshotMailboxStatisticEnable = true;

        /// <summary>
        /// Unsigned, so a negative interval cannot be set, but zero is accepted.
        /// </summary>
        private uint snapshotStatisticIntervalDays = 7;

        public ExchangeOnlineStatisticSettings()
        {
        }

        public bool SnapshotMailboxStatisticEnable
        {
            get
            {
                return this.snapshotMailboxStatisticEnable;
            }
            set
            {
                this.snapshotMailboxStatisticEnable = value;
            }
        }

        public uint SnapshotStatisticIntervalDays
        {
            get
            {
                return this.snapshotStatisticIntervalDays;
            }
            set
            {
                this.snapshotStatisticIntervalDays = value;
            }
        }

        /// <summary>
        /// Produces one name-value line per property, which the settings manager writes to the
        /// trace.
        /// </summary>
        public override string ToString()
        {
            var dump = $"SnapshotMailboxStatisticEnable {this.SnapshotMailboxStatisticEnable}\r\n";

            dump += $"SnapshotStatisticIntervalDays {this.SnapshotStatisticIntervalDays}\r\n";

            return dump;
        }
    }
}
