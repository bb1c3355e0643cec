/*
 * Source-specific principal kinds, separate from the flags enum of the same name in ObjectModel;
 * Unknown is zero, the default value.
 */
namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor {
	public enum PrincipalType {
		Unknown,

		WellKnownPrincipal,

		AadUser,

		AadGroup,

		AadRole,

		SpUser,

		SpGroup,

		CloudUser,

		CloudGroup,

		ExtAadUser,

		ExtSpUser,

		AadServicePrincipal,

		AadPrincipal,

		AadGroupOwners,

		SharingLinkPrincipal
	}
}
