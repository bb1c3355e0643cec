/*
 * Converts an ApplicationRole to and from a delimited string and names its table. Join and Split
 * receive the role itself, and the three extra fields are SID, fixed-role flag and authentication
 * type.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class ApplicationRoleDescriptor : SerializerBase<ApplicationRole>
{
	public override string TableName => FormatStrings.Get(1048356346);

	public override string Serialize(ApplicationRole role)
	{
		ApplicationRole applicationRole = role;
		return SerializationHelper.Join(applicationRole, new object[3]
		{
			role.Sid,
			role.IsFixedRole,
			SerializationHelper.GetEnumValue(role.AuthenticationType)
		});
	}

	public override ApplicationRole Deserialize(string data)
	{
		var role = new ApplicationRole();
		// Split also receives the role, and the three returned fields follow Serialize's order.
		string[] f = SerializationHelper.Split(data, role, 3);
		role.Sid = f[0];
		role.IsFixedRole = bool.Parse(f[1]);
		// A null third field gives a null authentication type; any other value must parse as a
		// DbPrincipalAuthType or Enum.Parse throws.
		role.AuthenticationType = f[2] == null ? (DbPrincipalAuthType?)null : (DbPrincipalAuthType)Enum.Parse(typeof(DbPrincipalAuthType), f[2]);
		return role;
	}
}
