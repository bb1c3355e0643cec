/*
 * Converts a WsRelation to and from text through SerializationHelper, storing the child id first
 * and the parent id second.
 */
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class WsRelationSerializer : SerializerBase<WsRelation>
{
    public override string TableName => FormatStrings.Get(1048355037);

    public override WsRelation Deserialize(string value)
    {
        // Part 0 is the child and part 1 the parent, matching the order Serialize writes;
        // int.Parse throws on non-numeric text.
        string[] parts = SerializationHelper.Split(value, 2);
        return new WsRelation
        {
            Child = int.Parse(parts[0]),
            Parent = int.Parse(parts[1])
        };
    }

    public override string Serialize(WsRelation relation)
    {
        object[] parts = new object[2];
        parts[0] = relation.Child;
        parts[1] = relation.Parent;
        return SerializationHelper.Join(parts);
    }
}
