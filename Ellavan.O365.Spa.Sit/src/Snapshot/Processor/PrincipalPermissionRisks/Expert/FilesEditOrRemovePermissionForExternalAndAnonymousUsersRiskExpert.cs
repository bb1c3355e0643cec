/*
 * Flags file objects on which an external or anonymous principal, as judged against the site
 * collection settings, holds an edit or remove permission.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    internal class FilesEditOrRemovePermissionForExternalAndAnonymousUsersRiskExpert : RiskExpertBase
    {
        // Lost from the file; SnapshotRiskExpertFactory builds it with the site collection's settings.
        public FilesEditOrRemovePermissionForExternalAndAnonymousUsersRiskExpert(SiteCollectionExpertSettings siteCollectionExpertSettings) : base(siteCollectionExpertSettings)
        {
        }

        public override string RiskName => RiskCatalog.EditPermissionsForExternalAndAnonymousUsers;

        public override bool IsRiskPrincipal(Principal principal)
        {
            // Both checks receive the settings held by the base class, so their answers depend on
            // the site collection the expert was built for.
            return RiskExpertHelper.IsRiskExternalPrincipal(principal, siteCollectionExpertSettings) ||
                   RiskExpertHelper.IsRiskAnonymousPrincipal(principal, siteCollectionExpertSettings);
        }

        public override bool IsRiskObjectType(SpoObjectType spoType)
        {
            return RiskExpertHelper.IsObjectFile(spoType);
        }

        public override bool IsRiskPermission(Permissions permission)
        {
            // Either an edit or a remove permission is enough on its own.
            return RiskExpertHelper.IsEditPermission(permission) || RiskExpertHelper.IsRemovePermission(permission);
        }
    }
}
