/*
 * Defines the Teams risk expert, which flags files reachable by external or anonymous principals.
 * It uses the site collection settings held by RiskExpertBase and reports under one combined risk
 * name.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    internal partial class TeamsFilesSharedWithAnonymousAndExternalUsersRiskExpert : RiskExpertBase
    {
        // Lost from the file; SnapshotRiskExpertFactory builds it with the site collection's settings.
        public TeamsFilesSharedWithAnonymousAndExternalUsersRiskExpert(SiteCollectionExpertSettings siteCollectionExpertSettings) : base(siteCollectionExpertSettings)
        {
        }

        public override string RiskName => RiskCatalog.FilesSharedWithExternalAndAnonymousUsers;

        public override bool IsRiskPrincipal(Principal principal)
        {
            // The checks short-circuit, so the anonymous check runs only when the principal is not
            // flagged as external.
            return RiskExpertHelper.IsRiskExternalPrincipal(principal, this.siteCollectionExpertSettings) ||
                   RiskExpertHelper.IsRiskAnonymousPrincipal(principal, this.siteCollectionExpertSettings);
        }

        public override bool IsRiskObjectType(SpoObjectType objectType)
        {
            return RiskExpertHelper.IsObjectFile(objectType);
        }

        public override bool IsRiskPermission(Permissions permissions)
        {
            return RiskExpertHelper.IsAnyPermission(permissions);
        }
    }
}
