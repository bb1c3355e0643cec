/*
 * Flags site collections at risk under the Aic rules. Only site objects are covered. A principal
 * counts if AicPrincipalExpert classes it as an Aic global user, an Aic SharePoint user or an Aic
 * security principle. A permission counts if AicPermissionsExpert, built over the mapping given to
 * the constructor, puts it in any of five categories: read, write, delete, manage or admin.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.AicPermissions.Expert
{
    internal class AicRiskExpert : RiskExpertBase
    {
        /// <summary>
        /// Mapping from each AicRightsMappingSource to its set of permissions. The constructor
        /// keeps the reference it is given, and every IsRiskPermission call passes it to a new
        /// AicPermissionsExpert.
        /// </summary>
        private readonly Dictionary<AicRightsMappingSource, HashSet<Permissions>> _permissions;

        public AicRiskExpert(SiteCollectionExpertSettings expertSettings,
            Dictionary<AicRightsMappingSource, HashSet<Permissions>> permissions) : base(expertSettings)
        {
            _permissions = permissions;
        }

        public override string RiskName => o.kl(584465882);

        public override bool IsRiskObjectType(SpoObjectType objectType)
        {
            return objectType == SpoObjectType.Site;
        }

        public override bool IsRiskPrincipal(Principal principal)
        {
            // A fresh helper is built on each call. The three checks run left to right and stop at
            // the first match.
            var principalExpert = new AicPrincipalExpert();
            return principalExpert.IsAicGlobalUser(principal.Type) ||
                   principalExpert.IsAicSharePointUser(principal.Type) ||
                   principalExpert.IsAicSecurityPrinciple(principal);
        }

        public override bool IsRiskPermission(Permissions permission)
        {
            // The five category checks short-circuit, so the order only affects how many lookups
            // run.
            var permissionsExpert = new AicPermissionsExpert(_permissions);
            return permissionsExpert.IsAicReadPermission(permission) ||
                   permissionsExpert.IsAicWritePermission(permission) ||
                   permissionsExpert.IsAicDeletePermission(permission) ||
                   permissionsExpert.IsAicManagePermission(permission) ||
                   permissionsExpert.IsAicAdminPermission(permission);
        }
    }
}
