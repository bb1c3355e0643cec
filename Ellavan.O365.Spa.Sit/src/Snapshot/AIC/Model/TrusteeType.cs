/*
 * Trustee kinds in the AIC model; Unknown is zero, so it is the default value.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Model {
	internal enum TrusteeType {
		Unknown,
		SecurityPrinciple,
		LocalUser,
		LocalGroup,
		GlobalUser,
		GlobalGroup,
		SharePointUser,
		SharePointGroup,
		Unsupported,
		ServiceAccount,
		LocalUserOrLocalGroup,
		UnknownAdTrustee
	}
}
