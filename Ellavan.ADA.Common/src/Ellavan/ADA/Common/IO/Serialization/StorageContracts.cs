namespace Ellavan.ADA.Common.IO.Serialization
{
    /// <summary>
    /// Written from their implementers (SerializableObjectStorage, SerializableStorageReader in
    /// ADSerializationBinder.cs): marks a storage of one object and a sequential reader of stored
    /// records. No caller goes through them, so they declare nothing more.
    /// </summary>
    public interface ObjectStorage<T>
    {
    }

    public interface StorageReaderBase<T>
    {
    }
}
