/*
 * Keeps named file-backed indexes for a database schema, each built from a key selector and a
 * shared serializer under one index path. Indexes are registered with CreateIndex, fetched by name
 * or enumerated, and all disposed together.
 */
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;

sealed class IndexedDatabaseSchema<T> : DatabaseSchema<T>
{
    private readonly string _indexesPath;
    private readonly ISerializer<T> _itemSerializer;
    /// <summary>
    /// Index names are compared case-insensitively, so "Name" and "name" are one index.
    /// </summary>
    private readonly Dictionary<string, FileIndexMap<string, T>> _indexes = new Dictionary<string, FileIndexMap<string, T>>(StringComparer.OrdinalIgnoreCase);

    /// <param name="indexesPath">Index file path</param>
    /// <param name="itemSerializer">Serializer of Index data</param>
    public IndexedDatabaseSchema(string indexesPath, ISerializer<T> itemSerializer)
    {
        _indexesPath = indexesPath;
        _itemSerializer = itemSerializer;
    }

    /// <param name="name">Index name</param>
    /// <param name="keySelector">Fuction to extract key from data</param>
    public override void CreateIndex(string name, Func<T, string> keySelector)
    {
        // Registering an existing name makes Dictionary.Add throw.
        _indexes.Add(name, new FileIndexMap<string, T>(name, _itemSerializer, keySelector, _indexesPath));
    }

    /// <param name="name">The index name</param>
    public override IDataMap<string, T> GetIndex(string name)
    {
        FileIndexMap<String, T> index;

        // Unknown names leave index null, so callers get null rather than an exception.
        _indexes.TryGetValue(name, out index);
        return index;
    }

    /// <summary>
    /// Enumerates indexes registered in schema
    /// </summary>
    public override IEnumerable<IDataMap<string, T>> GetIndexes()
    {
        foreach (IDataMap<string, T> index in _indexes.Values)
        {
            yield return index;
        }
    }

    /// <inheritDoc />
    public override void Dispose()
    {
        foreach (var index in _indexes.Values)
            if (index != null)
                index.Dispose();

        // Clearing after disposal means later lookups return null instead of a disposed index.
        _indexes.Clear();
    }
}
