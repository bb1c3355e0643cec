/*
 * Flags list items and file objects that an Everyone, all-users or authenticated principal can
 * reach with any permission. The site collection settings go to the base class, and none of the
 * principal checks here use them.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    internal class FilesAndListItemsWithEveryoneAccessRiskExpert : RiskExpertBase
    {
        // Lost from the file; SnapshotRiskExpertFactory builds it with the site collection's settings.
        public FilesAndListItemsWithEveryoneAccessRiskExpert(SiteCollectionExpertSettings siteCollectionExpertSettings) : base(siteCollectionExpertSettings)
        {
        }

        public override string RiskName => RiskCatalog.FilesAndListItemsWithEveryoneAccess;


        /// <summary>
        /// A principal qualifies if any one of the three helper checks matches. They are tried left
        /// to right.
        /// </summary>
        public override bool IsRiskPrincipal(Principal principal)
        {
            return RiskExpertHelper.IsEveryonePrincipal(principal) ||
                   RiskExpertHelper.IsAllUsersPrincipal(principal) ||
                   RiskExpertHelper.IsAuthenticatedPrincipal(principal);
        }

        /// <summary>
        /// ListItem is accepted directly. Every other type is accepted only if IsObjectFile accepts
        /// it.
        /// </summary>
        public override bool IsRiskObjectType(SpoObjectType spoType)
        {
            return spoType == SpoObjectType.ListItem || RiskExpertHelper.IsObjectFile(spoType);
        }

        /// <summary>
        /// Whether the principal can reach the object at all decides the risk; any permission
        /// counts.
        /// </summary>
        public override bool IsRiskPermission(Permissions permission)
        {
            return RiskExpertHelper.IsAnyPermission(permission);
        }
    }
}
