using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class ApplicationRoleDescriptor : SerializerBase<ApplicationRole>
{
	public string TypeLabel()
	{
		return FormatStrings.Get(1048356346);
	}

	public string CreateKey(ApplicationRole role)
	{
		ApplicationRole applicationRole = role;
		// The key adds the Sid, fixed-role flag and authentication type to the role's base
		// identity.
		return SerializationHelper.CreateKeyHash(applicationRole, new object[3]
		{
			role.Sid,
			role.IsFixedRole,
			SerializationHelper.GetCisId(role.AuthenticationType)
		});
	}
}
