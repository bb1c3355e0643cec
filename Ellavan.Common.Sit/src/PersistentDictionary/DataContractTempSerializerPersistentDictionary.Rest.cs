using System.Collections.Generic;

namespace Ellavan.Common.Sit.PersistentDictionary
{
    // The rest of DataContractTempSerializerPersistentDictionary<TKey, TValue>, lost from the
    // decompiled tree; written from the public constructor, which chains to it.
    public partial class DataContractTempSerializerPersistentDictionary<TKey, TValue>
    {
        private DataContractTempSerializerPersistentDictionary()
            : base()
        {
        }
    }
}
