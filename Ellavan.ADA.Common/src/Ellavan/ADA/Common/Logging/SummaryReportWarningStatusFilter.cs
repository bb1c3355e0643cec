/*
 * Passes only warning records without an error code whose source, ignoring case, is the configured
 * provider type's name or Common.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    public class SummaryReportWarningStatusFilter : IFilter<ServiceRecord>
    {
        private readonly ChangeProviderType _changeProviderType;

        public SummaryReportWarningStatusFilter(ChangeProviderType cpt)
        {
            _changeProviderType = cpt;
        }

        public bool Filter(ServiceRecord record)
        {
            if (string.Equals(record.Source, _changeProviderType.ToString(), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(record.Source, ChangeProviderType.Common.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                if (record.Status == Status.StatusWarning)
                {
                    // A warning with a non-empty error code is rejected, as is any record whose
                    // null source matches neither name.
                    return String.IsNullOrEmpty(record.ErrorCode);
                }
            }
            return false;
        }
    }
}
