/*
 * Defines the base for a single risk rule. Subclasses supply a name and three separate tests:
 * principal, permission and object type. The base joins these tests into two combined checks, and
 * it holds the site collection settings that subclasses pass to their helper tests.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    internal abstract class RiskExpertBase : IRiskExpert
    {
        public abstract string RiskName { get; }
        protected readonly SiteCollectionExpertSettings siteCollectionExpertSettings;

        protected RiskExpertBase(SiteCollectionExpertSettings siteCollectionExpertSettings)
        {
            // Subclasses read this field in their overrides, so it is set once here and never
            // reassigned.
            this.siteCollectionExpertSettings = Throw.IfNullElseReturn(siteCollectionExpertSettings, "siteCollectionExpertSettings is null");
        }

        public abstract bool IsRiskPrincipal(Principal principal);
        public abstract bool IsRiskObjectType(SpoObjectType objectType);
        public abstract bool IsRiskPermission(Permissions permission);
        /// <summary>
        /// The &amp;&amp; short-circuits: when the principal test fails, the permission test is not
        /// called.
        /// </summary>
        public bool IsRiskPrincipalPermission(Principal principal, Permissions permission) => IsRiskPrincipal(principal) && IsRiskPermission(permission);
        /// <summary>
        /// The tests run in the order principal, permission, object type, and evaluation stops at
        /// the first false result.
        /// </summary>
        public bool IsRiskPrincipalPermissionOnObject(Principal principal, Permissions permission, SpoObjectType objectType) => IsRiskPrincipalPermission(principal, permission) && IsRiskObjectType(objectType);
    }
}
