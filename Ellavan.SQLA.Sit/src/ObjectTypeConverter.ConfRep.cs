// The ConfRep object type halves of the object type converters, lost from Ellavan.SQLA.Sit; written
// from their callers in ConfRepObjectBuilder. An object is reported under its type's name.
using Ellavan.SQLA.Sit.ObjectModel;

internal static partial class ObjectTypeConverter
{
    public static string GetConfRepObjectType(ObjectType objType)
    {
        return objType.ToString();
    }
}

internal static class SqlObjectTypeConverter
{
    public static string GetConfRepObjectType(SqlObjectType sqlObjectType)
    {
        return sqlObjectType.ToString();
    }
}
