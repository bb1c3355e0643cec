using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class DataSpaceSerializer : SerializerBase<DestinationDataSpace>
{
  public String KeyPrefix
  {
    get { return FormatStrings.alm(1048355539); }
  }

  public DestinationDataSpace ParseKey(String i)
  {
    var types = SerializationHelper.Split(i, 2);

    // Field order must match FormatKey: partition scheme id first, then file group id.
    return new DestinationDataSpace { PartitionSchemeId = Int32.Parse(types[0]), FileGroupId = Int32.Parse(types[1]) };
  }

  public String FormatKey(DestinationDataSpace i)
  {
    return SerializationHelper.GetEntityKeyValue(new Object[] { i.PartitionSchemeId, i.FileGroupId });
  }
}

internal sealed class LoginSerializer : SerializerBase<Login>
{
  public String KeyPrefix
  {
    get { return FormatStrings.alm(1048355368); }
  }

	public String FormatKey(Login i)
	{
		// Changing the order of these values changes every key produced for a login.
		return SerializationHelper.GetEntityKeyValue((SitSecurableObject)i, new Object[] { i.Sid, i.IsDisabled, SerializationHelper.FormatEnum(i.LoginType) });
	}
}
