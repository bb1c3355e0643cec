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
		// Named by 126's PrincipalProcessor (the association searched for a user or a group claim).
		User = 3,
		Group = 4,
	}

	public enum GroupClaimType
	{
		Unknown = 0,
		Group = 1,
		Role = 2,
		// 126's PrincipalProcessor's name for a role claim.
		AadRole = Role,
	}

	public enum IdentityPrincipalType
	{
		Unknown = 0,
		User = 1,
		Device = 2,
		Service = 3,
		Contact = 4,
		// Named by 126's PrincipalProcessor: a service principal is Service; the others are the
		// identity kinds it tells apart (external federated and SAML identities, security groups).
		ServicePrincipal = Service,
		SecurityGroup = 5,
		FederatedDirectoryForm = 6,
		SamlProvider = 7,
	}
}
