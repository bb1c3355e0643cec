/*
 * Maps Schema objects to and from one path string for storage in a named table. Deserialize splits
 * the path into a new object, and Serialize joins its parts back together.
 */
using SchemaObject = Ellavan.SQLA.Sit.ObjectModel.Schema;

internal sealed class SchemaStore : SerializerBase<SchemaObject>
{
    public override string TableName
    {
        get { return FormatStrings.Get(1048355762); }
    }

    public override SchemaObject Deserialize(string path)
    {
        var result = new SchemaObject();
        SerializationHelper.Split(path, result);
        return result;
    }

    public override string Serialize(SchemaObject theChild)
    {
        return SerializationHelper.Join(theChild);
    }
}
