/*
 * Judges whether a principal, an object type, a permission, or a combination of them counts as a
 * given named risk. The checks run from single factors up to the full triple of principal,
 * permission and object type.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    interface IRiskExpert
    {
        string RiskName { get; }

        bool IsRiskPrincipal(Principal p);

        bool IsRiskObjectType(SpoObjectType t);

        bool IsRiskPermission(Permissions p);

        bool IsRiskPrincipalPermission(Principal p, Permissions permission);

        bool IsRiskPrincipalPermissionOnObject(Principal p, Permissions permission, SpoObjectType objectType);
    }
}
