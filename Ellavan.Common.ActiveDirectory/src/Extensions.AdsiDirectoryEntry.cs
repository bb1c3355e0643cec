/*
 * Adds DirectoryEntry helpers that read a property only when the entry's property cache contains
 * it, returning null or the caller's default otherwise. They also refresh that cache through
 * AsyncInvoker under ActiveDirectorySettings.OperationTimeout.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using Ellavan.Common.ActiveDirectory;

internal static class DirectoryEntryExtensions
{
    internal static PropertyValueCollection GetPropertyValues(this DirectoryEntry entry, string name)
    {
        if (!entry.Properties.Contains(name))
            return null;

        return entry.Properties[name];
    }

    internal static object GetPropertyOrDefault(this DirectoryEntry entry, string name, object defaultValue)
    {
        if (!entry.Properties.Contains(name))
            return defaultValue;

        // Value is null for an empty collection, the single object for one value, and an array for
        // several.
        return entry.Properties[name].Value;
    }

    internal static void RefreshWithTimeout(this DirectoryEntry entry)
    {
        AsyncInvoker.RunWithTimeout(entry.RefreshCache, ActiveDirectorySettings.OperationTimeout);
    }

    internal static void RefreshWithTimeout(this DirectoryEntry entry, string[] propertiesToLoad)
    {
        AsyncInvoker.RunWithTimeout(entry.RefreshCache, propertiesToLoad, ActiveDirectorySettings.OperationTimeout);
    }
}
