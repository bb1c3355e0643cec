namespace Ellavan.O365.Spa.Sit.GroupMembership
{
	/// <summary>
	/// Zero is the default for an unset field.
	/// </summary>
	public enum AssociatedPrincipalType
	{
		None = 0,
		Members = 1,
		Owners = 2,
	}

	public enum GroupClaimType
	{
		Unknown = 0,
		Group = 1,
		Role = 2,
	}

	public enum IdentityPrincipalType
	{
		Unknown = 0,
		User = 1,
		Device = 2,
		Service = 3,
		Contact = 4,
	}
}
