/*
 * Stores a map from keys to lists of stream offsets as a flat sequence of serialized key-offset
 * records on a stream supplied by the caller. Write appends one record for each offset, so
 * repeated writes add up. Read scans the whole stream from the start and groups the records by key
 * again, merging offsets that were written in separate calls.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services.IO;

sealed class MapIndexStorage<T> : IObjectStorage<Dictionary<T, List<long>>>
{
    #region Fields
    private readonly ISerializer<MapIndex<T>> serializer;
    private readonly Stream indexStream;
    #endregion

    #region .ctor
    public MapIndexStorage(Stream indexStream, ISerializer<MapIndex<T>> serializer)
    {
        this.indexStream = indexStream;
        this.serializer = serializer;
    }
    #endregion

    #region IObjectStorage<T> Members
    public void Write(Dictionary<T, List<long>> items)
    {
        // Seeking to the end makes each call append to the earlier records instead of overwriting
        // them.
        indexStream.Position = indexStream.Length;

        var index = new MapIndex<T>();
        foreach (var item in items)
        {
            index.SetKey(item.Key);
            foreach (var offset in item.Value)
            {
                index.SetPosition(offset);
                // One MapIndex instance is reused for every record; each pair is serialized before
                // the next SetPosition changes it.
                serializer.Serialize(indexStream, index);
            }
        }
    }

    public Dictionary<T, List<long>> Read()
    {
        var items = new Dictionary<T, List<long>>();
        indexStream.Position = 0;
        while (indexStream.Position < indexStream.Length)
        {
            var item = serializer.Deserialize(indexStream);
            List<long> positions;
            if (items.TryGetValue(item.GetKey(), out positions))
            {
                positions.Add(item.GetPosition());
            }
            else
            {
                items.Add(item.GetKey(), new List<long> { item.GetPosition() });
            }
        }

        return items;
    }

    public void Dispose()
    {
    }
    #endregion
}
