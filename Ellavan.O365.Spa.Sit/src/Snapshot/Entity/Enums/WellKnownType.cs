/*
 * Well-known principal kinds, implicitly numbered from 0 (None) through 5 (AllMembershipUsers).
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
{
    enum WellKnownType
    {
        None,
        Everyone,
        EveryoneExceptExternal,
        AuthenticatedUsers,
        AllWindowsUsers,
        AllMembershipUsers
    }
}
