/*
 * Wraps an inner schema class provider with an optional file-backed SchemaCache and in-memory sets
 * of failed lookups. A lookup checks the failed set first, then the file cache, then the inner
 * provider. A class found by the inner provider is appended to the cache and saved at once. Misses
 * are remembered for the life of the instance, so a name or GUID not found once is not looked up
 * again. FindAllClasses keeps its first result for later calls. Either the provider or the path
 * may be absent, and with neither every lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ellavan.Common.ActiveDirectory;

internal sealed class CachingSchemaClassesProvider : ISchemaClassesProvider
{
    /// <summary>
    /// Names already looked up without result, compared case-insensitively, so a miss on "User"
    /// also answers a later "user".
    /// </summary>
    private HashSet<string> _noClassNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private HashSet<Guid> _noClassGuids = new HashSet<Guid>();
    private ISchemaClassesProvider _provider;
    private SchemaCache _cacheProvider;
    private string _cacheFilePath;
    private ReadOnlyCollection<SchemaClass> _classes;

    internal CachingSchemaClassesProvider(ISchemaClassesProvider provider)
    {
        _provider = provider;
    }

    internal CachingSchemaClassesProvider(string cacheFilePath)
    {
        this._cacheFilePath = cacheFilePath;
    }

    /// <summary>
    /// Initializes a new instance of the CachingSchemaClassesProvider class.
    /// </summary>
    internal CachingSchemaClassesProvider(ISchemaClassesProvider provider, string cacheFilePath)
    {
        _provider = provider;
        _cacheFilePath = cacheFilePath;
    }

    /// <summary>
    /// Creates and loads the cache on the first call only. With a null or empty path it returns
    /// null on every call, which callers treat as having no file cache.
    /// </summary>
    private SchemaCache GetCacheProvider()
    {
        if ((_cacheProvider == null) && (!string.IsNullOrEmpty(_cacheFilePath)))
        {
            _cacheProvider = new SchemaCache(_cacheFilePath);
            _cacheProvider.Load();
        }
        return _cacheProvider;
    }

    public SchemaClass FindClass(string className)
    {
        if (_noClassNames.Contains(className))
        {
            return null;
        }

        SchemaClass schemaClass = null;
        if (GetCacheProvider() != null)
        {
            schemaClass = GetCacheProvider().FindByName(className);
        }
        // The inner provider is asked only on a cache miss. A class it returns is added to the
        // cache and saved to the file right away.
        if (schemaClass == null && _provider != null)
        {
            schemaClass = _provider.FindClass(className);
            if (schemaClass != null)
            {
                if (GetCacheProvider() != null)
                {
                    GetCacheProvider().GetClasses().Add(schemaClass);
                    GetCacheProvider().Save();
                }
            }
        }

        // Misses are recorded whether the cache or the provider failed to answer. With neither
        // source configured, every lookup ends here and is then short-circuited by the check
        // above.
        if (schemaClass == null)
        {
            _noClassNames.Add(className);
        }

        return schemaClass;
    }

    public SchemaClass FindClass(Guid schemaIdGuid)
    {
        if (_noClassGuids.Contains(schemaIdGuid))
        {
            return null;
        }

        SchemaClass schemaClass = null;
        if (GetCacheProvider() != null)
        {
            schemaClass = GetCacheProvider().FindByGuid(schemaIdGuid);
        }
        if (schemaClass == null && _provider != null)
        {
            schemaClass = _provider.FindClass(schemaIdGuid);
            if (schemaClass != null)
            {
                if (GetCacheProvider() != null)
                {
                    GetCacheProvider().GetClasses().Add(schemaClass);
                    GetCacheProvider().Save();
                }
            }
        }

        if (schemaClass == null)
        {
            _noClassGuids.Add(schemaIdGuid);
        }
        return schemaClass;
    }

    public ReadOnlyCollection<SchemaClass> FindAllClasses()
    {
        if (_classes != null)
        {
            return _classes;
        }

        // The cache may hold only individually found classes, so it serves the full list only
        // when there is no inner provider; an empty cache counts as no cache.
        if (_provider == null && GetCacheProvider() != null && GetCacheProvider().GetClasses().Any())
        {
            _classes = new ReadOnlyCollection<SchemaClass>(GetCacheProvider().GetClasses().ToList());
            return _classes;
        }

        // A full listing from the inner provider replaces the cache contents, dropping classes
        // added by earlier single lookups, and the replaced cache is then saved.
        if (_provider != null)
        {
            _classes = _provider.FindAllClasses();

            if (GetCacheProvider() != null)
            {
                GetCacheProvider().GetClasses().Clear();
                foreach (var schemaClass in _classes)
                {
                    GetCacheProvider().GetClasses().Add(schemaClass);
                }
                GetCacheProvider().Save();
            }
            return _classes;
        }
        // With no provider and an empty or absent cache, an empty list is stored, so later calls
        // return it without checking the cache again.
        _classes = new ReadOnlyCollection<SchemaClass>(new List<SchemaClass>());

        return _classes;
    }
}
