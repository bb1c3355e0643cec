/*
 * Turns a Column into one text record and back, adding TypeId and IsNullable after whatever Join
 * writes for the column itself.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class ColumnSerializer : SerializerBase<Column>
{
    public override string TableName
    {
        get { return "Column"; }
    }

    public override string Serialize(Column securableObject)
    {
        return SerializationHelper.Join(securableObject, new object[] { securableObject.TypeId, securableObject.IsNullable });
    }

    public override Column Deserialize(string data)
    {
        Column column = new Column();
        // The two tokens come back in the order Serialize wrote them: TypeId first, then
        // IsNullable; a non-numeric or non-boolean token makes Parse throw.
        string[] tokens = SerializationHelper.Split(data, column, 2);
        column.TypeId = Int32.Parse(tokens[0]);
        column.IsNullable = Boolean.Parse(tokens[1]);
        return column;
    }
}
