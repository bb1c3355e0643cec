using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class IndexDescriptor : SerializerBase<Index>
{
	public string TypeLabel()
	{
		return FormatStrings.Get(1048355364);
	}

	public string CreateKey(Index index)
	{
		// The parent fields use ?., so an index without a parent still gets a key, with nulls in
		// those slots.
		return SerializationHelper.CreateKeyHash(new object[7]
		{
			index.Name,
			index.Parent?.Id,
			index.Parent?.Type,
			index.Parent?.DbScope,
			index.Parent?.ObjectScope,
			index.FileGroupId,
			SerializationHelper.GetCisId(index.IndexType)
		});
	}
}
