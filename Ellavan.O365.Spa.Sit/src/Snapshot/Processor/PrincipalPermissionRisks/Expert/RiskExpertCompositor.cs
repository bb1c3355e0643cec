/*
 * Merges several risk experts into one, so the caller asks a single object whether anything is
 * risky. Each method returns true as soon as any member expert returns true. If the collection is
 * empty, every method returns false.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    internal class RiskExpertCompositor : IRiskExpert
    {
        private readonly IEnumerable<IRiskExpert> riskExperts;
        /// <summary>
        /// The sequence is stored as given and enumerated again by each call, so a lazy sequence is
        /// re-evaluated every time.
        /// </summary>
        public RiskExpertCompositor(IEnumerable<IRiskExpert> riskExperts) { this.riskExperts = riskExperts ?? throw new ArgumentNullException("riskExperts"); }

        public string RiskName => "Composition";
        public bool IsRiskObjectType(SpoObjectType objectType) => riskExperts.Any(r => r.IsRiskObjectType(objectType));
        public bool IsRiskPermission(Permissions permission) => riskExperts.Any(r => r.IsRiskPermission(permission));
        public bool IsRiskPrincipal(Principal principal) => riskExperts.Any(r => r.IsRiskPrincipal(principal));
        /// <summary>
        /// Both tests must pass within one expert. For example, A accepts principal P but not
        /// permission X, and B accepts X but not P. Then IsRiskPrincipal(P) and IsRiskPermission(X)
        /// are both true, yet this method returns false.
        /// </summary>
        public bool IsRiskPrincipalPermission(Principal principal, Permissions permission) => riskExperts.Any(r => r.IsRiskPrincipalPermission(principal, permission));
        public bool IsRiskPrincipalPermissionOnObject(Principal principal, Permissions permission, SpoObjectType objectType) => riskExperts.Any(r => r.IsRiskPrincipalPermissionOnObject(principal, permission, objectType));
    }
}
