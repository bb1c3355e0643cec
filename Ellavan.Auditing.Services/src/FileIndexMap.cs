/*
 * Keeps a file-backed index from keys, which keyReflector extracts from each record, to records
 * and their file offsets. Reads go through the creator's current data map. AddEntry and
 * RemoveEntry change the creator and commit straight away, so each change is persisted before the
 * call returns.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

sealed class FileIndexMap<T0, T1> : IDataMap<T0, T1>, IDisposable
{
    readonly IFileDataMapCreator<T0, T1> _creator;
    readonly Func<T1, T0> _keyReflector;
    public FileIndexMap(string fileName, ISerializer<T1> serializer, Func<T1, T0> keyReflector, string fileExtension)
    {
        // The same storage object is passed as both storage arguments of the creator.
        var mapStorage = new DefaultBinaryMapStorage<T0>(fileExtension, fileName);
        _creator = new FileDataMapCreator<T0, T1>(keyReflector, mapStorage, mapStorage, fileExtension, serializer);
        _keyReflector = keyReflector;
    }

    
    public bool TryGetData(T0 key, out IEnumerable<T1> items)
    {
        return _creator.GetCurrentDataMap().TryGetData(key, out items);
    }        
    
    public bool TryGetFirst(T0 key, out T1 item)
    {
        return _creator.GetCurrentDataMap().TryGetFirst(key, out item);
    }

    /// <summary>
    /// Returns each match together with its stored offset. FileDatabase.Update uses that offset to
    /// rewrite the record in place.
    /// </summary>
    public bool TryGetPositions(T0 key, out IEnumerable<PositionValueContainer<T1>> items)
    {
        return _creator.GetCurrentDataMap().TryGetData(key, out items);
    }
    
    public int ItemsCount(T0 key)
    {
        return _creator.GetCurrentDataMap().ItemsCount(key);
    }

    public int AllItemsCount
    {
        get { return _creator.GetCurrentDataMap().AllItemsCount; }
    }
    
    public void Dispose()
    {
        var store = _creator.GetCurrentDataMap();
        // When the creator has no current map, there is nothing to dispose.
        if(store==null)
            return;
        store.Dispose();
    }

    internal void AddEntry(T1 item, long position)
    {
		// Records whose key is null are never indexed, so lookups cannot find them.
		if (_keyReflector(item) == null)
		{
			return;
		}
        _creator.Append(item, position);
        // One commit per entry: a FileDatabase.Append with three indexes costs three commits.
        _creator.Commit();
    }

    internal void RemoveEntry(T1 item, long position)
    {
        // The item must give the key it was indexed under. FileDatabase.Update therefore passes
        // the deserialized old record, not the updated one.
        _creator.Remove(item, position);
        _creator.Commit();
    }
}
