/*
 * Flags file objects that an anonymous principal can reach with any permission. Whether a
 * principal is anonymous is judged against the site collection settings held by the base class.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    internal class FilesSharedWithAnonymousUsersRiskExpert : RiskExpertBase
    {
        // Lost from the file; SnapshotRiskExpertFactory builds it with the site collection's settings.
        public FilesSharedWithAnonymousUsersRiskExpert(SiteCollectionExpertSettings siteCollectionExpertSettings) : base(siteCollectionExpertSettings)
        {
        }

        public override string RiskName => RiskCatalog.FilesSharedWithAnonymousUsers;

        public override bool IsRiskPrincipal(Principal principal)
        {
            // Only the anonymous check applies here. External principals count under
            // FilesSharedWithExternalUsersRiskExpert.
            return RiskExpertHelper.IsRiskAnonymousPrincipal(principal, siteCollectionExpertSettings);
        }

        public override bool IsRiskObjectType(SpoObjectType spoType)
        {
            return RiskExpertHelper.IsObjectFile(spoType);
        }

        public override bool IsRiskPermission(Permissions permission)
        {
            // Any permission qualifies, so the principal check alone decides the risk.
            return RiskExpertHelper.IsAnyPermission(permission);
        }
    }
}
