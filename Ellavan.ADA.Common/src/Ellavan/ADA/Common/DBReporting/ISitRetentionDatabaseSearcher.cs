/*
 * Contract that returns a list of reporting settings.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.DBReporting
{
    public interface ISitRetentionDatabaseSearcher
    {
        List<ReportingSettings> GetReportingSettings();
    }
}
