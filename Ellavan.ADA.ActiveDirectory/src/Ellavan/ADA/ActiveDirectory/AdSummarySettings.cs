/*
 * Holds the time of the last processed summary dump, which stays DateTime.MinValue until set, and
 * renders it as text in ISO 8601 form.
 */
using System;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.ActiveDirectory
{
    public class AdSummarySettings
    {
        public AdSummarySettings() { }

        private DateTime lastProcessedSummaryDumpTime = DateTime.MinValue;

        public DateTime LastProcessedSummaryDumpTime
        {
            get { return lastProcessedSummaryDumpTime; }
            set { lastProcessedSummaryDumpTime = value; }
        }

        public override string ToString()
        {
            return "LastProcessedSummaryDumpTime: " + DateTimeFunctions.DateTimeToIso8601String(LastProcessedSummaryDumpTime);
        }
    }
}
