/*
 * Keeps a dictionary in memory and copies its contents to and from a file through FileStorage.
 * FileStorage is given the known types and a factory for an empty dictionary. Nothing is written
 * until Save is called.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.PersistentDictionary
{
    public partial class DataContractTempSerializerPersistentDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IPersistentDictionary<TKey, TValue>
    {
        readonly IStorage<Dictionary<TKey, TValue>> _dataStorage;

        public DataContractTempSerializerPersistentDictionary(string targetFile, IFileOperators fileOperators, IEnumerable<Type> knownTypes)
            : this()
        {
            _dataStorage = new FileStorage<Dictionary<TKey, TValue>>(
                targetFile,
                fileOperators,
                knownTypes,
                FunctionCreationPolicy.Create(() => new Dictionary<TKey, TValue>()));
        }

        public void Load()
        {
            // Clearing first makes Load replace the current contents rather than merge into them.
            Clear();
            foreach (var item in _dataStorage.Load())
                Add(item.Key, item.Value);
        }

        public void Save()
        {
            _dataStorage.Save(this);
        }
    }
}
