using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class RoleDescriptor : SerializerBase<Ellavan.SQLA.Sit.ObjectModel.Role>
{
	public string TypeLabel()
	{
		return FormatStrings.Get(1048355781);
	}

	public string CreateKey(Ellavan.SQLA.Sit.ObjectModel.Role role)
	{
		Ellavan.SQLA.Sit.ObjectModel.Role securable = role;
		// Built like the application role key: base identity plus Sid, fixed-role flag and
		// authentication type.
		return SerializationHelper.CreateKeyHash(securable, new object[3]
		{
			role.Sid,
			role.IsFixedRole,
			SerializationHelper.GetCisId(role.AuthenticationType)
		});
	}
}
