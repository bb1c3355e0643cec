/*
 * Byte-backed enums for claim issuer, claim type, value type and identity, each member with a
 * fixed byte value rather than a sequential one.
 */
namespace Ellavan.O365.Spa.Sit.GroupMembership
{
	public enum ClaimIssuerType : byte
	{
		Unknown = 0,
		ClaimProvider = 99,
		FBA = 102,
		MembershipIssuer = 109,
		RoleProvider = 114,
		Sts = 115,
		TrustedIssuer = 116,
		WindowsClaims = 119,
	}

	/// <summary>
	/// No member is zero, so a default ClaimType matches no named member.
	/// </summary>
	public enum ClaimType : byte
	{
		LogonName = 35,
		OwnerClaim = 111,
		TenantClaim = 116,
	}

	public enum ClaimValueType : byte
	{
		Base64 = 33,
		Boolean = 34,
		Date = 35,
		DateTime = 36,
		Double = 38,
		Integer = 41,
		Rfc422 = 43,
		String = 46,
		XDOT500 = 48,
	}

	public enum IdentityClaim : byte
	{
		Identity = 105,
		Other = 99,
	}
}
