/*
 * Converts a Role to and from a delimited string and names its table. It uses the same layout as
 * the application role serializer: the role object is passed to Join and Split, plus SID,
 * fixed-role flag and authentication type.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class RoleDescriptor : SerializerBase<Ellavan.SQLA.Sit.ObjectModel.Role>
{
	public override string TableName => FormatStrings.Get(1048355781);

	public override string Serialize(Ellavan.SQLA.Sit.ObjectModel.Role role)
	{
		Ellavan.SQLA.Sit.ObjectModel.Role securable = role;
		return SerializationHelper.Join(securable, new object[3]
		{
			role.Sid,
			role.IsFixedRole,
			SerializationHelper.GetEnumValue(role.AuthenticationType)
		});
	}

	public override Ellavan.SQLA.Sit.ObjectModel.Role Deserialize(string data)
	{
		var role = new Ellavan.SQLA.Sit.ObjectModel.Role();
		string[] f = SerializationHelper.Split(data, role, 3);
		role.Sid = f[0];
		// bool.Parse throws if the second field is null or not a true or false value, so the flag
		// must always be present.
		role.IsFixedRole = bool.Parse(f[1]);
		// A null field restores a null authentication type, matching a role serialized without
		// one.
		role.AuthenticationType = f[2] == null ? (DbPrincipalAuthType?)null : (DbPrincipalAuthType)Enum.Parse(typeof(DbPrincipalAuthType), f[2]);
		return role;
	}
}
