/*
 * Built-in principal groups; None, the zero value, marks no well-known type.
 */
namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor {
	public enum WellKnownType {
		None,
		Everyone,
		EveryoneExceptExternal,
		AuthenticatedUsers,
		AllWindowsUsers,
		AllMembershipUsers
	}
}
