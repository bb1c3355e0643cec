/*
 * Writes a table as SerializationHelper's common fields followed by seven table-specific values,
 * and reads them back in the same order.
 */
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class TableSerializer : SerializerBase<Table>
{
    public override string TableName => "object_id";

    public override string Serialize(Table item)
    {
        return SerializationHelper.Join(item,
            SerializationHelper.GetEnumValue(item.SqlObjectType),
            item.SOTypeCode,
            item.SOTypeDesc,
            item.TextInRowLimit,
            item.LargeValueTypesOutOfRow,
            item.LobDataSpaceId,
            item.IsMemoryOptimized);
    }

    public override Table Deserialize(string data)
    {
        var table = new Table();
        // Split returns the seven trailing fields. They must stay in the order Serialize writes
        // them, or the parses below read the wrong values.
        string[] f = SerializationHelper.Split(data, table, 7);
        // Enum.Parse accepts either a member name or its numeric text, and it throws on anything
        // else, as the int and bool parses that follow do.
        table.SqlObjectType = (SqlObjectType)System.Enum.Parse(typeof(SqlObjectType), f[0]);
        table.SOTypeCode = f[1];
        table.SOTypeDesc = f[2];
        table.TextInRowLimit = int.Parse(f[3]);
        table.LargeValueTypesOutOfRow = bool.Parse(f[4]);
        table.LobDataSpaceId = int.Parse(f[5]);
        table.IsMemoryOptimized = bool.Parse(f[6]);
        return table;
    }
}
