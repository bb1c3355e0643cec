/*
 * Moves a SymmetricKey to and from a text row that holds only the shared fields: Join gets no
 * extra values, and the result of Split is not used.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class SymmetricKeySerializer : SerializerBase<SymmetricKey>
{
	public override string TableName => SitEntityNames.SymmetricKeyReader;

	public override SymmetricKey Deserialize(string rowIdentifier)
	{
		SymmetricKey key = new SymmetricKey();
		SerializationHelper.Split(rowIdentifier, key);
		return key;
	}

	public override string Serialize(SymmetricKey instance)
	{
		return SerializationHelper.Join(instance, Array.Empty<object>());
	}
}
