using SchemaObject = Ellavan.SQLA.Sit.ObjectModel.Schema;

internal sealed class SchemaStore : SerializerBase<SchemaObject>
{
    public string ObjectTypeName
    {
        get { return FormatStrings.Get(1048355762); }
    }

    /// <summary>
    /// Only the path is set here. GetChildName reads the same path back, so the path also serves as
    /// the child's name.
    /// </summary>
    public SchemaObject CreateSchema(string path)
    {
        var result = new SchemaObject();
        SerializationHelper.SetPath(path, result);
        return result;
    }

    public string GetChildName(SchemaObject theChild)
    {
        return SerializationHelper.GetPath(theChild);
    }
}
