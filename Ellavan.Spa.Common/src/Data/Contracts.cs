// Written from its callers (141, 120, 122, 171): the data-set contracts of Ellavan.Spa.Common.Data,
// missing from the tree. A data set is a file of records read and written in order; its position
// is the byte offset of the next record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common.Data
{
    public interface IDataSetWriter<T> : IDisposable
    {
        void AppendRecord(T record);

        void Flush();
    }

    public interface IDataSetReader<out T> : IDisposable
    {
        bool IsEof();

        T GetNextRecord();
    }

    public interface INavigable<TPosition>
    {
        TPosition GetPosition();

        void SetPosition(TPosition position);
    }

    public interface INavigableDataSetReader<T, TPosition> : IDataSetReader<T>, INavigable<TPosition>
    {
    }

    public interface INavigableDataSetWriter<T, TPosition> : IDataSetWriter<T>, INavigable<TPosition>
    {
        void MoveToBegin();

        void MoveToEnd();

        bool AutoFlush { get; set; }
    }

    public interface INavigableDataSet<T, TPosition> : INavigableDataSetReader<T, TPosition>, INavigableDataSetWriter<T, TPosition>
    {
    }

    public interface IFileDataSetWriter<T> : INavigableDataSetWriter<T, long>
    {
        /// <summary>The file written, or null when none is open.</summary>
        string GetFileName();

        /// <summary>Closes the file and gives its name (null when none was open).</summary>
        string Close();
    }

    public interface IDataSetAccessor<T>
    {
        IDataSetReader<T> OpenReader();

        void Delete();

        /// <summary>Whether the data set is there (120 AuditArchiveManager).</summary>
        bool Exists { get; }
    }

    public interface INavigableDataSetAccessor<T, TPosition> : IDataSetAccessor<T>
    {
        INavigableDataSetReader<T, TPosition> OpenNavigableReader();

        INavigableDataSet<T, TPosition> OpenOrCreateNavigable();
    }

    public interface IFileDataSetAccessor<T> : INavigableDataSetAccessor<T, long>
    {
        string FileName { get; }

        bool IsExists();

        /// <summary>Creates the file anew (an existing one is emptied) and opens it for writing.</summary>
        IFileDataSetWriter<T> CreateFile();
    }

    /// <summary>Turns one record into bytes and back.</summary>
    public interface IObjectSerializer<T>
    {
        void Serialize(Stream stream, Encoding encoding, T instance);

        T Deserialize(Stream stream, Encoding encoding);
    }

    [Flags]
    public enum DataSetTraits
    {
        None = 0,
        /// <summary>Every appended record is flushed to the file at once.</summary>
        AutoFlush = 1
    }

    /// <summary>Opens the data set of one file.</summary>
    public interface IDataSetFactory<T>
    {
        INavigableDataSet<T, long> Open(string fileName, FileMode mode, DataSetTraits traits);
    }

    /// <summary>A collection kept in a file: Load reads it, Save writes it, both under its lock.</summary>
    public interface IPersistentCollection<T> : ICollection<T>, ILockPolicy, IDisposable
    {
        bool IsExists();

        void Load();

        void Save();
    }

    public interface IPersistentKeyedCollection<TKey, TValue> : IPersistentCollection<KeyValuePair<TKey, TValue>>
    {
        bool TryGetValue(TKey key, out TValue value);

        void Add(TKey key, TValue value);

        /// <summary>Removes the key's entry (read by 143's metric storage and bulk manager).</summary>
        bool Remove(TKey key);

        /// <summary>The keys held (read by 126's ClearCaches task and AIC host cache).</summary>
        ICollection<TKey> Keys { get; }
    }
}
