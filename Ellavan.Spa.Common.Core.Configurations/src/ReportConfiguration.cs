/*
 * Holds a report's email settings: recipients keyed by Guid, formats as EmailReportType flags, a
 * delivery time and a period. The copy constructor builds a new dictionary holding the same
 * entries, so adding or removing recipients on one object leaves the other unchanged.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    [Flags]
    public enum EmailReportType
    {
        /// <summary>
        /// Html is zero, so it means no flag is set. HasFlag(Html) is true for every value, and Csv
        /// | Zip gives 3.
        /// </summary>
        Html = 0,
        Csv = 1,
        Zip = 2,
        AuditLogEntries = 4,
        Alerts = 8
    }

    public class ReportConfiguration
    {
        public ReportConfiguration()
        {
            Recipients = new Dictionary<Guid, Recipient>();
            EmailReportType = EmailReportType.Html;
            DeliveryTime = new TimeSpan(0);
            Period = new TimeSpan(0);
        }

        public ReportConfiguration(ReportConfiguration other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Recipients = new Dictionary<Guid, Recipient>(other.Recipients);
            EmailReportType = other.EmailReportType;
            DeliveryTime = other.DeliveryTime;
            Period = other.Period;
        }

        public IDictionary<Guid, Recipient> Recipients { get; }

        public EmailReportType EmailReportType { get; set; }

        public TimeSpan DeliveryTime { get; set; }

        public TimeSpan Period { get; set; }
    }
}
