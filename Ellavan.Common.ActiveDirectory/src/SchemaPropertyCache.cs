/*
 * Resolves schema properties by name or GUID through a chain of caches: remembered misses first,
 * then an optional on-disk store, then an optional upstream locator. Properties fetched from the
 * locator are appended to the store and saved, so later lookups and later instances using the same
 * path can answer without the locator. The store is created and loaded lazily on first use, and
 * the full property list is computed once and then kept for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ellavan.Common.ActiveDirectory;

internal sealed class SchemaPropertyCache : ISchemaPropertyLocator
{
    private ISchemaPropertyLocator locator;
    private SchemaCacheStore store;
    private string storePath;
    private ReadOnlyCollection<SchemaProperty> allProperties;
    /// <summary>
    /// Names are remembered case-insensitively, so a miss on "cn" also makes "CN" return null
    /// without any lookup.
    /// </summary>
    private HashSet<string> missingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private HashSet<Guid> missingIds = new HashSet<Guid>();

    internal SchemaPropertyCache(ISchemaPropertyLocator locator)
    {
        this.locator = locator;
    }

    internal SchemaPropertyCache(string storePath)
    {
        this.storePath = storePath;
    }

    internal SchemaPropertyCache(ISchemaPropertyLocator locator, string storePath)
    {
        this.locator = locator;
        this.storePath = storePath;
    }

    /// <summary>
    /// Returns null when no path was given, so every caller must check for null before using the
    /// store.
    /// </summary>
    private SchemaCacheStore GetStore()
    {
        if (store == null && !string.IsNullOrEmpty(storePath))
        {
            store = new SchemaCacheStore(storePath);
            store.Load();
        }
        return store;
    }

    public SchemaProperty FindSchemaProperty(string name)
    {
        // Misses are never removed, so a property added upstream after a failed lookup stays null
        // for this instance.
        if (missingNames.Contains(name))
        {
            return null;
        }
        SchemaProperty property = null;
        if (GetStore() != null)
        {
            property = GetStore().FindProperty(name);
        }
        if (property == null && locator != null)
        {
            property = locator.FindSchemaProperty(name);
            if (property != null)
            {
                if (GetStore() != null)
                {
                    // Each hit from the locator is written through and saved at once, so a run of
                    // lookups saves the store once per new property.
                    GetStore().GetProperties().Add(property);
                    GetStore().Save();
                }
            }
        }
        if (property == null)
        {
            missingNames.Add(name);
        }
        return property;
    }

    public SchemaProperty FindSchemaProperty(Guid id)
    {
        if (missingIds.Contains(id))
        {
            return null;
        }
        SchemaProperty property = null;
        if (GetStore() != null)
        {
            property = GetStore().FindProperty(id);
        }
        if (property == null && locator != null)
        {
            property = locator.FindSchemaProperty(id);
            if (property != null)
            {
                if (GetStore() != null)
                {
                    GetStore().GetProperties().Add(property);
                    GetStore().Save();
                }
            }
        }
        if (property == null)
        {
            missingIds.Add(id);
        }
        return property;
    }

    public ReadOnlyCollection<SchemaProperty> GetAllSchemaProperties()
    {
        // Once set, this list is returned even if later single lookups add properties to the
        // store.
        if (allProperties != null)
        {
            return allProperties;
        }
        // The store may hold only individually fetched properties, so it serves the full list only
        // when there is no upstream locator; an empty store counts as no cache.
        if (locator == null && GetStore() != null && GetStore().GetProperties().Any())
        {
            allProperties = new ReadOnlyCollection<SchemaProperty>(GetStore().GetProperties().ToList());
            return allProperties;
        }
        if (locator != null)
        {
            allProperties = locator.GetAllSchemaProperties();
            if (GetStore() != null)
            {
                // Clearing first makes the store mirror the locator's full list instead of merging
                // with previously cached entries.
                GetStore().GetProperties().Clear();
                foreach (SchemaProperty property in allProperties)
                {
                    GetStore().GetProperties().Add(property);
                }
                GetStore().Save();
            }
            return allProperties;
        }
        // With no locator and an empty or absent store, an empty list is cached.
        allProperties = new ReadOnlyCollection<SchemaProperty>(new List<SchemaProperty>());
        return allProperties;
    }
}
