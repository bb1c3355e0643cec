/*
 * Holds one retention period, which starts at 0; ToString renders a value of 30 as
 * "StaRetentionPeriod: 30 days".
 */
namespace Ellavan.ADA.Common.Settings
{
    public class RetentionSettings
    {
        private int staRetentionPeriod;

        public int StaRetentionPeriod
        {
            get { return staRetentionPeriod; }
            set { staRetentionPeriod = value; }
        }

        public override string ToString()
        {
            return string.Format("StaRetentionPeriod: {0} days", StaRetentionPeriod);
        }
    }
}
