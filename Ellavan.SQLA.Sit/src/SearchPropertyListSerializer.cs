/*
 * Moves a SearchPropertyList to and from a text row that holds only the shared fields: Join gets
 * no extra values, and the result of Split is not used.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class SearchPropertyListSerializer : SerializerBase<SearchPropertyList>
{
	public override string TableName => SitEntityNames.SearchPropertyListReader;

	public override SearchPropertyList Deserialize(string rowIdentifier)
	{
		SearchPropertyList key = new SearchPropertyList();
		SerializationHelper.Split(rowIdentifier, key);
		return key;
	}

	public override string Serialize(SearchPropertyList instance)
	{
		return SerializationHelper.Join(instance, Array.Empty<object>());
	}
}
