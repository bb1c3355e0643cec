/*
 * Passes only error or critical error records without an error code whose source names either the
 * configured provider type or Common, compared ignoring case.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    public class SummaryReportErrorStatusFilter : IFilter<ServiceRecord>
    {
        private readonly ChangeProviderType _changeProviderType;

        public SummaryReportErrorStatusFilter(ChangeProviderType cpt)
        {
            _changeProviderType = cpt;
        }

        public bool Filter(ServiceRecord record)
        {
            // Source is compared with the enum member's name text, so a source of
            // "activedirectory" passes for ActiveDirectory.
            if (string.Equals(record.Source, _changeProviderType.ToString(), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(record.Source, ChangeProviderType.Common.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                if (record.Status == Status.StatusError ||
                    record.Status == Status.StatusCriticalError)
                {
                    return String.IsNullOrEmpty(record.ErrorCode);
                }
            }
            return false;
        }
    }
}
