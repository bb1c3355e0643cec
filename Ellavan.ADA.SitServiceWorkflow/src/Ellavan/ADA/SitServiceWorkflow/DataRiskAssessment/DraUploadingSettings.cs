/*
 * Keeps the time of the last processed dump, which starts at DateTime.MinValue until set. ToString
 * renders it as a decoded prefix followed by its ISO 8601 text.
 */
using System;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class DraUploadingSettings
    {
        private DateTime _lastProcessedDump = DateTime.MinValue;

        public DateTime LastProcessedDump
        {
            get
            {
                return _lastProcessedDump;
            }

            set
            {
                _lastProcessedDump = value;
            }
        }

        public override string ToString()
        {
            return StringDecoder.GetString(67865447) + DateTimeFunctions.DateTimeToIso8601String(LastProcessedDump);
        }
    }
}
