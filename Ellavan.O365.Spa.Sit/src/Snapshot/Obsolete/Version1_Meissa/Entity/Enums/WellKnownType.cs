/*
 * Well-known principal kinds with implicit values from None (0) through AllMembershipUsers (5).
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums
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
