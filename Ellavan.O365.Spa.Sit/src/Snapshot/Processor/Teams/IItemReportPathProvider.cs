/*
 * Gives report locations: fixed data and temp folders, plus final, temp and raw temp report paths,
 * each built from a tenant site UTC time.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams
{
    interface IItemReportPathProvider
    {
        string DataFolder { get; }

        string TempReportFolder { get; }

        string TempRawReportFolder { get; }

        string TempTeamsFolder { get; }

        string GeReportPath(DateTime tenantSiteUtcTime);

        string GetTempReportPath(DateTime tenantSiteUtcTime);

        string GetTempRawReportPath(DateTime tenantSiteUtcTime);
    }
}
