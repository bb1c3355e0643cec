using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.Common.Sit.LockPolicy;

// Ellavan.Spa.Common's file-backed keyed collections, lost from the tree; written from their callers
// (143's PathSession and FileDatabaseMaintainerStorage, 147's and 126's host proxies): a dictionary
// that Load reads from its file and Save writes back whole, under its lock. The file holds the
// format version the caller gives and the key/value pairs, written by DataContractSerializer.
namespace Ellavan.Spa.Common.Data
{
    public class PersistentKeyedCollection<TKey, TValue> : IPersistentKeyedCollection<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
        private readonly string fileName;
        private readonly Version version;
        private readonly bool recreateOnSchemaMismatch;
        private readonly ILockPolicy lockPolicy;
        private readonly bool orderLoadedItems;

        public PersistentKeyedCollection(string fileName, Version version, bool recreateOnSchemaMismatch, ILockPolicy lockPolicy, bool orderLoadedItems)
        {
            this.fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            this.version = version ?? throw new ArgumentNullException(nameof(version));
            this.recreateOnSchemaMismatch = recreateOnSchemaMismatch;
            this.lockPolicy = lockPolicy ?? new NoLockPolicy();
            this.orderLoadedItems = orderLoadedItems;
        }

        public ICollection<TKey> Keys => items.Keys;

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public bool IsExists() => File.Exists(fileName);

        /// <summary>
        /// Replaces the content with the file's. A missing file gives an empty collection; a file of
        /// another format version is an error unless the collection was made to recreate it.
        /// </summary>
        public void Load()
        {
            using (new AutoLock(lockPolicy))
            {
                items.Clear();
                if (!IsExists())
                {
                    return;
                }

                FileContent content;
                try
                {
                    using (var stream = File.OpenRead(fileName))
                    {
                        content = (FileContent)CreateSerializer().ReadObject(stream);
                    }
                }
                catch (SerializationException) when (recreateOnSchemaMismatch)
                {
                    return;
                }

                if (content.Version != version.ToString())
                {
                    if (recreateOnSchemaMismatch)
                    {
                        return;
                    }
                    throw new InvalidDataException($"'{fileName}' has format version {content.Version}, {version} expected.");
                }

                IEnumerable<SerializableKeyValuePair<TKey, TValue>> pairs = content.Items ?? new List<SerializableKeyValuePair<TKey, TValue>>();
                if (orderLoadedItems)
                {
                    pairs = pairs.OrderBy(x => x.Key);
                }
                foreach (var pair in pairs)
                {
                    items[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>Writes the whole content to the file, through a temporary file.</summary>
        public void Save()
        {
            using (new AutoLock(lockPolicy))
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
                Directory.CreateDirectory(directory);
                var content = new FileContent
                {
                    Version = version.ToString(),
                    Items = items.Select(x => new SerializableKeyValuePair<TKey, TValue>(x.Key, x.Value)).ToList()
                };
                var temporary = fileName + ".tmp";
                using (var stream = File.Create(temporary))
                {
                    CreateSerializer().WriteObject(stream, content);
                }
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                File.Move(temporary, fileName);
            }
        }

        public bool TryGetValue(TKey key, out TValue value) => items.TryGetValue(key, out value);

        public void Add(TKey key, TValue value) => items[key] = value;

        public bool Remove(TKey key) => items.Remove(key);

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public void Clear() => items.Clear();

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)items).Contains(item);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)items).CopyTo(array, arrayIndex);

        public bool Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)items).Remove(item);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Lock() => lockPolicy.Lock();

        public void Unlock() => lockPolicy.Unlock();

        public void Dispose()
        {
        }

        private static DataContractSerializer CreateSerializer() => new DataContractSerializer(typeof(FileContent));

        [DataContract(Name = "PersistentKeyedCollection", Namespace = "")]
        private sealed class FileContent
        {
            [DataMember(Order = 0)]
            public string Version { get; set; }

            [DataMember(Order = 1)]
            public List<SerializableKeyValuePair<TKey, TValue>> Items { get; set; }
        }
    }

    /// <summary>The keyed collection under the name the factory hands out.</summary>
    public class PersistentDictionary<TKey, TValue> : PersistentKeyedCollection<TKey, TValue>
    {
        public PersistentDictionary(string fileName, Version version, bool recreateOnSchemaMismatch, ILockPolicy lockPolicy, bool orderLoadedItems)
            : base(fileName, version, recreateOnSchemaMismatch, lockPolicy, orderLoadedItems)
        {
        }
    }
}

namespace Ellavan.Spa.Common.Data.PersistentCollections
{
    public static class Factory
    {
        /// <summary>
        /// A keyed collection kept in fileName, of the given format version; nothing is read until
        /// Load. Without a lock policy its Lock/Unlock do nothing (the caller locks around it).
        /// </summary>
        public static PersistentDictionary<TKey, TValue> GetPersistentDictionary<TKey, TValue>(
            string fileName, Version version, bool recreateOnSchemaMismatch = false, ILockPolicy lockPolicy = null, bool? orderLoadedItems = null)
        {
            return new PersistentDictionary<TKey, TValue>(fileName, version, recreateOnSchemaMismatch, lockPolicy, orderLoadedItems == true);
        }

        /// <summary>The form 126's container proxy calls: the same, with the lock policy last.</summary>
        public static PersistentDictionary<TKey, TValue> GetPersistentDictionary<TKey, TValue>(
            string fileName, Version version, bool recreateOnSchemaMismatch, bool orderLoadedItems, ILockPolicy lockPolicy)
        {
            return GetPersistentDictionary<TKey, TValue>(fileName, version, recreateOnSchemaMismatch, lockPolicy, orderLoadedItems);
        }
    }
}

namespace Ellavan.Spa.Common.Data
{
    /// <summary>KeyValuePair that data contract serialization can write and read back.</summary>
    [DataContract]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        [DataMember]
        public TKey Key { get; set; }

        [DataMember]
        public TValue Value { get; set; }
    }
}
