/*
 * Maps an index column to six delimited fields and back: the four parts of its parent object id,
 * then the index id and the column id.
 */
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class IndexColumnSerializer : SerializerBase<IndexColumn>
{
    public override string TableName => FormatStrings.Get(1048355403);

    public override IndexColumn Deserialize(string item)
    {
        // The field order must mirror Serialize, and int.Parse throws on a malformed index or
        // column id.
        string[] parts = SerializationHelper.Split(item, 6);
        return new IndexColumn
        {
            Parent = SerializationHelper.ParseObjectId(parts[0], parts[1], parts[2], parts[3]),
            IndexId = int.Parse(parts[4]),
            ColumnId = int.Parse(parts[5])
        };
    }

    public override string Serialize(IndexColumn item)
    {
        // A null Parent turns the four leading fields into nulls instead of throwing, so the row
        // still has six fields.
        return SerializationHelper.Join(new object[]
        {
            item.Parent?.Id,
            item.Parent?.Type,
            item.Parent?.DbScope,
            item.Parent?.ObjectScope,
            item.IndexId,
            item.ColumnId
        });
    }
}
