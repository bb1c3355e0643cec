using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;

namespace Ellavan.Common.Sit.Storage
{
    // The rest of CachingFileStorage<TContext, T>, lost from the decompiled tree; written from its
    // callers (ThrottlingCachingFileStorage, 060).
    public partial class CachingFileStorage<TContext, T>
    {
        public CachingFileStorage(
            string targetFile,
            IFileOperators fileOperators,
            IEnumerable<Type> knownTypes,
            ICreationPolicy<TContext, T> creationPolicy)
            : base(targetFile, fileOperators, knownTypes, creationPolicy)
        {
            initialized = false;
        }
    }
}
