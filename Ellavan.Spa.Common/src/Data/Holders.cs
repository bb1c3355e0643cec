// Written from its callers (141, 120, 122, 171): the holders, proxies and report storages of
// Ellavan.Spa.Common.Data, missing from the tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common.Data
{
    /// <summary>Passes every record to the wrapped writer; AppendRecordCore is the place to add work.</summary>
    public class DataSetWriterProxy<T> : IDataSetWriter<T>
    {
        private readonly ResourceWrapper<IDataSetWriter<T>> target;

        public DataSetWriterProxy(IDataSetWriter<T> target, bool owns)
            : this(new ResourceWrapper<IDataSetWriter<T>>(target, owns))
        {
        }

        public DataSetWriterProxy(ResourceWrapper<IDataSetWriter<T>> target)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public void AppendRecord(T record) => AppendRecordCore(record);

        public virtual void Flush() => target.Get()?.Flush();

        protected virtual void AppendRecordCore(T record) => target.Get()?.AppendRecord(record);

        public virtual void Dispose() => target.Dispose();
    }

    /// <summary>An in-memory collection loaded from and saved to a data set file, all under one lock policy.</summary>
    public class PersistentCollectionHolder<T> : IPersistentCollection<T>
    {
        private readonly ICollection<T> collection;
        private readonly ILockPolicy lockPolicy;
        private readonly IFileDataSetAccessor<T> data;

        public PersistentCollectionHolder(ICollection<T> collection, ILockPolicy lockPolicy, IFileDataSetAccessor<T> data)
        {
            this.collection = collection ?? throw new ArgumentNullException(nameof(collection));
            this.lockPolicy = lockPolicy ?? throw new ArgumentNullException(nameof(lockPolicy));
            this.data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public bool IsExists() => data.IsExists();

        /// <summary>Replaces the content with the records of the file.</summary>
        public void Load()
        {
            using (new AutoLock(lockPolicy))
            {
                var items = new List<T>();
                using (var reader = data.OpenReader())
                {
                    while (!reader.IsEof())
                        items.Add(reader.GetNextRecord());
                }
                collection.Clear();
                items.ForEach(collection.Add);
            }
        }

        /// <summary>Writes the content to the file anew.</summary>
        public void Save()
        {
            using (new AutoLock(lockPolicy))
            using (var writer = data.CreateFile())
            {
                foreach (var item in collection)
                    writer.AppendRecord(item);
                writer.Flush();
            }
        }

        public void Lock() => lockPolicy.Lock();

        public void Unlock() => lockPolicy.Unlock();

        public int Count => Utils.ExecuteWithLock(lockPolicy, () => collection.Count);

        public bool IsReadOnly => collection.IsReadOnly;

        public void Add(T item) => Utils.ExecuteWithLock(lockPolicy, () => collection.Add(item));

        public void Clear() => Utils.ExecuteWithLock(lockPolicy, collection.Clear);

        public bool Contains(T item) => Utils.ExecuteWithLock(lockPolicy, () => collection.Contains(item));

        public void CopyTo(T[] array, int arrayIndex) => Utils.ExecuteWithLock(lockPolicy, () => collection.CopyTo(array, arrayIndex));

        public bool Remove(T item) => Utils.ExecuteWithLock(lockPolicy, () => collection.Remove(item));

        /// <summary>Enumerates a copy, so the collection may change meanwhile.</summary>
        public IEnumerator<T> GetEnumerator() => Utils.ExecuteWithLock(lockPolicy, () => collection.ToList()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Stores each record repeatCount times and, on reading, compares the copies: copies that differ
    /// raise ReadDataNotEquals, and the first copy is returned. THeader names the header format of
    /// the files (VersionHeader).
    /// </summary>
    public class CheckedDataSetFactory<T, THeader> : IDataSetFactory<T>
        where THeader : new()
    {
        private readonly IDataSetFactory<T> target;
        private readonly IEqualityComparer<T> comparer;
        private readonly uint repeatCount;

        public CheckedDataSetFactory(IDataSetFactory<T> target, IEqualityComparer<T> comparer, uint repeatCount)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.comparer = comparer ?? EqualityComparer<T>.Default;
            this.repeatCount = Math.Max(1u, repeatCount);
        }

        public EventHandler ReadDataNotEquals { get; set; }

        public INavigableDataSet<T, long> Open(string fileName, FileMode mode, DataSetTraits traits)
        {
            return new CheckedDataSet(target.Open(fileName, mode, traits), this, ReadDataNotEquals);
        }

        private sealed class CheckedDataSet : INavigableDataSet<T, long>, IFileDataSetWriter<T>
        {
            private readonly INavigableDataSet<T, long> target;
            private readonly CheckedDataSetFactory<T, THeader> owner;
            private readonly EventHandler readDataNotEquals;

            public CheckedDataSet(INavigableDataSet<T, long> target, CheckedDataSetFactory<T, THeader> owner, EventHandler readDataNotEquals)
            {
                this.target = target;
                this.owner = owner;
                this.readDataNotEquals = readDataNotEquals;
            }

            public bool IsEof() => target.IsEof();

            public T GetNextRecord()
            {
                var first = target.GetNextRecord();
                bool equal = true;
                for (uint i = 1; i < owner.repeatCount; i++)
                {
                    if (target.IsEof() || !owner.comparer.Equals(first, target.GetNextRecord()))
                    {
                        equal = false;
                        break;
                    }
                }
                if (!equal)
                    readDataNotEquals?.Invoke(this, EventArgs.Empty);
                return first;
            }

            public void AppendRecord(T record)
            {
                for (uint i = 0; i < owner.repeatCount; i++)
                    target.AppendRecord(record);
            }

            public void Flush() => target.Flush();

            public long GetPosition() => target.GetPosition();

            public void SetPosition(long position) => target.SetPosition(position);

            public void MoveToBegin() => target.MoveToBegin();

            public void MoveToEnd() => target.MoveToEnd();

            public bool AutoFlush { get => target.AutoFlush; set => target.AutoFlush = value; }

            public string GetFileName() => (target as IFileDataSetWriter<T>)?.GetFileName();

            public string Close() => (target as IFileDataSetWriter<T>)?.Close();

            public void Dispose() => target.Dispose();
        }
    }

    /// <summary>The header format of checked data set files: the version that wrote them.</summary>
    public class VersionHeader
    {
        public Version Version { get; set; } = new Version(1, 0);
    }

    /// <summary>Opens data set files with a given serializer.</summary>
    public interface IDataSetAccessorFactory
    {
        IFileDataSetAccessor<T> GetDataSet<T>(string fileName, IObjectSerializer<T> serializer, DataSetTraits traits);
    }

    /// <summary>A data set and the key it is kept under.</summary>
    public class DataStorageItem<TKey, TItem, TPosition>
    {
        public DataStorageItem(TKey key, INavigableDataSetAccessor<TItem, TPosition> dataSetAccessor)
        {
            Key = key;
            DataSetAccessor = dataSetAccessor;
        }

        public TKey Key { get; }

        public INavigableDataSetAccessor<TItem, TPosition> DataSetAccessor { get; }
    }

    /// <summary>A place that keeps data set files under keys.</summary>
    public interface IDataStorage<TKey, TPosition>
    {
        IEnumerable<DataStorageItem<TKey, TItem, TPosition>> GetItems<TItem>();

        /// <summary>Copies (or moves) a file into the storage.</summary>
        void AddFile(string fileName, bool move);

        void Delete();
    }

    /// <summary>The data set files of one folder; each file's path is its key.</summary>
    public class DirectoryDataStorage : IDataStorage<string, long>
    {
        private readonly DataSetAccessorFactory factory;
        private string folder;

        public DirectoryDataStorage(string folder, DataSetAccessorFactory factory)
        {
            this.folder = folder ?? throw new ArgumentNullException(nameof(folder));
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public string GetFolder() => folder;

        public IEnumerable<DataStorageItem<string, TItem, long>> GetItems<TItem>()
        {
            if (!Directory.Exists(folder))
                return Enumerable.Empty<DataStorageItem<string, TItem, long>>();
            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => new DataStorageItem<string, TItem, long>(f, factory.GetDataSet<TItem>(f, false))).ToList();
        }

        public void AddFile(string fileName, bool move)
        {
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, Path.GetFileName(fileName));
            if (move)
                File.Move(fileName, target);
            else
                File.Copy(fileName, target, true);
        }

        /// <summary>Moves the folder with its files; a folder not yet created only changes its name.</summary>
        public void MoveTo(string newFolder)
        {
            if (Directory.Exists(folder))
            {
                var parent = Path.GetDirectoryName(Path.GetFullPath(newFolder));
                if (!string.IsNullOrEmpty(parent))
                    Directory.CreateDirectory(parent);
                Directory.Move(folder, newFolder);
            }
            folder = newFolder;
        }

        public void Delete() => FileUtils.DeleteDirectory(folder, true);
    }

    /// <summary>Moves a storage folder under a parent folder of another name (elementName), keeping its own name.</summary>
    public class DataStorageMoveHelper
    {
        private readonly string elementName;

        public DataStorageMoveHelper(string elementName)
        {
            this.elementName = elementName ?? throw new ArgumentNullException(nameof(elementName));
        }

        public void Move(DirectoryDataStorage storage)
        {
            var folder = Path.GetFullPath(storage.GetFolder());
            var parent = Path.GetDirectoryName(folder);
            var grandParent = Path.GetDirectoryName(parent) ?? parent;
            storage.MoveTo(Path.Combine(grandParent, elementName, Path.GetFileName(folder)));
        }
    }

    /// <summary>Names files from a prefix, a time stamp and an extension, and reads the time stamp back.</summary>
    public class FileSystemObjectNameGenerator
    {
        private const string DateFormat = "yyyyMMdd_HHmmss_fff";

        /// <summary>The name of a folder: a prefix and the time stamp.</summary>
        public class Parameters
        {
            public string Prefix { get; set; } = string.Empty;
        }

        public sealed class FileParameters : Parameters
        {
            public FileParameters()
            {
            }

            public FileParameters(string prefix, string extension)
            {
                Prefix = prefix ?? string.Empty;
                Extension = extension ?? string.Empty;
            }

            public string Extension { get; set; } = string.Empty;

            /// <summary>The search pattern of the files of this template (prefix*extension).</summary>
            public string GetFileTemplate() => (Prefix ?? string.Empty) + "*" + (Extension ?? string.Empty);
        }

        /// <summary>The time stamp's format in the names.</summary>
        public string DateTimeFormat { get; set; } = DateFormat;

        public string GenerateFileName(FileParameters parameters, DateTime date)
        {
            return parameters.Prefix + date.ToString(DateTimeFormat, CultureInfo.InvariantCulture) + parameters.Extension;
        }

        public string GetFileName(FileParameters parameters, DateTime date) => GenerateFileName(parameters, date);

        public string GetFolderName(Parameters parameters, DateTime date)
        {
            return parameters.Prefix + date.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public DateTime ExtractFileDate(string fileName, FileParameters parameters)
        {
            var name = Path.GetFileName(fileName);
            var prefix = parameters.Prefix ?? string.Empty;
            var extension = parameters.Extension ?? string.Empty;
            if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || !name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                throw new FormatException("'" + name + "' is not a file of this template.");
            var stamp = name.Substring(prefix.Length, name.Length - prefix.Length - extension.Length);
            return DateTime.ParseExact(stamp, DateTimeFormat, CultureInfo.InvariantCulture);
        }
    }

    public interface IReportDataItem<TKey, TItem, TPosition>
    {
        IEnumerable<DataStorageItem<TKey, TItem, TPosition>> GetItems();
    }

    /// <summary>Gives the position log kept for a data set.</summary>
    public interface ILogDataHolder<TKey, TValue>
    {
        DataStorageItem<TKey, long, long> GetPositionLog(TKey key);
    }

    // ReportDataItemHolder stands in 141 (Reports/ReportDataItemHolder.cs): it is an IFileStorage of 141.
}
