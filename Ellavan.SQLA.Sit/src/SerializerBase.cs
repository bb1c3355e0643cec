/// <summary>
/// Turns one kind of snapshot object into a line of the snapshot archive and back. TableName names
/// the archive entry the lines go to (ArchiveHelper).
/// </summary>
internal abstract class SerializerBase<T>
{
    public abstract string TableName { get; }

    public abstract string Serialize(T obj);

    public abstract T Deserialize(string str);
}
