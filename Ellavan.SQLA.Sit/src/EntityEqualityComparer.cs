/*
 * Turns destination data spaces and logins into delimited strings and back through
 * SerializationHelper, and each serializer also names its table. Deserialize must read fields in
 * the order Serialize wrote them. Malformed fields throw from the Parse calls rather than yielding
 * defaults.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class DataSpaceSerializer : SerializerBase<DestinationDataSpace>
{
  public override String TableName
  {
    get { return FormatStrings.alm(1048355539); }
  }

  public override DestinationDataSpace Deserialize(String i)
  {
    var types = SerializationHelper.Split(i, 2);

    // Field order must match FormatKey: partition scheme id first, then file group id.
    return new DestinationDataSpace { PartitionSchemeId = Int32.Parse(types[0]), FileGroupId = Int32.Parse(types[1]) };
  }

  public override String Serialize(DestinationDataSpace i)
  {
    return SerializationHelper.Join(new Object[] { i.PartitionSchemeId, i.FileGroupId });
  }
}

internal sealed class LoginSerializer : SerializerBase<Login>
{
  public override String TableName
  {
    get { return FormatStrings.alm(1048355368); }
  }

	public override String Serialize(Login i)
	{
		// Changing the order of these values changes every key produced for a login.
		return SerializationHelper.Join((SitSecurableObject)i, new Object[] { i.Sid, i.IsDisabled, SerializationHelper.GetEnumValue(i.LoginType) });
	}

	public override Login Deserialize(String i)
	{
		var login = new Login();
		// Split fills the inherited securable fields into login and returns the remaining three
		// values in order.
		string[] f = SerializationHelper.Split(i, login, 3);
		login.Sid = f[0];
		login.IsDisabled = Boolean.Parse(f[1]);
		// Enum.Parse accepts either a member name or a numeric string.
		login.LoginType = (ServerPrincipalType)Enum.Parse(typeof(ServerPrincipalType), f[2]);
		return login;
	}
}
