using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class SearchPropertyListSerializer : SerializerBase<SearchPropertyList>
{
	public string GetTypeName()
	{
		return SitEntityNames.SearchPropertyListReader;
	}

	public SearchPropertyList Deserialize(string rowIdentifier)
	{
		SearchPropertyList key = new SearchPropertyList();
		SerializationHelper.ConvertStringToInstance(rowIdentifier, key);
		return key;
	}

	public string GetKeyFor(SearchPropertyList instance)
	{
		// As with symmetric keys, no extra key parts are passed here.
		return SerializationHelper.BuildKey(instance, Array.Empty<object>());
	}
}
