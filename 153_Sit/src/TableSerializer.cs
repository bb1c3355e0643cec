using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class TableSerializer : SerializerBase<Table>
{
    public string TypeName => "object_id";

    public string Serialize(Table item)
    {
        // The extra values follow the item in this fixed order. Reordering them changes the
        // serialized layout.
        return SerializationHelper.Serialize(item,
            SerializationHelper.FormatEnum(item.SqlObjectType),
            item.SOTypeCode,
            item.SOTypeDesc,
            item.TextInRowLimit,
            item.LargeValueTypesOutOfRow,
            item.LobDataSpaceId,
            item.IsMemoryOptimized);
    }
}
