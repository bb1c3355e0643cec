/*
 * Converts an Index to and from a seven-field delimited string: name, four fields for the parent's
 * id, type and scopes, file group id and index type.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class IndexDescriptor : SerializerBase<Index>
{
	public override string TableName => FormatStrings.Get(1048355364);

	public override string Serialize(Index index)
	{
		// When Parent is null, all four parent fields are written as null through the
		// null-conditional operator.
		return SerializationHelper.Join(new object[7]
		{
			index.Name,
			index.Parent?.Id,
			index.Parent?.Type,
			index.Parent?.DbScope,
			index.Parent?.ObjectScope,
			index.FileGroupId,
			SerializationHelper.GetEnumValue(index.IndexType)
		});
	}

	public override Index Deserialize(string data)
	{
		string[] f = SerializationHelper.Split(data, 7);
		return new Index
		{
			Name = f[0],
			Parent = f[1] == null ? null : SerializationHelper.ParseObjectId(f[1], f[2], f[3], f[4]),
			FileGroupId = int.Parse(f[5]),
			IndexType = (IndexType)Enum.Parse(typeof(IndexType), f[6])
		};
	}
}
