/*
 * Principal kinds. Non-negative values run from Unknown (0, also the default) to
 * SharingLinkPrincipal (14), and a separate negative range runs from -1 to -4 without overlapping
 * them.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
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
        SharingLinkPrincipal = 14,

        UnresolvedPrincipalString = -1,
        FakeAnonymousPrincipal = -2,
        FakeEmailPrincipal = -3,
        FakeLongPrincipal = -4
    }
}
