/*
 * Holds the data risk assessment settings: one retention period in days, which defaults to 10 and
 * accepts any integer unchecked. ToString inserts the period into a decoded format string.
 */
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class DraSettings
    {
        private int _risksRetentionDays = 10;

        public int RisksRetentionDays
        {
            get
            {
                return _risksRetentionDays;
            }

            set
            {
                _risksRetentionDays = value;
            }
        }

        public override string ToString()
        {
            return string.Format(StringDecoder.GetString(67865255), RisksRetentionDays);
        }
    }
}
