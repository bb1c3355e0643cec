using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class SymmetricKeySerializer : SerializerBase<SymmetricKey>
{
	public string GetTypeName()
	{
		return SitEntityNames.SymmetricKeyReader;
	}

	public SymmetricKey Deserialize(string rowIdentifier)
	{
		SymmetricKey key = new SymmetricKey();
		SerializationHelper.ConvertStringToInstance(rowIdentifier, key);
		return key;
	}

	public string GetKeyFor(SymmetricKey instance)
	{
		// No extra key parts are passed, so the key holds nothing beyond what BuildKey takes from
		// the instance.
		return SerializationHelper.BuildKey(instance, Array.Empty<object>());
	}
}
