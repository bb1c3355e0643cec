/*
 * Loads and saves one object of type T as XML in a file, through a storage synchronized under the
 * given lock name. TryLoad reports absence and failure by returning false instead of throwing.
 * Save lets exceptions through.
 */
using System;
using System.Diagnostics;
using System.IO;

using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

internal class FileObjectStore<T> where T : new()
{
    private readonly string _filePath;
    private readonly string _lockName;
    public FileObjectStore(string filePath, string lockName)
    {
        // An empty or null path is refused at once, but lockName is not checked.
        if (string.IsNullOrEmpty(filePath))
        {
            throw new ArgumentException(ResourceStrings.GetString(-1403148948), ResourceStrings.GetString(-1403149055));
        }
        _filePath = filePath;
        _lockName = lockName;
    }

    public bool TryLoad(out T value)
    {
        value = default(T);
        try
        {
            TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403149036), _filePath ?? string.Empty);
            // A missing or zero-length file counts as nothing stored, so false is returned without
            // opening the storage.
            if (!File.Exists(_filePath) || new FileInfo(_filePath).Length == 0)
            {
                TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403148580), _filePath ?? string.Empty);
                return false;
            }

            using (SynchronizedObjectStorage<T> storage = CreateStorage(_filePath))
            {
                value = storage.Read();
            }
            TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403148660), _filePath ?? string.Empty, value.ToString());
            return true;
        }
        catch (Exception e)
        {
            // Any exception from checking, reading or tracing is logged and turned into a false
            // result.
            Trace.TraceError(ResourceStrings.GetString(-1403148710), _filePath ?? string.Empty, e);
            return false;
        }
    }

    public void Save(T value)
    {
        // A null value is ignored, so nothing is written and an existing file is left unchanged.
        if (value == null)
            return;

        Trace.TraceInformation(ResourceStrings.GetString(-1403148781), _filePath ?? string.Empty, value);
        using (SynchronizedObjectStorage<T> storage = CreateStorage(_filePath))
        {
            storage.Write(value);
        }
    }

    private SynchronizedObjectStorage<T> CreateStorage(string filePath)
    {
        // Each call builds a new storage, which the caller disposes after a single read or write.
        SerializableObjectStorage<T> fileStorage = new SerializableObjectStorage<T>(filePath, new XmlObjectSerializer<T>());
        return new SynchronizedObjectStorage<T>(fileStorage, _lockName);
    }
}
