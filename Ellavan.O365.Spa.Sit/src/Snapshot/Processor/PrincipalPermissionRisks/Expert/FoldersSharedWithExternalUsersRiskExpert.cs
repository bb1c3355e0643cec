/*
 * Flags folders on which an external principal, as judged against the site collection settings,
 * holds a permission. It has the same shape as the anonymous-folder expert and differs only in the
 * principal check and the risk name.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    internal class FoldersSharedWithExternalUsersRiskExpert : RiskExpertBase
    {
        public FoldersSharedWithExternalUsersRiskExpert(SiteCollectionExpertSettings siteCollectionExpertSettings) : base(siteCollectionExpertSettings) { }

        public override string RiskName => RiskCatalog.FoldersSharedWithExternalUsers;
        /// <summary>
        /// The external check takes the settings too, so the result for the same principal can
        /// depend on the site collection.
        /// </summary>
        public override bool IsRiskPrincipal(Principal principal) => RiskExpertHelper.IsRiskExternalPrincipal(principal, siteCollectionExpertSettings);
        public override bool IsRiskObjectType(SpoObjectType objectType) => RiskExpertHelper.IsObjectFolder(objectType);
        public override bool IsRiskPermission(Permissions permission) => RiskExpertHelper.IsAnyPermission(permission);
    }
}
