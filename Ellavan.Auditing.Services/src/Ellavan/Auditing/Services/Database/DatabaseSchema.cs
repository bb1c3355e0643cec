using System;
using System.Collections.Generic;
using Ellavan.Common.Services;

namespace Ellavan.Auditing.Services.Database
{
    /// <summary>
    /// Missing from the tree; written from its implementation (IndexedDatabaseSchema) and its caller
    /// (FileDatabase): the named indexes of a file database.
    /// </summary>
    public abstract class DatabaseSchema<T> : IDisposable
    {
        public abstract void CreateIndex(string name, Func<T, string> keySelector);

        public abstract IDataMap<string, T> GetIndex(string name);

        public abstract IEnumerable<IDataMap<string, T>> GetIndexes();

        public abstract void Dispose();
    }
}
