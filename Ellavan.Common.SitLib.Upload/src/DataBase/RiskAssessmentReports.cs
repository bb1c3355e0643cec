/*
 * Risk assessment report ids numbered from 1, so the enum's default of zero names no report.
 */
using Ellavan.Common.SitLib.Upload.Properties;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public enum RiskAssessmentReports
    {
        SiteCollectionsWithGetLinkEnabled = 1,
        SitesWithAnonymousSharingEnabled = 2,
        ObjectsWithAnonymousOrEveryoneAccess = 3,
        SiteCollectionsWithObjectsWithDirectPermissions = 4

    }
}
