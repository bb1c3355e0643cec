/*
 * Fans one stream of records out to a default writer and any number of added writers, with every
 * member run under one lock policy so that adding, removing and writing cannot interleave. Records
 * and flushes go to the default writer first, then to each added writer in collection order.
 * Position, auto-flush and single-file-name calls reach only the default writer, while Close and
 * GetFileNames cover every writer. Each path handles a null default writer, which is also the
 * state Dispose leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core;

public sealed class CompositeFileDataSetWriter<T> : IFileDataSetWriter<T>
{
    /// <summary>
    /// May be null, either from the constructor argument or after Dispose; every member reads it
    /// through GetDefaultWriter and skips the call or falls back to a default value on null.
    /// </summary>
    private IFileDataSetWriter<T> _defaultWriter;
    private readonly ILockPolicy _writerCollectionLockPolicy;
    private readonly ICollection<IFileDataSetWriter<T>> _writers = new List<IFileDataSetWriter<T>>();

    public CompositeFileDataSetWriter(IFileDataSetWriter<T> defaultWriter, ILockPolicy lockPolicy)
    {
        if (lockPolicy == null)
        {
            throw new ArgumentNullException("audit_attributes_for_profile_save.Item131357");
        }

        SetDefaultWriter(defaultWriter);
        _writerCollectionLockPolicy = lockPolicy;
    }

    public void Add(IFileDataSetWriter<T> item)
    {
        Utils.ExecuteWithLock(_writerCollectionLockPolicy, delegate { _writers.Add(item); });
    }

    public bool Remove(IFileDataSetWriter<T> item)
    {
        return Utils.ExecuteWithLock(_writerCollectionLockPolicy, () => _writers.Remove(item));
    }

    private IFileDataSetWriter<T> GetDefaultWriter()
    {
        return _defaultWriter;
    }

    private void SetDefaultWriter(IFileDataSetWriter<T> writer)
    {
        _defaultWriter = writer;
    }

    public string GetFileName()
    {
        return Utils.ExecuteWithLock(_writerCollectionLockPolicy, GetFileNameImp);
    }

    public string Close()
    {
        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);

        // Added writers close first, and only the default writer's return value is passed back, so
        // Close returns null when there is no default writer.
        _writers.ForEach(delegate(IFileDataSetWriter<T> writer) { writer.Close(); });
        return GetDefaultWriter()?.Close();
    }

    public HashSet<string> GetFileNames()
    {
        HashSet<string> result;

        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);

        // Names are collected into a set, so duplicates collapse: added writers both named a.csv
        // plus a default named b.csv give two entries.
        result = _writers.Select((IFileDataSetWriter<T> writer) => writer.GetFileName()).ToHashSet();
        if (GetDefaultWriter() != null)
        {
            result.Add(GetDefaultWriter().GetFileName());
        }

        return result;
    }

    public void AppendRecord(T record)
    {
        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);

        GetDefaultWriter()?.AppendRecord(record);

        _writers.ForEach(delegate(IFileDataSetWriter<T> writer) { writer.AppendRecord(record); });
    }

    public void Flush()
    {
        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);

        GetDefaultWriter()?.Flush();

        _writers.ForEach(delegate(IFileDataSetWriter<T> writer) { writer.Flush(); });
    }

    public long GetPosition()
    {
        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);
        // With no default writer the position reads as 0.
        return GetDefaultWriter()?.GetPosition() ?? 0;
    }

    public void SetPosition(long position)
    {
        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);
        GetDefaultWriter()?.SetPosition(position);
    }

    public void MoveToBegin()
    {
        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);
        GetDefaultWriter()?.MoveToBegin();
    }

    public void MoveToEnd()
    {
        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);
        GetDefaultWriter()?.MoveToEnd();
    }

    public bool AutoFlush
    {
        get
        {
            using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);
            // Reads false when there is no default writer, and the setter below then does nothing;
            // the added writers' own AutoFlush is never read or set.
            return GetDefaultWriter() != null && GetDefaultWriter().AutoFlush;
        }
        set
        {
            using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);
            if (GetDefaultWriter() != null)
            {
                GetDefaultWriter().AutoFlush = value;
            }
        }
    }

    public void Dispose()
    {
        using AutoLock autoLock = new AutoLock(_writerCollectionLockPolicy);

        // Disposes and then drops every writer, so later calls see an empty composite:
        // AppendRecord does nothing, GetPosition returns 0 and GetFileName returns null.
        GetDefaultWriter()?.Dispose();
        _writers.ForEach(delegate(IFileDataSetWriter<T> writer) { writer.Dispose(); });
        SetDefaultWriter(null);
        _writers.Clear();
    }

    private string GetFileNameImp()
    {
        if (GetDefaultWriter() == null)
        {
            return null;
        }

        return GetDefaultWriter().GetFileName();
    }
}
