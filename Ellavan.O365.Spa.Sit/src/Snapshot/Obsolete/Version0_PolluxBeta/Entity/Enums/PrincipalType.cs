/*
 * Principal kinds from 0 (Unknown, the default) to 13 (AadGroupOwners), plus a single negative
 * value, UnresolvedPrincipalString at -1.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums
{
    enum PrincipalType
    {
        Unknown = 0,
        WellKnownPrincipal = 1,
        AadUser = 2,
        AadGroup = 3,
        AadRole = 4,
        SpUser = 5,
        SpGroup = 6,
        CloudUser = 7,
        CloudGroup = 8,
        ExtAadUser = 9,
        ExtSpUser = 10,
        AadServicePrincipal = 11,
        AadPrincipal = 12,
        AadGroupOwners = 13,
        UnresolvedPrincipalString = -1
    }
}
