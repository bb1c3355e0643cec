/*
 * Well-known principal kinds with implicit values from None (0) up to AllMembershipUsers (5).
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums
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
